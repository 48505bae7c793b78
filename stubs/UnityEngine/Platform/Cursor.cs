// Stand-in for UnityEngine.Cursor and CursorLockMode (Unity engine): keeps the visibility and lock
// state it is given.
namespace UnityEngine
{
    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
    }
}
