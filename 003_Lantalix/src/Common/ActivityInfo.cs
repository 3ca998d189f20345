namespace Lantalix.Common
{
    /// <summary>
    /// Settings of one training activity.
    /// </summary>
    public class ActivityInfo
    {
        public ActivityInfo()
        {
        }

        public string BoothList { get; set; }

        public Media.RecordingMetadata.InterpretingType InterpretingType { get; set; }

        public ITF.SourceType SourceType { get; set; }

        public string DesktopZone { get; set; }

        public string MediaFile { get; set; }

        /// <summary>
        /// Record selects whether students are recorded during the activity.
        /// </summary>
        public bool Record { get; set; }

        public bool AutoCollect { get; set; }

        public string Session { get; set; }

        public string StreamName { get; set; }

        public bool UseBoothcams { get; set; }

        public int PredefinedDuration { get; set; }

        public string Instructions { get; set; }
    }
}
