/*
 * Holds a browser's name and state. Every other property of the JSON object is collected into
 * extras by JsonExtensionData.
 */
namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;

    public class Browser
    {
        public string name { get; set; }
        public string state { get; set; }

        //remaining properties (to set)
        [JsonExtensionData]
        public IDictionary<string, JToken> extras { get; set; }
    }
}
