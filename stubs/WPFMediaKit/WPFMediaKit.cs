// Stand-in for WPFMediaKit (DirectShow playback and capture elements, device and codec lists): only
// the members that parts 004 and 002 call. Plain, as it is a device and a renderer: it finds no
// devices or codecs, plays and records nothing, and shows nothing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using DirectShowLib;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }

    public static class VideoCapturePlayer
    {
        public static List<string> GetAvailableAudioCodecs()
        {
            return new List<string>();
        }

        public static List<string> GetAvailableVideoCodecs()
        {
            return new List<string>();
        }
    }
}

namespace WPFMediaKit.DirectShow.Controls
{
    using WPFMediaKit.DirectShow.MediaPlayers;

    public class Resolution : IComparable<Resolution>
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int BitCount { get; set; }
        public int FPS { get; set; }
        public Guid SubType { get; set; }

        public int CompareTo(Resolution other)
        {
            int result = (Width * Height).CompareTo(other.Width * other.Height);
            return result != 0 ? result : FPS.CompareTo(other.FPS);
        }

        public override string ToString()
        {
            return string.Format("{0} x {1}, {2} bit, {3} fps", Width, Height, BitCount, FPS);
        }
    }

    public class ResolutionList : List<Resolution>
    {
    }

    public static class MultimediaUtil
    {
        public static DsDevice[] VideoInputDevices { get { return new DsDevice[0]; } }
        public static string[] AudioInputSources { get { return new string[0]; } }
        public static string[] AudioRendererNames { get { return new string[0]; } }

        public static ResolutionList GetResolutionList(IMoniker moniker)
        {
            return new ResolutionList();
        }
    }

    public class MediaElementBase : FrameworkElement
    {
        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaClosed;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public MediaState LoadedBehavior { get; set; }
        public double Volume { get; set; }
        public double Balance { get; set; }
        public string AudioRenderer { get; set; }

        public void Play() { }
        public void Pause() { }
        public void Stop() { }
        public void Close() { }
    }

    public class MediaUriElement : MediaElementBase
    {
        public bool Loop { get; set; }
        public bool MixChannels { get; set; }
        public Uri Source { get; set; }
        public long MediaPosition { get; set; }
        public long MediaDuration { get; private set; }
    }

    public class VideoCaptureElement : MediaElementBase
    {
        public event EventHandler RecordingStarted;
        public event EventHandler RecordingStopped;
        public event EventHandler CapturingInterrupted;

        public DsDevice VideoCaptureDevice { get; set; }
        public string AudioCaptureSource { get; set; }
        public string VideoCaptureStillImage { get; set; }
        public string VideoCodec { get; set; }
        public string AudioCodec { get; set; }
        public string OutputFileName { get; set; }
        public int DesiredPixelWidth { get; set; }
        public int DesiredPixelHeight { get; set; }
        public int FPS { get; set; }
        public Guid SubType { get; set; }
        public bool BridgeMode { get; set; }
        public bool RecordOnlyRight { get; set; }
        public int Ip { get; set; }
        public int NaturalVideoWidth { get; private set; }
        public int NaturalVideoHeight { get; private set; }

        public void Reinitialize() { }
        public void PauseRecording() { }
        public void StopRecording() { }
    }
}
