/*
 * Declares saving, loading and clearing ScriptableObject data, with Save returning a bool.
 */
namespace MibeNo.Serialization
{
    public interface ISerializationContext
    {
        bool Save<T>(T objectToSave) where T : UnityEngine.ScriptableObject;
        T Load<T>() where T : UnityEngine.ScriptableObject;
        void Clear();
    }
}
