using System;

namespace Lantalix.Util.Logging
{
    /// <summary>
    /// The idea is that each of the top modules in our system (TCC, ACC...) uses this class to log important events.
    /// </summary>
    public interface ILogger
    {
		/// <summary>
		/// If the logging severity gets more detailed than ERROR, need to re-set the LoggingExecutor
		/// before starting logging
		/// </summary>
		/// <param name="severity"></param>
	    void SetSeverityThreshold(Severity severity);
		/// <summary>
		/// Log an exceptions
		/// </summary>
		/// <param name="category">Major category of this error</param>
		/// <param name="exception">Exception that has occured. Uses the message of this exception and creates a details trace automatically.</param>
		/// <param name="buffered">If true, buffers items, otherwise sends the item immediately</param>
		void Log(Category category, Exception exception, bool buffered = true);
        /// <summary>
        /// Log an exceptions
        /// </summary>
        /// <param name="category">Major category of this error</param>
        /// <param name="exception">Exception that has occured. Uses the message of this exception and creates a details trace automatically.</param>
        /// <param name="message">Additional message</param>
        /// <param name="buffered">If true, buffers items, otherwise sends the item immediately</param>
        void Log(Category category, Exception exception, string message, bool buffered = true);
        /// <summary>
        /// Log a message
        /// </summary>
        /// <param name="category">Major category of this erorr</param>
        /// <param name="message">Message string systems personnel could understand. Also logs details about the method that
        /// called this log message if severity is verbose or debug. The logger uses StackTrace to get the details.</param>
        /// <param name="severity">The severity of this log message</param>
        /// <param name="buffered">If true, buffers items, otherwise sends the item immediately</param>
        void Log(Category category, string message, Severity severity, bool buffered = true);
        /// <summary>
        /// Log an exceptions
        /// </summary>
        /// <param name="category">Major category of this erorr</param>
        /// <param name="exception">Exception that has occured. Uses the message of this exception and creates a details trace automatically.</param>
        /// <param name="message">Message string systems personnel could understand. Also logs details about the method that
        /// called this log message if severity is verbose or debug. The logger uses StackTrace to get the details.</param>
        /// <param name="severity">The severity of this log message</param>
        /// <param name="buffered">If true, buffers items, otherwise sends the item immediately</param>
        void Log(Category category, Exception exception, string message, Severity severity, bool buffered = true);
        /// <summary>
        /// Log an exceptions
        /// </summary>
        /// <param name="category">Unknown category of this erorr</param>
        /// <param name="exception">Exception that has occured. Uses the message of this exception and creates a details trace automatically.</param>
        /// <param name="message">Message string systems personnel could understand. Also logs details about the method that
        /// called this log message if severity is verbose or debug. The logger uses StackTrace to get the details.</param>
        /// <param name="severity">The severity of this log message</param>
        /// <param name="buffered">If true, buffers items, otherwise sends the item immediately</param>
        void Log(string category, Exception exception, string message, Severity severity, bool buffered = true);
        /// <summary>
        /// Log an exceptions
        /// </summary>
        /// <param name="item">an instance of LogItem to be logged</param>
        /// <param name="buffered">If true, buffers items, otherwise sends the item immediately</param>
        void Log(LogItem item, bool buffered = true);
        /// <summary>
        /// Log an exceptions
        /// </summary>
        /// <param name="item">an instance of LogItem to be logged</param>
        /// <param name="buffered">If true, buffers items, otherwise sends the item immediately</param>
        void PreparedLog(LogItem item, bool buffered = true);
        /// <summary>
        /// Does clean up for resources
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// The severity of the log message.
    /// </summary>
    public enum Severity { error, debug, verbose, notapplicable }

    /// <summary>
    /// Major category of the error. The idea is that the log message tells the place where the
    /// error is happening, i.e. the logger is usually the base class for many applications.
    /// Logger can not provide information in which context is this used (i.e. in TCC or ACC context)
    /// </summary>
    public enum Category
    {
        /// <summary>
        /// Error in updating application configuration, loading a file etc
        /// </summary>
        CONFIG, 
        /// <summary>
        /// Error in sending a message through pipe, notifier or udp
        /// </summary>
        COMM,
        /// <summary>
        /// A remote message failed or something related to remote communications failed
        /// </summary>
        REMOTECOMM,
        /// <summary>
        /// Error in screencast sending or receiving
        /// </summary>
        SCRNCAST,
        /// <summary>
        /// Error in setting udp buffer sizes (applies only to windows systems)
        /// </summary>
        UDPTUNING,
        /// <summary>
        /// Error in reading device license file
        /// </summary>
        LICENSE,
        /// <summary>
        /// Error when trying to play or stop a play sequence
        /// </summary>
        BM,
        /// <summary>
        /// Error that affects gui, i.e. something cannot be played or displayed
        /// </summary>
        GUI,
        /// <summary>
        /// Error that occurred while EDU module was running (checking broadcasts, playing exercise etc)
        /// </summary>
        EDU,
        /// <summary>
        /// Error occurred while sending or receiving a file through FTP.
        /// </summary>
        FTP,
        /// <summary>
        /// Error occurred while sending or receiving a file through HTTP.
        /// </summary>
        HTTP,
        /// <summary>
        /// Error occurred while sending or receiving a file through FTP or HTTP.
        /// </summary>
        XFER,
        /// <summary>
        /// Error occurred while applying diagnostics functions
        /// </summary>
        DIAG,
        /// <summary>
        /// Error in multithreading
        /// </summary>
        THREADING,
        /// <summary>
        /// Category used to test backup with FileDownloader
        /// </summary>
        TEMP,
        /// <summary>
        /// Category for unit tests
        /// </summary>
        TEST,
        /// <summary>
        /// Category for unhandled exceptions
        /// </summary>
        CRASH,
        /// <summary>
        /// An error with the device DANTE
        /// </summary>
        DANTE,
        /// <summary>
        /// An error with the device DANTE, but more specifically with the 
        /// DanteGateway parts
        /// </summary>
        DANTEGATEWAY,
        /// <summary>
        /// An error with the device DANTE, but more specifically with the 
        /// DanteStatus parts
        /// </summary>
        DANTESTATUS,
        /// <summary>
        /// An error with the device DANTE, but more specifically with the 
        /// CoconDCB parts
        /// </summary>
        COCON,
        /// <summary>
        /// An error with the ERS
        /// </summary>
        ERS,
        /// <summary>
        /// An error with the Media source
        /// </summary>
        MEDIA,
        /// <summary>
        /// An error with a component that uses windows api
        /// </summary>
        WINAPI,
        /// <summary>
        /// An error with a component that uses ffmpeg
        /// </summary>
        FFMPEG,
        /// <summary>
        /// An alert from monitor that zabbix might have issues with
        /// </summary>
        ZABBIX,
        /// <summary>
        /// Usage logging / measuring
        /// </summary>
	    USAGE,
        /// <summary>
        /// Remote usage logging / measuring
        /// </summary>
        REMOTEUSAGE,
        /// <summary>
        /// Recording (Screencast & A/V-recording)
        /// </summary>
        RECORDING,
        /// <summary>
        /// Simulation testing mode
        /// </summary>
        SIMULATION,
        /// <summary>
        /// Error in Tokbox operations
        /// </summary>
        TOKBOX,
		/// <summary>
		/// A category for rtp snapshot recorder
		/// </summary>
	    SCM
    };
}
