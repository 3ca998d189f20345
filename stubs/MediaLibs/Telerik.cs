// Stand-in for Telerik UI for WPF's RadWebCam and its Media Foundation types: only the members that
// parts 004 and 002 call. Plain, as it is a camera: it finds no devices and records nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Telerik.Windows.MediaFoundation;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.MediaFoundation
{
    public class MediaFoundationDeviceInfo
    {
        public string FriendlyName { get; set; }
    }

    public class MediaFoundationVideoFormatInfo
    {
        public int FrameSizeWidth { get; set; }
        public int FrameSizeHeight { get; set; }
        public int FrameRate { get; set; }
        public Guid SubType { get; set; }
        public string SubTypeDisplayName { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    public enum CameraErrorState { USEDINOTHERAPPLICATION }

    public class CameraError
    {
        public CameraErrorState ErrorState { get; set; }
        public string Message { get; set; }
    }

    public class CameraErrorEventArgs : EventArgs
    {
        public CameraError Error { get; set; }
    }

    public class RecordingStartedEventArgs : EventArgs
    {
    }

    public class RadWebCam : Control
    {
        public event EventHandler<RecordingStartedEventArgs> RecordingStarted;
        public event RoutedEventHandler RecordingEnded;
        public event EventHandler<CameraErrorEventArgs> CameraError;

        public string RecordingFilePath { get; set; }

        public static ReadOnlyCollection<MediaFoundationDeviceInfo> GetVideoCaptureDevices()
        {
            return new List<MediaFoundationDeviceInfo>().AsReadOnly();
        }

        public static ReadOnlyCollection<MediaFoundationDeviceInfo> GetAudioCaptureDevices()
        {
            return new List<MediaFoundationDeviceInfo>().AsReadOnly();
        }

        public static ReadOnlyCollection<MediaFoundationVideoFormatInfo> GetVideoFormats(MediaFoundationDeviceInfo device, bool includeAll)
        {
            return new List<MediaFoundationVideoFormatInfo>().AsReadOnly();
        }

        public void Initialize(MediaFoundationDeviceInfo videoDevice, MediaFoundationVideoFormatInfo videoFormat, MediaFoundationDeviceInfo audioDevice) { }
        public void Start() { }
        public void Stop() { }
        public void ShutDown() { }
        public void StartRecording() { }
        public void StopRecording() { }
    }
}
