/*
 * Fetches account usage with the CLIENT_TOKEN header and deserializes the reply into UsageStats. A
 * failed request throws HttpException from MakeRequest.
 */
namespace RainforestExcavator.Services.Rainforest
{
    using RainforestExcavator.Services.Rainforest.JsonObjects;
    using System.Collections.Generic;

    public class Usage
    {
        public static UsageStats Get()
        {
            var headers = new Dictionary<string, string>
            {
                { "CLIENT_TOKEN", Session.GetRFClientToken() }
            };

            var response = HTTP.MakeRequest(System.Net.Http.HttpMethod.Get, Core.URIS.Rainforest.Usage.GetUsage, headers);

            return Parse.Deserialize<UsageStats>(response);
        }
    }
}
