/*
 * Wraps the remote API's folder endpoints in static calls to create, delete, list, fetch and
 * update folders. Each method puts a CLIENT_TOKEN header from Session on the request, serializes
 * any body with Parse.Serialize and sends it through HTTP.MakeRequest. The reply text is
 * deserialized into Folder objects. A reply other than 200 or 201 surfaces as Core.HttpException,
 * and only Delete converts it into a ServiceException.
 */
namespace RainforestExcavator.Services.Rainforest
{
    using RainforestExcavator.Core;
    using RainforestExcavator.Services.Rainforest.JsonObjects;
    using System;
    using System.Collections.Generic;

    public class Folders
    {
        public static Folder Create(string folderName, bool initialCondition, string initialTag)
        {
            var headers = new Dictionary<string, string> { { "CLIENT_TOKEN", Session.GetRFClientToken() } };

            // A new folder starts with one condition. Trim drops spaces around the tag, and a null
            // tag throws here before any request is sent.
            var logic = new { inclusive = initialCondition, tag = initialTag.Trim() };
            // "isNew" is always sent as true on create, and the logic list holds just the single
            // condition object.
            var json = new Dictionary<string, object> {
                {"isNew", true },
                {"title", folderName },
                {"logic", new List<object> { logic } }
            };

            var content = Parse.Serialize(json);

            var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Post, Core.URIS.Rainforest.Folders.CreateFolder, headers, content);

            return Parse.Deserialize<Folder>(response);
        }

        public static void Delete(string folderId)
        {
            var headers = new Dictionary<string, string> { { "CLIENT_TOKEN", Session.GetRFClientToken() } };
            try
            {
                // Deleting uses the same per-folder URI as updating, with "#" replaced by the
                // folder id. A refused delete reaches the caller as a ServiceException.
                HTTP.MakeRequest(System.Net.Http.HttpMethod.Delete, Core.URIS.Rainforest.Folders.UpdateFolder.Replace("#", folderId), headers);
            }
            catch (Core.HttpException e)
            {
                throw new ServiceException(Error.FailedSmartFolderDelete, folderId, e.Message);
            }
        }

        public static List<Folder> GetAll()
        {
            var allFolders = new List<Folder>();
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };
            var response = "";
            int page = 1;

            // Fetches 100 folders per page until a page comes back as the literal body "[]". For
            // example, 250 folders take four requests returning 100, 100 and 50 folders, then the
            // empty page, which adds nothing to the list.
            do
            {
                response = HTTP.MakeRequest(
                    System.Net.Http.HttpMethod.Get,
                    $"{Core.URIS.Rainforest.Folders.GetAllFolders}?page={page}&page_size=100",
                    headers);

                allFolders.AddRange(Parse.Deserialize<List<Folder>>(response));
                page++;

            } while (response != "[]");

            return allFolders;
        }

        public static Folder GetSingle(string folderId)
        {
            var headers = new Dictionary<string, string> { { "CLIENT_TOKEN", Session.GetRFClientToken() } };

            // Only the first page of the folder is requested.
            var response = HTTP.MakeRequest(
                System.Net.Http.HttpMethod.Get,
                $"{Core.URIS.Rainforest.Folders.GetSingleFolder.Replace("#", folderId)}?page=1",
                headers
            );

            return Parse.Deserialize<Folder>(response);
        }

        public static Folder Update(string folderId, string name, IEnumerable<Logic> conditions)
        {
            var headers = new Dictionary<string, string> { { "CLIENT_TOKEN", Session.GetRFClientToken() } };

            // Conditions and operators are interleaved in order, the same shape LogicConverter
            // reads back. Conditions (a, "and") and (b, null) become [a, "and", b]. A null
            // operator adds nothing, so the last condition closes the list.
            var logic = new List<object>();
            foreach (var cond in conditions)
            {
                logic.Add(new
                {
                    inclusive=cond.inclusive,
                    tag=cond.tag.Trim()
                });

                if(cond.@operator != null)
                {
                    logic.Add(cond.@operator);
                }
            }

            // The same name is sent as both "name" and "title", along with the folder id.
            var json = new Dictionary<string, object>
            {
                { "name", name },
                { "id", folderId },
                { "title", name },
                { "logic", logic },
            };

            var content = Parse.Serialize(json);

            var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Put, Core.URIS.Rainforest.Folders.UpdateFolder.Replace("#", folderId), headers, content);

            return Parse.Deserialize<Folder>(response);
        }
    }
}
