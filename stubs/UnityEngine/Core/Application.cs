// Stand-in for UnityEngine.Application (Unity engine). persistentDataPath is the folder that the
// environment variable MIBENO_PERSISTENT_DATA_PATH names (a folder under the temp folder if unset).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer = 13,
        Switch = 32
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static string version => "1.0";

        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("MIBENO_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "MibeNo");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // The player opens a browser; here the address is only logged.
        public static void OpenURL(string url)
        {
            Debug.Log($"OpenURL: {url}");
        }

        public static bool IsPlaying(Object obj) => true;

        public static void Quit()
        {
            quitting?.Invoke();
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
