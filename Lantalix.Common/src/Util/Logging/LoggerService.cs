namespace Lantalix.Util.Logging
{
    /// <summary>
    /// Holds the logger of the application. Until a logger is set, messages go nowhere.
    /// </summary>
    public static class LoggerService
    {
        private static ILogger logger = new CompositeLogger(new System.Collections.Generic.Dictionary<string, ILogger>());

        public static ILogger Logger
        {
            get { return logger; }
        }

        public static void SetLogger(ILogger newLogger)
        {
            logger = newLogger;
        }
    }
}
