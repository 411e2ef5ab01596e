// Stand-in for the Unity engine (UnityEngine): Debug writes logs to standard output; drawing calls do nothing.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Raised for each log line (the start prints them; tests may listen).</summary>
        public static event Action<string, LogType> LogMessage;
        /// <summary>
        /// Always true here; Unity gives true only in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => true;

        static void Write(object message, LogType type)
        {
            var text = message?.ToString() ?? "Null";
            if (LogMessage != null) LogMessage(text, type);
            else Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
        }
        public static void Log(object message) => Write(message, LogType.Log);
        /// <summary>
        /// The context is dropped here and in the other context overloads; Unity uses it to select
        /// the object when the log entry is clicked in the Editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogError(object message, Object context) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);
        public static void LogException(Exception exception, Object context) => Write(exception, LogType.Exception);
        public static void LogFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Log);
        public static void LogWarningFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Warning);
        public static void LogErrorFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Error);
        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", LogType.Assert); }
        public static void Assert(bool condition, object message) { if (!condition) Write(message, LogType.Assert); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
    }
}
