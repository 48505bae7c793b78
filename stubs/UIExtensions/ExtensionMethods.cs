// Stand-in for the extension methods of UnityEngine.UI.Extensions (Unity UI Extensions): the
// component already on a game object, or a new one.
namespace UnityEngine.UI.Extensions
{
    public static class ExtensionMethods
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }
    }
}
