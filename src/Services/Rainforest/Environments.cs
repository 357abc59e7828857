/*
 * Fetches all Rainforest environments with one GET, sending the stored client token as a header,
 * and turns the reply into a list. FindEnvironmentMatch then picks from that list by name.
 */
namespace RainforestExcavator.Services.Rainforest
{
    using RainforestExcavator.Services.Rainforest.JsonObjects;
    using System.Collections.Generic;

    /// <summary>
    /// Wrappers over the environment endpoints.
    /// </summary>
    public class Environments
    {
        public static List<Environment> GetAll()
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Get, Core.URIS.Rainforest.Environments.GetAllEnvironments, headers);

            return Parse.Deserialize<List<Environment>>(response);
        }
    }
}
