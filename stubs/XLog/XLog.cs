// Replacement for the XLog logger (XLog cannot be had): one line per entry on standard error.
using System;
using System.Collections.Generic;
using XLog.Level;
using XLog.Mixins;

namespace XLog.Level
{
    internal enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}

namespace XLog.Mixins
{
    /// <summary>Builds the text of one log line: level, tag, category when given, message, exception.</summary>
    internal static class LogLineFormat
    {
        public static string Compose(LogLevel level, string tag, long? category, string message, Exception ex)
        {
            var categoryText = category.HasValue ? $" [{category.Value}]" : string.Empty;
            var exceptionText = ex == null ? string.Empty : " " + ex;
            return $"{level.ToString().ToUpperInvariant()} {tag}{categoryText}: {message}{exceptionText}";
        }
    }
}

namespace XLog
{
    public class LogConfig
    {
    }

    public class LogManager
    {
        private readonly Dictionary<string, Logger> _loggers = new Dictionary<string, Logger>();

        /// <summary>Ready without any set-up.</summary>
        public static LogManager Default { get; } = new LogManager();

        /// <summary>One logger per tag; the stand-in has nothing to configure.</summary>
        public Logger GetLogger(string tag, LogConfig config = null)
        {
            tag = tag ?? string.Empty;
            lock (_loggers)
            {
                if (!_loggers.TryGetValue(tag, out var logger))
                {
                    _loggers[tag] = logger = new Logger(tag);
                }
                return logger;
            }
        }
    }

    /// <summary>Never throws: it is called inside catch blocks.</summary>
    public class Logger
    {
        private readonly string _tag;

        internal Logger(string tag)
        {
            _tag = tag;
        }

        public void Trace(string message, Exception ex = null) => Write(LogLevel.Trace, null, message, ex);
        public void Trace(long category, string message, Exception ex = null) => Write(LogLevel.Trace, category, message, ex);
        public void Debug(string message, Exception ex = null) => Write(LogLevel.Debug, null, message, ex);
        public void Debug(long category, string message, Exception ex = null) => Write(LogLevel.Debug, category, message, ex);
        public void Info(string message, Exception ex = null) => Write(LogLevel.Info, null, message, ex);
        public void Info(long category, string message, Exception ex = null) => Write(LogLevel.Info, category, message, ex);
        public void Warn(long category, string message, Exception ex = null) => Write(LogLevel.Warn, category, message, ex);
        public void Error(string message, Exception ex = null) => Write(LogLevel.Error, null, message, ex);
        public void Error(long category, string message, Exception ex = null) => Write(LogLevel.Error, category, message, ex);
        public void Fatal(long category, string message, Exception ex = null) => Write(LogLevel.Fatal, category, message, ex);

        private void Write(LogLevel level, long? category, string message, Exception ex)
        {
            try
            {
                Console.Error.WriteLine(LogLineFormat.Compose(level, _tag, category, message, ex));
            }
            catch (Exception)
            {
                // Logging must never fail the caller.
            }
        }
    }
}
