// Stand-in for the Unity engine (UnityEngine): the log. Messages go to standard output and to
// Application.logMessageReceived, as the player's log would.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message?.ToString() ?? "Null", string.Empty);
        }

        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message?.ToString() ?? "Null", string.Empty);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message?.ToString() ?? "Null", Environment.StackTrace);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? string.Empty);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        // the player's log: standard output, unless the game takes the messages itself
        static void Write(LogType type, string message, string stackTrace)
        {
            if (!Application.RaiseLog(message, stackTrace, type) || type == LogType.Exception)
            {
                string prefix = type == LogType.Log ? string.Empty : type + ": ";
                Console.Out.WriteLine(prefix + message);
                if (type == LogType.Exception)
                    Console.Out.WriteLine(stackTrace);
            }
        }
    }
}
