/*
 * Holds account usage: steps and credits used with their limits, plus an unlimited flag. Other
 * JSON properties go to extras.
 */
namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;

    public class UsageStats
    {
        public int steps_used { get; set; }
        public int step_limit { get; set; }
        public int credits_used { get; set; }
        public int credit_limit { get; set; }
        public bool is_unlimited { get; set; }

        //remaining properties (to set)
        [JsonExtensionData]
        public IDictionary<string, JToken> extras { get; set; }
    }
}
