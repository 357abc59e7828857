/*
 * Reads a generator's data array into a flat Data list with one item per property of each object.
 * For example, [{"a":"1","b":"2"},{"a":"3"}] gives (a,1), (b,2), (a,3), so row boundaries are not
 * kept. Writing passes the value straight to the serializer.
 */
namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;

    class DataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(KeyValuePair<string, string>).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var array = JArray.Load(reader);
            var data = new List<Data>();

            foreach (JProperty prop in array.Children<JObject>().Properties())
            {
                data.Add(new Data(prop.Name, prop.Value.ToString()));
            }

            return data;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
