/*
 * Holds a run's id, state, result, description and its counts of total, passed, failed and
 * no-result tests. Any other properties go to extras.
 */
namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;

    public class RunInfo
    {
        public int id { get; set; }
        public string state { get; set; }
        public string result { get; set; }
        public string description { get; set; }
        public int total_tests { get; set; }
        public int total_passed_tests { get; set; }
        public int total_failed_tests { get; set; }
        public int total_no_result_tests { get; set; }

        //remaining properties (to set)
        [JsonExtensionData]
        public IDictionary<string, JToken> extras { get; set; }
    }
}
