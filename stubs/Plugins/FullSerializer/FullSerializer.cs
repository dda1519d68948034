// Stand-in for the FullSerializer JSON library: parsing, printing and (de)serialising handed on to Newtonsoft.Json with FullSerializer's rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace FullSerializer
{
    /// <summary>A parsed JSON value.</summary>
    public sealed class fsData
    {
        internal readonly JToken token;

        internal fsData(JToken token) { this.token = token; }
    }

    /// <summary>Outcome of a (de)serialisation: success, or the reason it failed.</summary>
    public struct fsResult
    {
        private readonly Exception error;

        internal fsResult(Exception error) { this.error = error; }

        /// <summary>
        /// No warnings are ever recorded here, so this throws only on a failure, while
        /// FullSerializer also throws when warnings are present.
        /// </summary>
        public fsResult AssertSuccessWithoutWarnings()
        {
            if (error != null)
            {
                throw new Exception("fsResult failed: " + error.Message, error);
            }
            return this;
        }
    }

    public static class fsJsonParser
    {
        public static fsData Parse(string input)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(input)) { DateParseHandling = DateParseHandling.None })
            {
                return new fsData(JToken.ReadFrom(reader));
            }
        }
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data)
        {
            return data.token.ToString(Formatting.None);
        }
    }

    public class fsSerializer
    {
        private static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new Contracts(),
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new TypeNames(),
            DateParseHandling = DateParseHandling.None,
            Converters = { new StringEnumConverter() }
        });

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            data = null;
            try
            {
                // storageType is ignored, so the root never gets a "$type" entry, whereas
                // FullSerializer writes one when the instance's type differs from storageType.
                data = new fsData(instance == null ? JValue.CreateNull() : JToken.FromObject(instance, json));
                return new fsResult(null);
            }
            catch (Exception e)
            {
                return new fsResult(e);
            }
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            try
            {
                // An object already passed in as result is replaced by a new one rather than
                // filled in.
                result = data.token.ToObject(storageType, json);
                return new fsResult(null);
            }
            catch (Exception e)
            {
                return new fsResult(e);
            }
        }

        // FullSerializer's members: public fields and fields marked [SerializeField], not [NonSerialized], and auto-properties.
        private sealed class Contracts : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    members.InsertRange(0, t.GetFields(flags).Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsDefined(typeof(CompilerGeneratedAttribute), false)
                        && (f.IsPublic || f.IsDefined(typeof(UnityEngine.SerializeField), true))).Cast<MemberInfo>()
                        .Concat(t.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0 && p.GetMethod != null && p.SetMethod != null
                        && p.GetMethod.IsPublic && p.GetMethod.IsDefined(typeof(CompilerGeneratedAttribute), false))));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }

        // "$type" holds the plain full type name, looked up in every loaded assembly.
        private sealed class TypeNames : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName)
            {
                return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }
        }
    }
}
