// Stand-in for UnityEngine.ScreenCapture (Unity engine): nothing is drawn here, so a screenshot is
// the empty (transparent black) screen at the window size, written as PNG.
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(filename, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
        }
    }
}
