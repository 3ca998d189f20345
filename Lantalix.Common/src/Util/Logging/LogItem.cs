using System;

namespace Lantalix.Util.Logging
{
    /// <summary>
    /// One entry for the log: what happened, where and how severe it is.
    /// </summary>
    public class LogItem
    {
        public LogItem(string category, string message, Severity severity, Exception exception = null)
        {
            Category = category;
            Message = message;
            Severity = severity;
            Exception = exception;
            Timestamp = DateTime.Now;
        }

        public string Category { get; set; }
        public string Message { get; set; }
        public Severity Severity { get; set; }
        public Exception Exception { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
