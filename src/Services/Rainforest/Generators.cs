/*
 * Manages generators on the remote API: creating tabular and custom ones, deleting, listing,
 * looking up and updating them. Two private methods, Create and Update, do the requests. The
 * public variants only choose the type, name and description, and custom ones wrap their single
 * data dictionary in a one-item list. Lookups by name or id download the whole list on every call
 * and pick the first match in memory, so UpdateCustom costs a list request before its PUT.
 */
namespace RainforestExcavator.Services.Rainforest
{
    using Microsoft.TeamFoundation.Common;
    using RainforestExcavator.Core;
    using RainforestExcavator.Services.Rainforest.JsonObjects;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class Generators
    {
        public static Generator CreateTabular(string tfsId, List<Dictionary<string, string>> data)
        {
            // The tabular generator is named after the TFS id, and its description is derived from
            // it. For example, id 42 gives "TabVars for TFS test 42".
            return Create(
                tfsId,
                "tabular",
                $"TabVars for TFS test {tfsId}",
                data
            );
        }

        public static Generator CreateCustom(string name, string description, Dictionary<string, string> data)
        {
            // The one dictionary becomes the only row of the data list.
            return Create(name, "custom", description, new List<Dictionary<string, string>> { data });
        }

        private static Generator Create(string name, string type, string description, List<Dictionary<string, string>> data)
        {
            // check if empty
            if(name.IsNullOrEmpty() || description.IsNullOrEmpty())
            {
                // Checked before any request, so a blank name or description never reaches the
                // server.
                throw new ServiceException(Error.CustomVariableNameDescBlank);
            }

            var headers = new Dictionary<string, string> { { "CLIENT_TOKEN", Session.GetRFClientToken() } };

            var json = new Dictionary<string, object>
            {
                { "name", name },
                { "description", description },
                { "generator_type", type },
                { "data", data }
            };
            try
            {
                var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Post, Core.URIS.Rainforest.Generators.AllGenerators, headers, Parse.Serialize(json));
                return Parse.Deserialize<Generator>(response);
            }
            catch(Core.HttpException e)
            {
                // Every HTTP failure on create maps to this one error code, with the server's
                // message passed along.
                throw new ServiceException(Error.CustomVariableValueBlank, null, e.Message);
            }
        }

        public static void Delete(int id)
        {
            var headers = new Dictionary<string, string> { { "CLIENT_TOKEN", Session.GetRFClientToken() } };
                
            // There is no catch here, so an HttpException reaches the caller unchanged.
            HTTP.MakeRequest(System.Net.Http.HttpMethod.Delete, Core.URIS.Rainforest.Generators.SingleGenerator.Replace("#", $"{id}"), headers);
        }

        public static List<Generator> GetAll()
        {
            var headers = new Dictionary<string, string> { { "CLIENT_TOKEN", Session.GetRFClientToken() } };
            var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Get, Core.URIS.Rainforest.Generators.AllGenerators, headers);

            return Parse.Deserialize<List<Generator>>(response);
        }

        public static Generator GetByName(string name)
        {
            // Returns null when nothing matches. With duplicate names, the first one in server
            // order wins.
            return GetAll().Where(g => g.name == name).FirstOrDefault();
        }

        public static Generator GetById(int id)
        {
            return GetAll().Where(g => g.id == id).FirstOrDefault();
        }

        public static Generator UpdateTabular(Generator generator, List<Dictionary<string, string>> data)
        {
            return Update(generator, data);
        }

        public static Generator UpdateCustom(int id, string name, string description, Dictionary<string, string> data)
        {
            var generator = GetById(id);
            // A null result means the id was not in the full generator list.
            if (generator == null)
            {
                throw new ServiceException(Error.CustomVariableDoesNotExist);
            }

            return Update(generator, new List<Dictionary<string, string>> { data }, name, description);
        }

        //update: only one data instance they said, but dict type is for 1..*
        private static Generator Update(Generator generator, List<Dictionary<string, string>> data, string name = null, string description = null)
        {
            // A null name or description keeps the generator's current value. UpdateTabular relies
            // on this, since it passes neither. generator_type is always taken from the existing
            // generator, so an update cannot change the type.
            if(name == null)
            {
                name = generator.name;
            }

            if(description == null)
            {
                description = generator.description;
            }

            var headers = new Dictionary<string, string> { { "CLIENT_TOKEN", Session.GetRFClientToken() } };

            var json = new Dictionary<string, object>
            {
                { "name", name },
                { "description", description },
                { "generator_type", generator.generator_type },
                { "data", data }
            };
            try
            {
                var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Put, Core.URIS.Rainforest.Generators.SingleGenerator.Replace("#", generator.id.ToString()), headers, Parse.Serialize(json));
                return Parse.Deserialize<Generator>(response);
            }
            catch (Core.HttpException e)
            {
                // Update failures use the same error code as create failures.
                throw new ServiceException(Error.CustomVariableValueBlank, null, e.Message);
            }
        }

    }
}
