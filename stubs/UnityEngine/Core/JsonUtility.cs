// Stand-in for the engine's JsonUtility, handed on to Newtonsoft.Json with the engine's field rules: public fields and [SerializeField]
// private ones of serializable types, no properties; an Object reference is written as its instance id.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class FieldRules : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return new List<MemberInfo>(SerializedFields.Of(objectType));
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (typeof(Object).IsAssignableFrom(objectType) && objectType != typeof(MonoBehaviour) && !IsTopLevel(objectType))
                {
                    var c = CreateObjectContract(objectType);
                    c.Converter = ObjectRef.Instance;
                    return c;
                }
                var contract = base.CreateContract(objectType);
                if (contract is JsonObjectContract oc && oc.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    // Like the engine's serializer, a class without a parameterless constructor is made without running one.
                    oc.DefaultCreator = () => objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                        ? Activator.CreateInstance(objectType, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                return contract;
            }

            static bool IsTopLevel(Type t) { return typeof(MonoBehaviour).IsAssignableFrom(t) || typeof(ScriptableObject).IsAssignableFrom(t); }
        }

        sealed class ObjectRef : JsonConverter
        {
            internal static readonly ObjectRef Instance = new ObjectRef();
            public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                int id = token.Type == JTokenType.Object ? (int?)token["instanceID"] ?? 0 : 0;
                foreach (var o in World.FindObjects(objectType, true)) if (o.GetInstanceID() == id) return o;
                return null;
            }
        }

        static readonly FieldRules s_Rules = new FieldRules();

        static JsonSerializerSettings Settings(bool pretty)
        {
            return new JsonSerializerSettings
            {
                ContractResolver = s_Rules,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = pretty ? Formatting.Indented : Formatting.None,
            };
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, Settings(prettyPrint));
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        /// <summary>
        /// A MonoBehaviour or ScriptableObject type is not refused here; Unity's FromJson throws
        /// ArgumentException for those types and leaves them to FromJsonOverwrite.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            try { return JsonConvert.DeserializeObject(json, type, Settings(false)); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            try { JsonConvert.PopulateObject(json, objectToOverwrite, Settings(false)); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
