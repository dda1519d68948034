// Stand-in for the engine's Debug: log lines go to the console (standard output); drawing does nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Fixed at false in this stub; Unity gives true in the Editor and in Development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Write(null, message); }
        public static void Log(object message, Object context) { Write(null, message); }
        public static void LogFormat(string format, params object[] args) { Write(null, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Write(null, string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error", string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Write("Error", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception", exception); }

        /// <summary>
        /// Draws nothing in this stub; Unity draws the ray as a line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }

        static void Write(string level, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine(level == null ? text : level + ": " + text);
        }
    }
}
