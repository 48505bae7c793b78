// Stand-in for the component extensions of Unity.VisualScripting (Visual Scripting package): add a
// component through any component of a game object, or get the one already there.
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class ComponentHolderExtensions
    {
        public static T AddComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.AddComponent<T>();
        }

        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            var existing = gameObject.GetComponent<T>();
            return existing != null ? existing : gameObject.AddComponent<T>();
        }

        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.GetOrAddComponent<T>();
        }
    }
}
