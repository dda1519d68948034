// Stands in for the PlayFab SDK's JSON helpers (PlayFab.Json), handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab.Json
{
    /// <summary>A JSON object as the SDK hands it out: keys to plain values, nested JsonObjects and List&lt;object&gt; arrays.</summary>
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return JsonWrapper.SerializeObject(this);
        }
    }

    public static class JsonWrapper
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            Converters = { new PlainObjectConverter() },
        };

        public static string SerializeObject(object json)
        {
            return JsonConvert.SerializeObject(json, Settings);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }

    public static class PlayFabSimpleJson
    {
        public static string SerializeObject(object json, object jsonSerializerStrategy = null)
        {
            return JsonWrapper.SerializeObject(json);
        }
    }

    /// <summary>Reads a value typed object (or a JsonObject) as the SDK's own parser does: objects as JsonObject, arrays as List&lt;object&gt;, integers as long.</summary>
    internal class PlainObjectConverter : JsonConverter
    {
        public override bool CanWrite { get { return false; } }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(object) || objectType == typeof(JsonObject);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.TokenType == JsonToken.Null ? null : Plain(JToken.Load(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JsonObject jsonObject = new JsonObject();
                    foreach (JProperty p in ((JObject)token).Properties())
                        jsonObject[p.Name] = Plain(p.Value);
                    return jsonObject;
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken t in (JArray)token)
                        list.Add(Plain(t));
                    return list;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
