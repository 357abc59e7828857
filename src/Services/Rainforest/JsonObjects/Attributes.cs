/*
 * Defines Folder and its logic conditions. It also defines LogicConverter, which reads a folder's
 * logic array of alternating condition objects and operator strings. Each resulting Logic item
 * holds a condition plus the operator that follows it. WriteJson hands the value back to the
 * serializer unchanged.
 */
namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RainforestExcavator.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    public class Folder
    {
        public string id { get; set; }
        public string created_at { get; set; }
        public string title { get; set; }
        public int test_count { get; set; }
        [JsonConverter(typeof(LogicConverter))]
        public List<Logic> logic { get; set; }
    }

    public class Logic
    {
        public string tag { get; set; }
        public bool inclusive { get; set; }
        public string @operator { get; set; }

        [JsonIgnore]
        public ICommand RemoveConditionCommand { get { return ViewModelLocator.DashboardContentPageViewModel.RemoveConditionCommand; } }

        //constructor for JSON post
        public Logic(string tag, bool inc, string op) { this.tag = tag; inclusive = inc; @operator = op; }
    }

    public class LogicConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(object).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var tokens = JArray.Load(reader).Children().ToArray();

            // An empty logic array yields null, not an empty list.
            if (!tokens.Any()) { return null; }

            var logic = new List<Logic>();

            var index = 0;
            // Pairs each condition with the operator token after it. For [c1, "and", c2], the loop
            // adds (c1, "and") and stops at index 2, and the step after the loop adds c2.
            while (index + 1 < tokens.Length)
            {
                try
                {
                    // A token that fails to cast becomes a ServiceException with
                    // Error.Undetermined.
                    logic.Add(new Logic( (string)tokens[index]["tag"], (bool)tokens[index]["inclusive"], (string)tokens[index+1]));
                }
                catch { throw new ServiceException(Error.Undetermined); }

                index = index + 2;
            }

            // The final condition has no following operator, so it gets null.
            logic.Add(new Logic((string)tokens[index]["tag"], (bool)tokens[index]["inclusive"], null));

            return logic;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
