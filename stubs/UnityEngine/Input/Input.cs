// Stand-in for UnityEngine.Input (the legacy input manager). No legacy device is connected, so
// nothing is ever pressed and the pointer stays at the origin; input is fed through the Input
// System stand-in (UnityEngine.InputSystem.InputSystem.FeedInput) instead.
namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;

        public static bool GetKey(KeyCode key)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return false;
        }

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }
    }
}
