/*
 * Addresses a value inside nested JObjects with a slash-separated path and reads, tests or writes
 * it as type T. For example, "display/ui scale" means the key "ui scale" inside the object
 * "display". Reads walk existing objects only and treat a missing step as absent, while writes
 * create or replace intermediate objects as needed.
 */
using Newtonsoft.Json.Linq;
using System.Linq;

namespace NewtonsoftJsonUtility
{
    public class JsonPath<T>
    {
        private readonly string[] pathComponents;

        public JsonPath(string path)
        {
            pathComponents = path.Split('/');
        }

        /// <summary>
        /// Check Exists first, since a missing path leaves a null token to convert.
        /// </summary>
        public T GetValue(JObject jObject)
        {
            return GetTokenFromPath(jObject).ToObject<T>();
        }

        /// <summary>
        /// A key holding a JSON null still counts as existing, because Newtonsoft returns a
        /// null-typed token rather than a C# null for it.
        /// </summary>
        public bool Exists(JObject jObject)
        {
            return GetTokenFromPath(jObject) != null;
        }

        /// <summary>
        /// Setting "display/ui scale" to 2 on an empty object gives {"display":{"ui scale":2}}. An
        /// intermediate key that holds a non-object value is replaced by a new empty object.
        /// </summary>
        public void SetValue(JObject jObject, T newValue)
        {
            JObject current = jObject;
            foreach (string component in pathComponents.SkipLast(1))
            {
                if (current.ContainsKey(component))
                {
                    if (current[component] is JObject jobj)
                    {
                        current = jobj;
                        continue;
                    }
                }
                JObject createdJObject = new JObject();
                current[component] = createdJObject;
                current = createdJObject;
            }

            current[pathComponents.Last()] = JToken.FromObject(newValue);
        }

        private JToken GetTokenFromPath(JObject jObject)
        {
            JObject token = GetParentTokenFromPath(jObject);
            if (token != null)
            {
                if (token.ContainsKey(pathComponents.Last()))
                {
                    return token[pathComponents.Last()];
                }
                else
                {
                    return null;
                }
            }
            // Reached for single-component paths, where the component is looked up at the root,
            // and also when an intermediate object is missing, in which case the path is absent.
            return pathComponents.Length == 1 ? jObject[pathComponents.First()] : null;
        }

        /// <summary>
        /// Returns null both when an intermediate step is missing and for single-component paths,
        /// where the loop never runs.
        /// </summary>
        private JObject GetParentTokenFromPath(JObject jObject)
        {
            JObject current = null;
            foreach (string component in pathComponents.SkipLast(1))
            {
                JObject parent = current ?? jObject;
                if (parent.ContainsKey(component))
                {
                    if (parent[component] is JObject jobj)
                    {
                        current = jobj;
                        continue;
                    }
                }
                return null;
            }
            return current;
        }
    }

}
