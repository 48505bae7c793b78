/*
 * Binds one typed JSON path to a default value, letting the converter copy or reset a single save
 * field without knowing its type.
 */
using Newtonsoft.Json.Linq;

namespace NewSaveSystem
{
    public class JsonProperty <T> : IJsonProperty
    {
        public NewtonsoftJsonUtility.JsonPath<T> JsonPath { get; }
        public T                                 DefaultValue { get; }

        public JsonProperty(string jsonPath, T defaultValue)
        {
            JsonPath = new NewtonsoftJsonUtility.JsonPath<T>(jsonPath);
            DefaultValue = defaultValue;
        }
        
        public void ApplyDefaultValue(JObject jObject)
        {
            JsonPath.SetValue(jObject, DefaultValue);
        }
        
        /// <summary>
        /// Copies the value when the path exists in the source and otherwise writes the default, so
        /// the target always ends up holding this key.
        /// </summary>
        public void CopyOrSetDefault(JObject source, JObject target)
        {
            if (JsonPath.Exists(source))
            {
                JsonPath.SetValue(target, JsonPath.GetValue(source));
                return;
            }
            
            JsonPath.SetValue(target, DefaultValue);
        }

        public T GetValue(JObject jObject) => JsonPath.GetValue(jObject);

        public void SetValue(JObject jObject, T value) => JsonPath.SetValue(jObject, value);
    }
}
