using System;
using System.Collections.Generic;

namespace Lantalix.Util.Logging
{
    /// <summary>
    /// Hands each message to the logger of its category, when its severity passes the threshold.
    /// Messages of a category without a logger are dropped.
    /// </summary>
    public class CompositeLogger : ILogger
    {
        private readonly Dictionary<string, ILogger> loggers;
        private Severity threshold = Severity.error;

        public CompositeLogger(Dictionary<string, ILogger> loggers)
        {
            this.loggers = loggers;
        }

        public void SetSeverityThreshold(Severity severity)
        {
            threshold = severity;
        }

        public void Log(Category category, Exception exception, bool buffered = true)
        {
            Log(new LogItem(category.ToString(), exception.Message, Severity.error, exception), buffered);
        }

        public void Log(Category category, Exception exception, string message, bool buffered = true)
        {
            Log(new LogItem(category.ToString(), message, Severity.error, exception), buffered);
        }

        public void Log(Category category, string message, Severity severity, bool buffered = true)
        {
            Log(new LogItem(category.ToString(), message, severity), buffered);
        }

        public void Log(Category category, Exception exception, string message, Severity severity, bool buffered = true)
        {
            Log(new LogItem(category.ToString(), message, severity, exception), buffered);
        }

        public void Log(string category, Exception exception, string message, Severity severity, bool buffered = true)
        {
            Log(new LogItem(category, message, severity, exception), buffered);
        }

        public void Log(LogItem item, bool buffered = true)
        {
            // notapplicable marks usage entries, which are written whatever the threshold
            if (item.Severity == Severity.notapplicable || item.Severity <= threshold)
            {
                PreparedLog(item, buffered);
            }
        }

        public virtual void PreparedLog(LogItem item, bool buffered = true)
        {
            ILogger logger;
            lock (loggers)
            {
                if (!loggers.TryGetValue(item.Category, out logger))
                {
                    return;
                }
            }
            logger.PreparedLog(item, buffered);
        }

        public void Dispose()
        {
            lock (loggers)
            {
                foreach (var logger in loggers.Values)
                {
                    logger.Dispose();
                }
                loggers.Clear();
            }
        }
    }
}
