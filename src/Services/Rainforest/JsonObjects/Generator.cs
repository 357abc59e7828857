/*
 * Generator mirrors a generator's JSON, and its data array is read through DataConverter into Data
 * items. Data pairs a name with a value. It also exposes the dashboard's remove-row command, which
 * JsonIgnore keeps out of serialization. Unmapped generator properties go to the private extras.
 */
namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;

    public class Generator
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string generator_type { get; set; }
        public bool single_use { get; set; }
        public int row_count { get; set; }
        [JsonConverter(typeof(DataConverter))]
        public List<Data> data { get; set; }

        //remaining properties (to set)
        [JsonExtensionData]
        private IDictionary<string, JToken> extras { get; set; }
    }

    public class Data
    {
        public Data() { }
        public Data(string name, string value) { this.name = name; this.value = value; }
        public string name { get; set; }
        public string value { get; set; }
        [JsonIgnore]
        public ICommand RemoveRowCommand { get { return ViewModelLocator.DashboardContentPageViewModel.RemoveRowCommand; } }
    }
}
