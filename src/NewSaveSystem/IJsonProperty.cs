/*
 * Declares a JSON property that applies its default value or copies from a source object to a
 * target.
 */
using Newtonsoft.Json.Linq;

namespace NewSaveSystem
{
    public interface IJsonProperty
    {
        void ApplyDefaultValue(JObject jObject);
        void CopyOrSetDefault(JObject source, JObject target);
    }
}
