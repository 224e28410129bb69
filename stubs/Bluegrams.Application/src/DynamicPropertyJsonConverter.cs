// Stand-in for Bluegrams.Application.DynamicVariables.DynamicPropertyJsonConverter: writes and reads
// dynamic (ExpandoObject) setting values as plain JSON objects.
using System;
using System.Collections.Generic;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bluegrams.Application.DynamicVariables
{
    public class DynamicPropertyJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ExpandoObject);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => serializer.Serialize(writer, new Dictionary<string, object>((IDictionary<string, object>)value));

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            IDictionary<string, object> d = new ExpandoObject();
            foreach (var p in JObject.Load(reader).Properties())
                d[p.Name] = p.Value.Type == JTokenType.Object ? p.Value.ToObject<ExpandoObject>(serializer) : p.Value.ToObject<object>(serializer);
            return d;
        }
    }
}
