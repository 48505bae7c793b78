// Stand-in for UnityEngine.Screen, Resolution, RefreshRate and FullScreenMode (Unity engine): a
// 1920x1080 window at 96 dpi on a 1920x1080, 60 Hz display; SetResolution changes the window.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        Windowed = 3
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static float dpi => 96f;

        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        // The display's modes: the one 1920x1080 display offers these window sizes.
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 }
        };

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }
}
