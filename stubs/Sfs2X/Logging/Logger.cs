// Stand-in for the SmartFoxServer 2X client API (Sfs2X.Logging): log levels and a logger that queues log events for SmartFox.AddLogListener listeners.
using System;
using System.Collections.Generic;
using Sfs2X.Core;

namespace Sfs2X.Logging
{
    public enum LogLevel
    {
        DEBUG = 100,
        INFO = 200,
        WARN = 300,
        ERROR = 400
    }

    public class LoggerEvent : BaseEvent
    {
        private readonly LogLevel m_level;

        public LoggerEvent(LogLevel level, IDictionary<string, object> parameters) : base(LogEventType(level), parameters)
        {
            m_level = level;
        }

        public LogLevel Level => m_level;

        public static string LogEventType(LogLevel level)
        {
            return "LOG_" + level;
        }
    }

    public class Logger
    {
        private readonly SmartFox m_smartFox;
        private bool m_enableConsoleTrace = true;
        private bool m_enableEventDispatching = true;
        private LogLevel m_loggingLevel = LogLevel.INFO;

        public Logger(SmartFox smartFox)
        {
            m_smartFox = smartFox;
        }

        public void Debug(params string[] messages)
        {
            Log(LogLevel.DEBUG, string.Join(" ", messages));
        }

        public void Info(params string[] messages)
        {
            Log(LogLevel.INFO, string.Join(" ", messages));
        }

        public void Warn(params string[] messages)
        {
            Log(LogLevel.WARN, string.Join(" ", messages));
        }

        public void Error(params string[] messages)
        {
            Log(LogLevel.ERROR, string.Join(" ", messages));
        }

        private void Log(LogLevel level, string message)
        {
            if (level < m_loggingLevel)
            {
                return;
            }
            if (m_enableConsoleTrace && m_smartFox != null && m_smartFox.Debug)
            {
                Console.WriteLine("[SFS - " + level + "] " + message);
            }
            if (m_enableEventDispatching && m_smartFox != null)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters["message"] = message;
                m_smartFox.QueueLogEvent(new LoggerEvent(level, parameters));
            }
        }
    }
}
