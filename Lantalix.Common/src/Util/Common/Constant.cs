namespace Lantalix.Util.Common
{
    /// <summary>
    /// Names used by the recording configuration (MediaConfig): the file it is kept in and the
    /// keys of its items. The sample rate keeps the key of the older settings file, so that
    /// MediaConfig's import from that file carries it over.
    /// </summary>
    public static class Constant
    {
        public const string XmlRecordingNode = "Recording.konf";

        public const string XmlAudioSampleRateNode = "AVSampleFreq";
        public const string XmlAudioChannelsNode = "AudioChannels";
        public const string XmlVideoCaptureDeviceNode = "VideoCaptureDevice";
        public const string XmlAudioCaptureDeviceNode = "AudioCaptureDevice";
        public const string XmlVideoWidthNode = "VideoWidth";
        public const string XmlVideoHeightNode = "VideoHeight";
        public const string XmlVideoFPSNode = "VideoFPS";
        public const string XmlVideoBitCountNode = "VideoBitCount";
        public const string XmlVideoSubtypeNode = "VideoSubtype";
        public const string XmlRecordingLevelNode = "RecordingLevel";
        public const string XmlVideoCodecNode = "VideoCodec";
        public const string XmlAudioCodecNode = "AudioCodec";
        public const string XmlUseMediaFoundationNode = "UseMediaFoundation";
        public const string XmlUseFFMENode = "UseFFME";
    }
}
