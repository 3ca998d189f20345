using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Lantalix.Util.Logging.BitFactoryFacade
{
    /// <summary>
    /// Writes the entries of one category to a file per month, named CATEGORY_yyyyMM.eventlog.
    /// </summary>
    public class BitFactoryLogger : CompositeLogger
    {
        private readonly string logDir;
        private readonly string name;
        private readonly object fileLock = new object();

        private BitFactoryLogger(string logDir, string name) : base(new Dictionary<string, ILogger>())
        {
            this.logDir = logDir;
            this.name = name;
        }

        public static void CreateCategorisedLoggers(string logDir, string[] names, out Dictionary<string, ILogger> loggers)
        {
            loggers = new Dictionary<string, ILogger>();
            foreach (var name in names)
            {
                loggers[name] = new BitFactoryLogger(logDir, name);
            }
        }

        public override void PreparedLog(LogItem item, bool buffered = true)
        {
            var line = new StringBuilder();
            line.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}", item.Timestamp, item.Severity, item.Message);
            if (item.Exception != null)
            {
                line.Append(Environment.NewLine).Append(item.Exception);
            }

            lock (fileLock)
            {
                try
                {
                    File.AppendAllText(Path.Combine(logDir, string.Format("{0}_{1:yyyyMM}.eventlog", name, item.Timestamp)),
                        line.ToString() + Environment.NewLine, Encoding.UTF8);
                }
                catch (IOException)
                {
                    // a log that can't be written must not stop the application
                }
            }
        }
    }
}
