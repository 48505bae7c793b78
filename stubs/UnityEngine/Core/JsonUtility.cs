// Stand-in for UnityEngine.JsonUtility (Unity engine), handing on to Newtonsoft.Json over the fields
// the engine serializes (public and [SerializeField] ones). References to engine objects are
// written as their instance IDs and read back to the live objects, as the engine does; in the
// game's shipped assets they are written as {"resource": "<Resources path>"}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Serializes through Newtonsoft.Json with a contract resolver that takes members only from
    /// SerializedFields.Of and sends each field of engine-object type, and each array or generic
    /// collection of them (by its first type argument), through a converter that writes an
    /// instanceID object.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            return obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json))
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
            }
        }

        private sealed class SerializedFieldsResolver : DefaultContractResolver
        {
            private static readonly ObjectReferenceConverter References = new ObjectReferenceConverter();

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return SerializedFields.Of(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                var type = ((FieldInfo)member).FieldType;
                var element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
                if (typeof(Object).IsAssignableFrom(type))
                {
                    property.Converter = References;
                }
                else if (element != null && typeof(Object).IsAssignableFrom(element))
                {
                    property.ItemConverter = References;
                }
                return property;
            }
        }

        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o != null ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type != JTokenType.Object)
                {
                    return null;
                }
                // An asset the game ships names the assets it references by their Resources path.
                var resource = (string)token["resource"];
                return resource != null ? Resources.Load(resource, objectType) : Object.FindByInstanceId((int?)token["instanceID"] ?? 0);
            }
        }
    }
}
