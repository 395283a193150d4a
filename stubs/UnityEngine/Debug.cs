// Stand-in for the Unity engine: Debug, which writes to the console and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void write(LogType type, string message, string stackTrace)
        {
            Console.Error.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
            Application.raiseLog(message, stackTrace, type);
        }

        /// <summary>
        /// Log and LogWarning pass an empty stack trace to Application.logMessageReceived in this
        /// stub, while Unity by default passes the script stack trace for these too.
        /// </summary>
        public static void Log(object message) { write(LogType.Log, message == null ? "Null" : message.ToString(), ""); }
        public static void LogWarning(object message) { write(LogType.Warning, message == null ? "Null" : message.ToString(), ""); }
        public static void LogError(object message) { write(LogType.Error, message == null ? "Null" : message.ToString(), Environment.StackTrace); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString()); }
        public static void Assert(bool condition) { if (!condition) write(LogType.Assert, "Assertion failed", Environment.StackTrace); }
    }
}
