// Stand-in for UnityEngine.Debug (Unity engine): log messages go to the console and to
// Application.logMessageReceived, as in the player. isDebugBuild is false, as in a release player,
// unless the host runs a development build (EngineLoop.DevelopmentBuild).
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Warning = 2,
        Log,
        Exception
    }

    public static class Debug
    {
        public static bool isDebugBuild => EngineLoop.DevelopmentBuild;

        public static void Log(object message) => Write(LogType.Log, message);

        public static void Log(object message, Object context) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception, exception?.StackTrace);

        public static void LogException(Exception exception, Object context) => LogException(exception);

        // Pauses the editor; a player has nothing to pause.
        public static void Break()
        {
        }

        private static void Write(LogType type, object message, string stackTrace = "")
        {
            var text = message is Exception e ? $"{e.GetType().Name}: {e.Message}" : message?.ToString() ?? "Null";
            // An exception is printed with its stack trace, as the player's log shows it.
            var line = type == LogType.Log ? text : $"[{type}] {(message is Exception ex ? ex.ToString() : text)}";
            if (type == LogType.Log)
            {
                Console.Out.WriteLine(line);
            }
            else
            {
                Console.Error.WriteLine(line);
            }
            Application.RaiseLogMessage(text, stackTrace ?? "", type);
        }
    }
}
