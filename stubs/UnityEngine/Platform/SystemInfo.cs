// Stand-in for UnityEngine.SystemInfo (Unity engine): the operating system this runs on.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }
}
