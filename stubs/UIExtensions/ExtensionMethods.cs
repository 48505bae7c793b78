// Stand-in for the extension methods of UnityEngine.UI.Extensions (Unity UI Extensions): the
// component already on a game object, or a new one; the canvas a rect transform lies in.
namespace UnityEngine.UI.Extensions
{
    public static class ExtensionMethods
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }

        public static Canvas GetParentCanvas(this RectTransform rt)
        {
            return rt.GetComponentInParent<Canvas>();
        }
    }
}
