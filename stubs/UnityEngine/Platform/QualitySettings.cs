// Stand-in for UnityEngine.QualitySettings (Unity engine): keeps the vertical sync setting it is given.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
