// Stand-in for UnityEngine's Debug: log calls go to the console and raise Application.logMessageReceived; drawing calls do nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Always true here. Unity gives false in a release player build.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args), context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), context);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            string text = exception == null ? "null exception" : exception.GetType().Name + ": " + exception.Message;
            Emit(LogType.Exception, text, exception?.StackTrace ?? "");
        }
        public static void LogAssertion(object message) => Write(LogType.Assert, message, null);

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message, context); }

        // Pauses the editor in Unity; the stand-in has no editor.
        public static void Break() { }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }

        static void Write(LogType type, object message, Object context)
        {
            string text = message == null ? "Null" : message is Object o && !o ? "null" : message.ToString();
            // Log and Warning messages reach logMessageReceived with an empty stack trace here.
            // Unity passes a stack trace for these types too under its default settings.
            Emit(type, text, type == LogType.Log || type == LogType.Warning ? "" : Environment.StackTrace);
        }

        static void Emit(LogType type, string text, string stack)
        {
            if (StandIn.PlayerLoop.EchoLog)
            {
                string prefix = type switch { LogType.Warning => "[warning] ", LogType.Error => "[error] ", LogType.Exception => "[exception] ", LogType.Assert => "[assert] ", _ => "" };
                if (type == LogType.Exception && stack.Length > 0) Console.WriteLine(prefix + text + "\n" + stack);
                else Console.WriteLine(prefix + text);
            }
            Application.RaiseLog(text, stack, type);
        }
    }
}
