using Lantalix.Util.Logging;

namespace Lantalix.Common
{
    /// <summary>
    /// Usage measuring: writes each entry through the application's logger under Category.USAGE.
    /// </summary>
    public static class SeriLogger
    {
        public static void WriteLog(string info, Global.UsageInfoType type)
        {
            LoggerService.Logger.Log(Category.USAGE, $"{type}: {info}", Severity.notapplicable, true);
        }

        public static void LogActivityInfo(ActivityInfo activityInfo)
        {
            LoggerService.Logger.Log(Category.USAGE, $"Activity: interpreting {activityInfo.InterpretingType}, source {activityInfo.SourceType}, record {activityInfo.Record}", Severity.notapplicable, true);
        }

        public static void LogActivityDuration(decimal minutes)
        {
            LoggerService.Logger.Log(Category.USAGE, $"Activity duration (min): {minutes}", Severity.notapplicable, true);
        }

        public static void LogAppSessionDuration(int duration)
        {
            LoggerService.Logger.Log(Category.USAGE, $"Session duration (s): {duration}", Severity.notapplicable, true);
        }
    }
}
