/*
 * Holds an environment's id and name, with other JSON properties kept in extras. Both constructor
 * arguments are optional, so an empty instance has id 0 and a null name.
 */
namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;

    public class Environment
    {
        public int id { get; set; }
        public string name { get; set; }

        public Environment(string name = null, int id = 0)
        {
            this.id = id;
            this.name = name;
        }

        [JsonExtensionData]
        public IDictionary<string, JToken> extras { get; set; }
    }
}
