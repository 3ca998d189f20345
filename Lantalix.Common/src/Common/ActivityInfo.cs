namespace Lantalix.Common
{
    /// <summary>
    /// Settings of one training activity.
    /// </summary>
    public class ActivityInfo
    {
        /// <summary>
        /// An activity folder path that ends with this takes metafile added to it; any other
        /// folder path takes metafileext, so the metadata file always lands inside the folder.
        /// </summary>
        public const string extension = @"\";
        public const string metafile = "metadata.json";
        public const string metafileext = @"\" + metafile;
        /// <summary>
        /// Replaces the last extension of a recorded version to name its metadata file.
        /// </summary>
        public const string RecVersionExtension = ".json";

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
