/*
 * Provides an audio and video capture settings popup that fills its device, resolution and codec
 * lists from a MediaConfig and writes the user's choices back into that same config object.
 * Construction fills every control while `_lockListeners` is true, so selection events raised by
 * that filling are ignored. On Loaded the dialog starts monitoring on any recorder that was
 * stopped and moves the video output into its own preview element; on Closing it undoes both and
 * gives the player back its container and source. Device and resolution changes call
 * `_player.InitializeRecorders` with the updated config, while codec changes only update the
 * config.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DirectShowLib;
using IQMP;
using Telerik.Windows.MediaFoundation;
using Lantalix.Common;
using Lantalix.IQMediaPlayer.Communication;
using Dalvator.Widgets.WPF;
using WPFMediaKit.DirectShow.Controls;
using Lantalix.Media;
using RadWebCam = Telerik.Windows.Controls.RadWebCam;

namespace Lantalix.IQMediaPlayer
{
    public partial class SettingsDialog : Popup
    {
        /// <summary>
        /// Registered as an attached property owned by this class; the `InputLevel` wrapper reads
        /// and writes it on the dialog itself, and the peak-level handler feeds it.
        /// </summary>
        public static readonly DependencyProperty InputLevelProperty = DependencyProperty.RegisterAttached("InputLevel", typeof(double), typeof(SettingsDialog));

        MediaConfig _config;

        /// <summary>
        /// Starts true so the value and selection events raised while the constructor fills the
        /// controls do not write back to the config or restart recorders. It is cleared at the end
        /// of the constructor and raised again around the resolution reload in the video device
        /// handler.
        /// </summary>
        bool _lockListeners = true;

        MediaPlayer3 _player;

        /// <summary>
        /// Both recorders are re-read from the player on every access, so each use checks them for
        /// null on its own.
        /// </summary>
        AudioRecorder audioRecorder => _player.AudioRecorder;
        VideoRecorder videoRecorder => _player.VideoRecorder;

        /// <summary>
        /// State captured on Loaded so Closing can put things back: the recorder's original
        /// container, the player hosted in it, that player's own container and its current media
        /// file.
        /// </summary>
        Decorator _preview;
        IVideoPlayer _previewLoader;
        Decorator _previewContainer;
        string _source;
        /// <summary>
        /// True only when this dialog started the monitoring, so Closing stops only what the dialog
        /// itself began.
        /// </summary>
        bool _monitor;
        bool _monitorVideo;

        public double InputLevel
        {
            get { return (double)GetValue(InputLevelProperty); }
            set { SetValue(InputLevelProperty, value); }
        }

        /// <summary>
        /// InitializeComponent must run before SetTexts and InitializeSettings because both touch
        /// named controls; listeners are unlocked only after every list and selection is in place.
        /// </summary>
        public SettingsDialog(MediaConfig config, MediaPlayer3 player)
        {
            _config = config;
            _player = player;
            InitializeComponent();
            ShowButtonpanelBorder = true;
            SetTexts();
            InitializeSettings();
            _lockListeners = false;
        }

        private void settingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // setup recorders
            if (audioRecorder != null)
            {
                audioRecorder.OnPeakLevel += AudioRecorderOnOnPeakLevel;
                // Monitoring is started only when nothing is recording, so an active recording is
                // left alone.
                _monitor = audioRecorder.RecordState == AudioRecorder.RecordingState.Stopped;
                if (_monitor)
                {
                    audioRecorder.BeginMonitoring();
                }
            }

            if(videoRecorder != null)
            {
                _monitorVideo = videoRecorder.State == VideoRecorder.RecordingState.Stopped;
                // The recorder's original container is remembered only when recording is
                // supported; otherwise `_preview` stays null and Closing skips the monitor-restart
                // branch.
                _preview = _player.RecordingSupported.Value ? videoRecorder.ParentContainer : null;
                _previewLoader = videoRecorder.ParentContainer?.Child as IVideoPlayer;
                _previewContainer = _previewLoader?.Container;
                _source = ((IMediaPlayer)_previewLoader)?.CurrentMediafile;
                // Moves the live video into the dialog's own preview element; Closing reverses
                // this with `_preview`.
                videoRecorder.SetContainer(_videoRecorder);
                if (_monitorVideo)
                {
                    videoRecorder.BeginMonitoring();
                }
            }
        }

        private void settingsDialog_OnClosing(object sender, CancelEventArgs e)
        {
            // Unhooked first so a login change arriving during teardown no longer reaches this
            // dialog.
            SyvalinClientCommunicator.Instance().LoginChanged -= OnLoginChanged;
            // cleanup recorders
            if (audioRecorder != null)
                (audioRecorder).OnPeakLevel -= AudioRecorderOnOnPeakLevel;
            if (_monitor)
            {
                audioRecorder.StopMonitoring();
            }

            // If the dialog started video monitoring, it stops it and restores the original
            // container. If the recorder was already active, it is re-attached to its container
            // and monitored there instead.
            if(_monitorVideo)
            {
                videoRecorder.StopMonitoring();
                videoRecorder.SetContainer(_preview);
            }
            else if(_preview != null)
            {
                videoRecorder.SetContainerAndMonitor(_preview);
            }

            if (_previewLoader != null)
            {
                // Restores the hosted player's container and reloads the media file it had on
                // Loaded, because the recorder took over its container while the dialog was open.
                _previewLoader.SetContainer(_previewContainer);
                ((IMediaPlayer)_previewLoader).SetSource(_source);
            }
        }

        private void SetTexts()
        {
            SetOkString(Properties.Resources.OK);
            SetCancelString(Properties.Resources.Cancel);
            Title = Properties.Resources.AVSettings;
            lblAudioSource.Text = Properties.Resources.AudioInputSource;
            lblVideoSource.Text = Properties.Resources.VideoInputSource;
            lblAudioCodec.Text = Properties.Resources.AudioCodec;
            lblVideoCodec.Text = Properties.Resources.VideoCodec;
            btnSendConfig.Header = Properties.Resources.CopySettings;
            lblAdvancedSettings.Text = Properties.Resources.AdvancedSettings;
            lblVideoResolution.Text = Properties.Resources.CameraResolution;
        }
        
        private void InitializeSettings()
        {
            // The copy-settings button is shown only while logged in, and the subscription keeps
            // it in step with later login changes.
            btnSendConfig.Visibility = SyvalinClientCommunicator.Instance().IsLoggedIn ? Visibility.Visible : Visibility.Collapsed;
            SyvalinClientCommunicator.Instance().LoginChanged += OnLoginChanged;
            InitializeAudio();
            InitializeVideo();
            InitializeCodecs();
        }

        #region Audio
        private void InitializeAudio()
        {
            // audio sources
            cbAudioCaptureDevice.ItemsSource = _config.AudioCaptureDevices;
            // With no capture devices, the controls are disabled and the level text is hidden.
            // Otherwise the configured device and recording level are shown.
            if (cbAudioCaptureDevice.Items.Count == 0)
            {
                cbAudioCaptureDevice.IsEnabled = false;
                sldMicVol.IsEnabled = false;
                txtRecordLevel.Visibility = Visibility.Hidden;
            }
            else
            {
                // Selection is by value, so a configured name missing from the list leaves nothing
                // selected.
                cbAudioCaptureDevice.SelectedItem = _config.AudioCaptureDeviceName;
                sldMicVol.Value = _config.RecordingLevel;
                txtRecordLevel.Text = _config.RecordingLevel.ToString();
                txtRecordLevel.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region video

        private void InitializeVideo()
        {
            // Any exception ends video setup silently, leaving the lists filled only as far as
            // they got.
            try
            {
                cbVideoCaptureDevice.ItemsSource = _config.VideoCaptureDevices;
                if (cbVideoCaptureDevice.Items.Count == 0)
                {
                    cbVideoCaptureDevice.IsEnabled = false;
                    cbVideoResolution.IsEnabled = false;
                    return;
                }

                cbVideoCaptureDevice.SelectedItem = _config.VideoCaptureDeviceName;
                // This reload already selects a default format. The loops below replace it only on
                // an exact match with the config.
                LoadVideoResolutions();
                if (_config.UseMediaFoundation)
                {
                    // An item is chosen only when width, height, frame rate and subtype all equal
                    // the config. For example, 1280x720 at the same frame rate but a different
                    // subtype is not chosen, so the default stays.
                    foreach (object item in cbVideoResolution.Items)
                    {
                        // Items are DescribedItem wrappers built in LoadVideoResolutions. They are
                        // read dynamically through Data, which holds the format info.
                        dynamic data = item;
                        MediaFoundationVideoFormatInfo info = (MediaFoundationVideoFormatInfo)data.Data;
                        if (info.FrameSizeWidth == _config.VideoWidth)
                        {
                            if (info.FrameSizeHeight == _config.VideoHeight)
                            {
                                if (info.FrameRate == _config.VideoFPS)
                                {
                                    if (info.SubType == _config.VideoSubtype)
                                    {
                                        cbVideoResolution.SelectedItem = item;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The DirectShow path matches on bit count instead of frame rate; the first
                    // item matching all four fields wins.
                    foreach (Resolution resolution in cbVideoResolution.Items)
                    {
                        if (resolution.Width == _config.VideoWidth)
                        {
                            if (resolution.Height == _config.VideoHeight)
                            {
                                if (resolution.BitCount == _config.VideoBitCount)
                                {
                                    if (resolution.SubType == _config.VideoSubtype)
                                    {
                                        cbVideoResolution.SelectedItem = resolution;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void LoadVideoResolutions()
        {
            // An empty or null selection leaves the resolution list as it was.
            var captureDevice = (string)cbVideoCaptureDevice.SelectedItem;
            if(!String.IsNullOrEmpty(captureDevice))
            { 
                if(_config.UseMediaFoundation)
                {
                    // The Media Foundation device is looked up by friendly name, and the first
                    // match is used. If none matches, ItemsSource is not reassigned, so the
                    // previous list remains.
                    var mfCaptureDevice = RadWebCam.GetVideoCaptureDevices().Where(d => d.FriendlyName == captureDevice).FirstOrDefault();
                    if(mfCaptureDevice != null)
                    {
                        var videoFormats = RadWebCam.GetVideoFormats(mfCaptureDevice, true);
                        // Each format is wrapped with a readable description, which
                        // DisplayMemberPath shows. InitializeVideo and the resolution handler
                        // unwrap it through `Data`.
                        cbVideoResolution.ItemsSource = videoFormats.Select(m => new DescribedItem<MediaFoundationVideoFormatInfo, string>(m, Utils.FriendlyName(m)));
                        cbVideoResolution.DisplayMemberPath = "Description";
                        if(cbVideoResolution.Items.Count > 0)
                        {
                            cbVideoResolution.SelectedIndex = 0;
                        }
                    }
                }
                else
                {
                    var dsCaptureDevice = MultimediaUtil.VideoInputDevices.Where(d => d.Name == captureDevice).FirstOrDefault();
                    if(dsCaptureDevice != null)
                    {
                        var lstNFilters = MultimediaUtil.GetResolutionList(dsCaptureDevice.Mon);
                        int index = 0;
                        if (lstNFilters.Count > 0)
                        {
                            // The device's first reported resolution is kept as the default across
                            // the sort: it is looked up again after sorting, so if it sorts to
                            // position 3, index 3 is selected.
                            var selected = lstNFilters[0];

                            lstNFilters.Sort();
                            index = lstNFilters.IndexOf(selected);
                        }

                        cbVideoResolution.ItemsSource = lstNFilters;
                        if (cbVideoResolution.Items.Count > 0)
                        {
                            cbVideoResolution.SelectedIndex = index;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Any exception is swallowed, so a failure in the video codec list also skips the audio
        /// codec list.
        /// </summary>
        private void InitializeCodecs()
        {
            try
            {
                cbVideoCodec.ItemsSource = _config.VideoCodecs;
                // A disabled combo box shows its first entry instead of the configured codec.
                if (cbVideoCodec.IsEnabled)
                {
                    cbVideoCodec.SelectedItem = _config.VideoCodec;
                }
                else if (cbVideoCodec.Items.Count > 0)
                {
                    cbVideoCodec.SelectedIndex = 0;
                }

                cbAudioCodec.ItemsSource = _config.AudioCodecs;
                if (cbAudioCodec.IsEnabled)
                {
                    cbAudioCodec.SelectedItem = _config.AudioCodec;
                } else if (cbAudioCodec.Items.Count > 0)
                {
                    cbAudioCodec.SelectedIndex = 0;
                }
            }
            catch
            {
            }
        }
        #endregion

        private void OnLoginChanged(bool loggedIn)
        {
            try
            {
                // Invoke marshals the update onto the dialog's UI thread and waits for it. The
                // `loggedIn` argument is not used because UpdateSendConfigButton re-reads
                // IsLoggedIn itself.
                Dispatcher.Invoke(UpdateSendConfigButton);
            }
            catch
            {
            }
        }

        private void btnSendConfig_Click(object sender, RoutedEventArgs e)
        {
            // The config is saved before it is sent. The cast requires `_config` to be a
            // ConfigData at runtime, or it throws InvalidCastException.
            bool succeeded = ((ConfigData)_config).SaveData();
            SyvalinClientCommunicator.Instance().SendMediaConfig();
        }

        public void ConnectedPosisReceived(string info)
        {
            // Shows the booth list under the heading text, separated by a newline, owned by the
            // dialog's owner window.
            ZalrorenMessageBox.Show(Owner, Properties.Resources.ConnectedBooths + Environment.NewLine + info, Properties.Resources.Info, ZalrorenMessageBoxButton.OK, ZalrorenMessageBoxImage.Information, 320);
        }

        private void AudioRecorderOnOnPeakLevel(object sender, float peakLevel)
        {
            // The recorder's peak is scaled by 100, so a peak of 0.37 sets InputLevel to 37.
            InputLevel = peakLevel * 100;
        }

        private void SldMicVol_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_lockListeners)
            {
                // The slider value is rounded once for both the label and the config; 42.6 becomes
                // 43. The recorders themselves are updated only on mouse release.
                txtRecordLevel.Text = ((int)Math.Round(sldMicVol.Value)).ToString();
                _config.RecordingLevel = (int)Math.Round(sldMicVol.Value);
            }
        }

        private void sldMicVol_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Pushes the current slider value to both recorders when the mouse is released, so
            // they change once per release rather than on every value step.
            if (audioRecorder != null)
                audioRecorder.MicrophoneLevel = sldMicVol.Value;
            if (videoRecorder != null)
                videoRecorder.SetVolume(sldMicVol.Value);
        }

        private void cbVideoCaptureDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_lockListeners)
            {
                if (cbVideoCaptureDevice.SelectedIndex > -1)
                {
                    _config.VideoCaptureDeviceName = (string)cbVideoCaptureDevice.SelectedItem;
                    // Locked so the reload's automatic SelectedIndex change does not run the
                    // resolution handler and restart the recorders before the decision below.
                    _lockListeners = true;
                    LoadVideoResolutions();
                    _lockListeners = false;
                    // A device that reports no formats is given a YUY2 subtype and restarted with
                    // the rest of the config left as it was. Otherwise the default format selected
                    // by the reload is applied, which restarts the recorders once.
                    if (cbVideoResolution.Items.Count == 0)
                    {
                        _config.VideoSubtype = MediaSubType.YUY2;
                        _player.InitializeRecorders(_config);
                    }
                    else
                        cbVideoResolution_SelectionChanged(cbVideoResolution, null);
                }
            }
        }

        private void cbAudioCaptureDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_lockListeners)
            {
                if (cbAudioCaptureDevice.SelectedIndex > -1)
                {
                    // SelectedValue equals SelectedItem here because no SelectedValuePath is set.
                    // Changing the device restarts the recorders with the new config.
                    _config.AudioCaptureDeviceName = (string)cbAudioCaptureDevice.SelectedValue;
                    _player.InitializeRecorders(_config);
                }
            }
        }

        private void cbVideoCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Codec changes only update the config; the recorders are not restarted here.
            if(!_lockListeners && cbVideoCodec.SelectedIndex > -1)
            {
                _config.VideoCodec = (string)cbVideoCodec.SelectedItem;
            }
        }

        private void cbAudioCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_lockListeners)
            {
                if (cbAudioCodec.SelectedIndex > -1)
                {
                    _config.AudioCodec = (string)cbAudioCodec.SelectedItem;
                }
            }
        }

        /// <summary>
        /// Also called directly with a null event argument from the video device handler. It reads
        /// only the combo box, so the arguments are never used.
        /// </summary>
        private void cbVideoResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_lockListeners)
            {
                if (cbVideoResolution.SelectedIndex > -1)
                {
                    // The Media Foundation branch sets width, height, frame rate and subtype but
                    // leaves VideoBitCount unchanged. The DirectShow branch also sets bit count.
                    if(_config.UseMediaFoundation)
                    {
                        dynamic data = cbVideoResolution.SelectedItem;
                        MediaFoundationVideoFormatInfo info = (MediaFoundationVideoFormatInfo)data.Data;
                        _config.VideoWidth = info.FrameSizeWidth;
                        _config.VideoHeight = info.FrameSizeHeight;
                        _config.VideoFPS = info.FrameRate;
                        _config.VideoSubtype = info.SubType;
                    }
                    else 
                    {
                        var resolution = (Resolution)cbVideoResolution.SelectedItem;
                        _config.VideoWidth = resolution.Width;
                        _config.VideoHeight = resolution.Height;
                        _config.VideoBitCount = resolution.BitCount;
                        _config.VideoFPS = resolution.FPS;
                        _config.VideoSubtype = resolution.SubType;
                    }
                    // One restart per accepted selection, using the whole updated config.
                    _player.InitializeRecorders(_config);
                }
            }
        }

        /// <summary>
        /// Starts true with the dialog at its shorter height; each click on the panel flips it.
        /// </summary>
        private bool _expanded = true;
        private void pnlExpand_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The open height is 600 when the copy button is visible and 550 otherwise; 390 is the
            // closed height. For example, the first click from true with the button visible sets
            // Height to 600 and animates from 390 to 600.
            var visibilityLength = btnSendConfig.Visibility == Visibility.Visible ? 600 : 550;
            double heightCopy = 390;
            _expanded = !_expanded;
            Height = _expanded ? heightCopy : visibilityLength;
            txtExpandPanelIcon.Text = _expanded ? (char)(0xE315) + "" : (char)(0xE313) + "";

            var animation = new DoubleAnimation
            {
                From = _expanded ? visibilityLength : heightCopy,
                To = _expanded ? heightCopy : visibilityLength,
                Duration = new Duration(TimeSpan.FromMilliseconds(150))
            };
            // The 150 ms animation runs from the old height to the new one, set on the line above.
            BeginAnimation(HeightProperty, animation);
        }

        /// <summary>
        /// Called on the UI thread via OnLoginChanged, and re-reads the login state rather than
        /// trusting the event argument.
        /// </summary>
        private void UpdateSendConfigButton()
        {
            btnSendConfig.Visibility = SyvalinClientCommunicator.Instance().IsLoggedIn ? Visibility.Visible : Visibility.Collapsed;
            // Here `_expanded` false means the advanced panel is open, so its height follows the
            // button: the taller size when it appears, the shorter one when it is hidden.
            if (!_expanded)
            {
                Height = btnSendConfig.Visibility == Visibility.Visible ? 600 : 550;
            }
        }
    }
}
