/*
 * A Json.NET converter that reads a JSON array of browser entries and returns only the names of
 * entries whose state is "enabled". When writing, it hands the value straight back to the
 * serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    class BrowserConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Browser).IsAssignableFrom(objectType);
        }


        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // JArray.Load requires the current token to be an array, so an object or a null here
            // throws JsonReaderException.
            JArray jArray = JArray.Load(reader);

            // [{name:"a",state:"enabled"},{name:"b",state:"disabled"}] reads as a list holding the
            // name of "a". The match is case-sensitive, so "Enabled" is dropped.
            return jArray.ToObject<List<Browser>>()
                .Where(b => b.state == "enabled")
                .Select(b => b.name)
                .ToList();
        }


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
