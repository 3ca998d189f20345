/*
 * Keeps the recording settings, reads and writes them as XML through the ConfigData overrides
 * readValues and storeValues, and checks them against the capture devices and codecs found on the
 * machine. The parameterless constructor runs PopulateDevices, then LoadCodecs, then
 * SelectDevices. The last two replace empty or unavailable choices with defaults, and any change
 * is saved at once. Codec loading and device selection each run once per instance, guarded by two
 * volatile flags, unless SelectDevices is called with force, which also enumerates the devices
 * again. CreateAudioRecorder and CreateVideoRecorder build recorders configured from this
 * instance, and log and return null when construction fails.
 */
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Lantalix.Util.Common;
using Lantalix.Util.Logging;
using Telerik.Windows.Controls;
using Telerik.Windows.MediaFoundation;
using NAudio.Wave;
using System.Text.RegularExpressions;
using Lantalix.Common;
using NAudio.Wave.SampleProviders;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace Lantalix.Media
{
    /// <summary>
    /// Class to manage gathering all configration options for recording
    /// </summary>
    public class MediaConfig : ConfigData
    {
        private string _videoCaptureDeviceName,
                        _audioCaptureDeviceName,
                        _videoCodecName,
                        _audioCodecName;

        /// <summary>
        /// readValues supplies their fallbacks: sample rate 22050, bit depth 16, 640x480 at 30 fps,
        /// bit count 24 and level 100.
        /// </summary>
        private int _audioSampleRate,
                    _audioBitDepth,
                    _videoWidth,
                    _videoHeight,
                    _videoFPS,
                    _videoBitCount,
                    _recordingLevel;

        private Guid _videoSubtype;

        private bool _useMediaFoundation,
                     _useFFME;

        /// <summary>
        /// LoadCodecs and SelectDevices set these to true when they finish, and nothing in this
        /// class clears them, so later calls return false without touching anything; volatile makes
        /// a write on one thread visible to reads on another.
        /// </summary>
        private volatile bool _devicesSelected,
                              _codecsLoaded;

        /// <summary>
        /// Constructor do not Call directly! Use config.Data.MediaPlayer
        /// </summary>
        public MediaConfig() : base(Constant.XmlRecordingNode, true)
        {
            // Device lists must be filled before SelectDevices, which reads them.
            // UseMediaFoundation is still false here, because readValues has not been applied
            // through this path, so the DirectShow branch is used.
            this.PopulateDevices();
            // Make sure it has captured data
            bool changed = this.LoadCodecs();
            // The right side of the OR is evaluated first so SelectDevices always runs, even when
            // LoadCodecs already reported a change.
            changed = this.SelectDevices(false) || changed;
            // SaveData comes from the base class and runs only when a stale choice was cleared or
            // a default was filled in, so this constructor does not rewrite a configuration whose
            // choices were all valid.
            if (changed)
                this.SaveData();
        }

        /// <summary>
        /// Constuctor do not call directly! Use config.Data
        /// </summary>
        /// <param name="importFrom"></param>
        public MediaConfig(string importFrom) : base(importFrom, Constant.XmlRecordingNode)
        {

        }

        #region The Proprties

        /// <summary>
        /// The setters only store the value; the only name check here is SelectDevices, which runs
        /// from the parameterless constructor, so names set afterwards are not validated.
        /// </summary>
        public string VideoCaptureDeviceName { get { return  _videoCaptureDeviceName; } set { _videoCaptureDeviceName = value;  } }

        public string AudioCaptureDeviceName { get { return _audioCaptureDeviceName; } set { _audioCaptureDeviceName = value; } }

        public int AudioSampleRate { get { return _audioSampleRate; } set { _audioSampleRate = value; } }

        public int AudioBitDepth { get { return _audioBitDepth; } set { _audioBitDepth = value; } }

        public int VideoWidth { get { return _videoWidth; } set { _videoWidth = value; } }

        public int VideoHeight { get { return _videoHeight; } set { _videoHeight = value; } }

        public int VideoFPS { get { return _videoFPS; } set { _videoFPS = value; } }

        public int VideoBitCount { get { return _videoBitCount; } set { _videoBitCount = value; } }

        public Guid VideoSubtype { get { return _videoSubtype; } set { _videoSubtype = value; } }

        public int RecordingLevel 
        { 
            get { return _recordingLevel; } 
            set 
            {
                _recordingLevel = value;
            } 
        }
        public string VideoCodec { get { return _videoCodecName; } set { _videoCodecName = value; } }

        public string AudioCodec { get { return _audioCodecName; } set { _audioCodecName = value; } }

        /// <summary>
        /// Chooses the enumeration source in PopulateDevices: RadWebCam when true, MultimediaUtil
        /// otherwise; in both cases the audio names end up listed in WaveIn device order.
        /// </summary>
        public bool UseMediaFoundation { get { return _useMediaFoundation; } set { _useMediaFoundation = value; } }
        /// <summary>
        /// This flag is only loaded, stored and exposed here; nothing in this class branches on it.
        /// </summary>
        public bool UseFFME { get { return _useFFME; } set { _useFFME = value; } }

        /// <summary>
        /// The two device lists are set only by PopulateDevices and the two codec lists only by
        /// LoadCodecs, so after the importFrom constructor, whose body is empty, all four are null.
        /// </summary>
        public List<string> VideoCaptureDevices { get; private set; }

        public List<string> AudioCaptureDevices { get; private set; }

        public List<string> VideoCodecs { get; private set; }

        public List<string> AudioCodecs { get; private set; }
        #endregion

        #region ConfigData members
        // Implementation for ConfigData
        protected override bool readValues(XmlNode root)
        {
            // changed starts true and each result is ANDed in, so the method returns true only
            // when every readValue call returns true. Each call sits on the left of && and
            // therefore always runs, loading its field even after an earlier call returned false.
            // For example, a false from the sample-rate read makes changed false for good, yet the
            // other thirteen fields still load.
            bool changed = true;

            changed = base.readValue<int>(root, Constant.XmlAudioSampleRateNode, ref _audioSampleRate, 22050) && changed;
            changed = base.readValue<int>(root, Constant.XmlAudioChannelsNode, ref _audioBitDepth, 16) && changed;

            changed = base.readValue<string>(root, Constant.XmlVideoCaptureDeviceNode, ref _videoCaptureDeviceName, "") && changed;
            changed = base.readValue<string>(root, Constant.XmlAudioCaptureDeviceNode, ref _audioCaptureDeviceName, "") && changed;

            changed = base.readValue<int>(root, Constant.XmlVideoWidthNode, ref _videoWidth, 640) && changed;
            changed = base.readValue<int>(root, Constant.XmlVideoHeightNode, ref _videoHeight, 480) && changed;
            changed = base.readValue<int>(root, Constant.XmlVideoFPSNode, ref _videoFPS, 30) && changed;
            changed = base.readValue<int>(root, Constant.XmlVideoBitCountNode, ref _videoBitCount, 24) && changed;
            changed = base.readValue<Guid>(root, Constant.XmlVideoSubtypeNode, ref _videoSubtype, MediaSubType.YUY2) && changed;
            changed = base.readValue<int>(root, Constant.XmlRecordingLevelNode, ref _recordingLevel, 100) && changed;

            changed = base.readValue<string>(root, Constant.XmlVideoCodecNode, ref _videoCodecName, "") && changed;
            changed = base.readValue<string>(root, Constant.XmlAudioCodecNode, ref _audioCodecName, "") && changed;

            changed = base.readValue<bool>(root, Constant.XmlUseMediaFoundationNode, ref _useMediaFoundation, false) && changed;
            changed = base.readValue<bool>(root, Constant.XmlUseFFMENode, ref _useFFME, false) && changed;

            return changed;
        }

        /// <summary>
        /// Writes the same fourteen fields under the same node names that readValues reads, so a
        /// new setting must be added to both methods to survive a save and reload.
        /// </summary>
        protected override void storeValues(XmlDocument doc, XmlElement root)
        {
            base.storeValue(doc, root, Constant.XmlAudioSampleRateNode, _audioSampleRate);
            base.storeValue(doc, root, Constant.XmlAudioChannelsNode, _audioBitDepth);
            base.storeValue(doc, root, Constant.XmlVideoCaptureDeviceNode, _videoCaptureDeviceName);
            base.storeValue(doc, root, Constant.XmlAudioCaptureDeviceNode, _audioCaptureDeviceName);

            base.storeValue(doc, root, Constant.XmlVideoWidthNode, _videoWidth);
            base.storeValue(doc, root, Constant.XmlVideoHeightNode, _videoHeight);
            base.storeValue(doc, root, Constant.XmlVideoFPSNode, _videoFPS);
            base.storeValue(doc, root, Constant.XmlVideoBitCountNode, _videoBitCount);
            base.storeValue(doc, root, Constant.XmlVideoSubtypeNode, _videoSubtype);
            base.storeValue(doc, root, Constant.XmlRecordingLevelNode, _recordingLevel);

            base.storeValue(doc, root, Constant.XmlVideoCodecNode, _videoCodecName);
            base.storeValue(doc, root, Constant.XmlAudioCodecNode, _audioCodecName);

            base.storeValue(doc, root, Constant.XmlUseMediaFoundationNode, _useMediaFoundation);
            base.storeValue(doc, root, Constant.XmlUseFFMENode, _useFFME); 
        }

        #endregion

        //Populate the data available ...
        private void PopulateDevices()
        {
            // Set up the data options ...
            string[] list;


            // If enumeration throws, the list becomes empty rather than null, because SelectDevices
            // reads Count on it without a check.
            try
            {

                // Populate the video capture device names
                if (this.UseMediaFoundation)
                {
                    
                    // Both backends yield plain display names, and SelectDevices later matches the
                    // saved VideoCaptureDeviceName against them by exact, case-sensitive string
                    // equality.
                    var video = RadWebCam.GetVideoCaptureDevices();
                    this.VideoCaptureDevices = video.Select(x => x.FriendlyName).ToList();
                }
                else
                {
                    var mediaVideo = MultimediaUtil.VideoInputDevices;
                    this.VideoCaptureDevices = mediaVideo.Select(x => x.Name).ToList();
                }
            }
            catch (Exception ee)
            {
                this.VideoCaptureDevices = new List<string>();
                LoggerService.Logger.Log(Category.MEDIA, ee, "Could not found any capture devices", true);
            }


            // Get a list of availiable capture inputs
            list = new string[] { };
            // list holds full device names that are used only to lengthen the WaveIn product names
            // below; if this try fails, list keeps whatever was last assigned, which starts as the
            // empty array.
            try
            {
                if (this.UseMediaFoundation)
                {
                    var audio = RadWebCam.GetAudioCaptureDevices();
                    list = audio.Select(x => x.FriendlyName).ToArray();
                }
                else
                {
                    list = MultimediaUtil.AudioInputSources;
                    // Joining on '|' and splitting with RemoveEmptyEntries drops empty entries:
                    // {"Mic A", "", "Line In"} becomes "Mic A||Line In" and then {"Mic A", "Line
                    // In"}.
                    list = string.Join("|", list).Split(new char[] {'|'}, StringSplitOptions.RemoveEmptyEntries);
                }
                
            }
            catch (Exception ee)
            {
                // After a failure here the WaveIn loop below still runs, and devices without a
                // matching entry keep their bare product names.
                LoggerService.Logger.Log(Category.MEDIA, ee, "Could not get the AudioInputSources from " + (this.UseMediaFoundation ? "RadWebCam" : "MultimediaUtil"), true);
            }


            // Reset first so the property is an empty list, not null, if the WaveIn enumeration
            // throws.
            this.AudioCaptureDevices = new List<string>();
            try
            {
                // There is one slot per WaveIn device index, so position i in AudioCaptureDevices
                // is WaveIn device i; CreateAudioRecorder relies on this when it turns the
                // selected name back into an index.
                string[] found = new string[WaveIn.DeviceCount];

                // This should return a list of the Capture devicename ...
                for (int i = 0; i < WaveIn.DeviceCount; i++)
                {
                    bool isdone = false;

                    // get the capabilities
                    var caps = WaveIn.GetCapabilities(i);

                    // Dismiss the number at the end....
                    foreach (var item in list)
                    {
                        // The first source entry that begins with the ProductName wins; for
                        // example, ProductName "Microphone (USB Audio" picks "Microphone (USB
                        // Audio Device)". Two devices sharing a prefix therefore get the same full
                        // name.
                        if (item.StartsWith(caps.ProductName))
                        {
                            // copy the full string
                            found[i] = item;
                            isdone = true;
                            break;
                        }
                    }

                    if (!isdone)
                        found[i] = caps.ProductName;
                }
                // Assigned only after every device has been read; if GetCapabilities throws
                // partway, the empty list set above remains.
                this.AudioCaptureDevices = new List<string>(found);
            }
            catch (Exception ee)
            {
                LoggerService.Logger.Log(Category.MEDIA, ee, "Could not obtain a list of WaveIn.DeviceCount", true);
            }
        }

        //Populate the data available and use it to set the default variables
        private bool LoadCodecs()
        {
            // Returns true only when a saved codec was cleared or a default was picked; a second
            // call returns false at once and leaves the existing codec lists in place.
            bool changed = false;

            // We want to grab the codecs only once per session otherwise we will 
            // create memory overload
            if (!_codecsLoaded)
            {

                // Populate the Audio Codecs ...
                this.AudioCodecs = VideoCapturePlayer.GetAvailableAudioCodecs();

                // Populate the Video Codecs ...
                this.VideoCodecs = VideoCapturePlayer.GetAvailableVideoCodecs();

                #region Video Codec
                // If somehow one is still selected and it isnt available ...
                if (!string.IsNullOrEmpty(this.VideoCodec))
                {
                    // Contains is an exact, case-sensitive match, so a saved name that differs
                    // from the installed codec's name only in case is cleared too.
                    if (!this.VideoCodecs.Contains(this.VideoCodec))
                    {
                        this.VideoCodec = "";
                        changed = true;
                    }
                }

                // Select an appropriate video codec by default
                if (string.IsNullOrEmpty(this.VideoCodec))
                {
                    // This block is reached only with an empty VideoCodec, so a saved codec that
                    // is still installed is kept even when a preferred one exists. If neither
                    // encoder is present, VideoCodec stays empty, and changed is true only if the
                    // step above cleared a stale name.
                    if (this.VideoCodecs.Contains("MPEG-2 Video Encoder"))
                    {
                        // Desirable
                        this.VideoCodec = "MPEG-2 Video Encoder";
                        changed = true;
                    }
                    else if (this.VideoCodecs.Contains("Microsoft RTVideo Encoder"))
                    {
                        // Acceptable
                        this.VideoCodec = "Microsoft RTVideo Encoder";
                        changed = true;
                    }
                }

                LoggerService.Logger.Log(Category.MEDIA, "Using VideoCodec: " + VideoCodec, Severity.verbose, true);
                #endregion

                #region Audio Codec
                // If somehow one is still selected and it isnt available ...
                if (!string.IsNullOrEmpty(this.AudioCodec))
                {
                    if (!this.AudioCodecs.Contains(this.AudioCodec))
                    {
                        this.AudioCodec = "";
                        changed = true;
                    }
                }

                // Select an appropriate audio codec by default ...
                if (string.IsNullOrEmpty(this.AudioCodec))
                {
                    // As with video, only an empty AudioCodec reaches this chain, and with none of
                    // the three encoders present it stays empty.
                    if (this.AudioCodecs.Contains("Lame MP3 Encoder"))
                    {
                        // The best
                        this.AudioCodec = "Lame MP3 Encoder";
                        changed = true;
                    }
                    else if (this.AudioCodecs.Contains("MPEG Layer-3"))
                    {
                        // Very acceptable
                        this.AudioCodec = "MPEG Layer-3";
                        changed = true;
                    }
                    else if (this.AudioCodecs.Contains("Pcm Sample Encoder"))
                    {
                        // Desperate Times call for desperate measures
                        this.AudioCodec = "Pcm Sample Encoder";
                        changed = true;
                    }
                }

                LoggerService.Logger.Log(Category.MEDIA, "Using AudioCodec: " + AudioCodec, Severity.verbose, true);
                #endregion


                // Remove the actives
                _codecsLoaded = true;
            }

            return changed;
        }

        //Populate the actives and use it to check the current default variables by setting all defaults
        private bool SelectDevices(bool force = false)
        {
            // Without force, the method does nothing after its first run and returns false; with
            // force, it enumerates devices again and repeats the selection.
            bool changed = false;
            // If there was previously an invalid device selected then settle that issue
            if (force)
            {
                this.PopulateDevices();
            }

            if (!_devicesSelected || force)
            {
                // Choose an Appropriate VideoCaptureDeviceName
                LoggerService.Logger.Log(Category.MEDIA, string.Format("VideoCaptureDevices Count: {0}", this.VideoCaptureDevices.Count), Severity.verbose, true);
                int i = 0;
                foreach (var item in this.VideoCaptureDevices)
                {
                    LoggerService.Logger.Log(Category.MEDIA, string.Format("VideoCaptureDevices {0}: {1}", i, item), Severity.verbose, true);
                    i++;
                }

                // A saved name missing from the list, including an empty one, is replaced by the
                // first device; with no devices the saved name is kept and changed stays false.
                // Example: saved "Cam B" with devices {"Cam A"} gives "Cam A" and changed true.
                if (!this.VideoCaptureDevices.Contains(this.VideoCaptureDeviceName))
                {
                    if (this.VideoCaptureDevices.Count > 0)
                    {
                        this.VideoCaptureDeviceName = this.VideoCaptureDevices[0];
                        changed = true;
                    }
                }

                if (!string.IsNullOrEmpty(this.VideoCaptureDeviceName))
                    LoggerService.Logger.Log(Category.MEDIA, string.Format("Using VideoCaptureDeviceName[0]: {0}", this.VideoCaptureDeviceName), Severity.verbose, true);

                // Choose an Appropriate AudioCaptureDeviceName
                LoggerService.Logger.Log(Category.MEDIA, string.Format("AudioCaptureDevices Count: {0}", this.AudioCaptureDevices.Count), Severity.verbose, true);
                // Same rule as for video, and because AudioCaptureDevices is in WaveIn order, the
                // fallback to entry 0 picks WaveIn device 0.
                if (!this.AudioCaptureDevices.Contains(this.AudioCaptureDeviceName))
                {
                    if (this.AudioCaptureDevices.Count > 0)
                    {
                        this.AudioCaptureDeviceName = this.AudioCaptureDevices[0];
                        changed = true;
                    }
                }

                if (!string.IsNullOrEmpty(this.AudioCaptureDeviceName))
                    LoggerService.Logger.Log(Category.MEDIA, string.Format("Using AudioCaptureDeviceName[0]: {0}", this.AudioCaptureDeviceName), Severity.verbose, true);

                // Update force locking ...
                _devicesSelected = true;
            }

            return changed;
        }

        //Used to create the audio recordings
        public AudioRecorder CreateAudioRecorder()
        {
            try
            {
                // IndexOf maps the chosen name back to its WaveIn device index and gives -1 when
                // the name is absent; a null device list throws here and ends in the null return
                // below.
                AudioRecorder recorder = new AudioRecorder(this.AudioCaptureDevices.IndexOf(this.AudioCaptureDeviceName), AudioSampleRate, AudioBitDepth);
                recorder.Configure(this);
                return recorder;
            }
            catch (Exception ee)
            {
                LoggerService.Logger.Log(Category.MEDIA, ee, "Could not Create AudioRecorder", true);

            }

            // Reached only after a logged failure, so callers must test the result for null.
            return null;
        }

        //Used to create the video recordings
        public VideoRecorder CreateVideoRecorder(bool inSetupWindow = false)
        {
            try
            {
                // inSetupWindow goes straight to the VideoRecorder constructor; as with audio, a
                // failure in construction or Configure is logged and null is returned.
                VideoRecorder recorder = new VideoRecorder(inSetupWindow);
                recorder.Configure(this);
                return recorder;
            }
            catch (Exception ee)
            {
                LoggerService.Logger.Log(Category.MEDIA, ee, "Could not Create the VideoRecorder", true);
            }

            return null;
        }
    } // end MediaConfig class
} // end namespace
