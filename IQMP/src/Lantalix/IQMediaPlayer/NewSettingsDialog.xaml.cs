/*
 * Edits the MediaConfig the dialog is given through a popup of audio and video settings, and keeps
 * live audio and video previews running so each change can be seen and heard at once. The
 * constructor loads localized text and fills every combo box from the config. The Loaded handler
 * creates the previews, and the Closing handler stops them and detaches from the login event. The
 * shared mInitializing flag is raised around every fill or selection made by code, so the
 * SelectionChanged and ValueChanged handlers write back only what the user picks. Switching
 * between DirectShow and Media Foundation refills the video lists, whose items differ in type per
 * backend, and then restarts the previews.
 */
using Dalvator.Widgets.WPF;
using Telerik.Windows.Controls;
using Telerik.Windows.MediaFoundation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Lantalix.IQMediaPlayer.Communication;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using DirectShowLib;
using WPFMediaKit.DirectShow.Controls;
using Lantalix.Common;
using Lantalix.Media;
using IQMP;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// Interaction logic for NewSettingsDialog.xaml
    /// </summary>
    public partial class NewSettingsDialog : Popup
    {
        #region Public properties

        /// <summary>
        /// Attached dependency property holding the live microphone peak scaled to a percentage, so
        /// XAML can bind to it; it starts at 0.0 and is written only by OnPeakLevel.
        /// </summary>
        public static readonly DependencyProperty InputLevelProperty = DependencyProperty.RegisterAttached(
           "InputLevel", typeof(double), typeof(NewSettingsDialog), new PropertyMetadata(0.0));

        /// <summary>
        /// CLR wrapper over InputLevelProperty; for example, a peak of 0.42 from the recorder is
        /// stored here as 42.0.
        /// </summary>
        public double InputLevel
        {
            get { return (double)GetValue(InputLevelProperty); }
            set { SetValue(InputLevelProperty, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The dialog starts in the collapsed-height state; Languages and SetupVisibility must run
        /// after InitializeComponent because the named controls they touch exist only from then on.
        /// </summary>
        public NewSettingsDialog(Lantalix.Media.MediaConfig config)
        {
            mCollapsed = true;
            mConfig = config;
            // Raised so that selection and value events fired while XAML builds the controls are
            // ignored by the handlers and do not overwrite the config.
            mInitializing = true;

            this.InitializeComponent();

            mInitializing = false;

            //This will show the separator between the content and the buttons in popup window
            ShowButtonpanelBorder = true;

            Languages();

            // Also subscribes to the login event, which OnClosing removes again.
            SetupVisibility();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The config object being edited; every handler writes its choice straight into it, and
        /// the previews are reconfigured from it.
        /// </summary>
        private MediaConfig mConfig;
        /// <summary>
        /// Both previews stay null until Loaded runs, and remain null if the config cannot create
        /// them, so every use is null-checked.
        /// </summary>
        private AudioRecorder mAudioPreview = null;
        private VideoRecorder mVideoPreview = null;
        /// <summary>
        /// Guard shared by all setup methods and change handlers: while true, handlers ignore
        /// events raised by programmatic changes.
        /// </summary>
        private bool mInitializing = false;
        /// <summary>
        /// True while the advanced section is folded away; it decides the height chosen by the
        /// expand toggle and by login changes.
        /// </summary>
        private bool mCollapsed = false;

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the previews only once the dialog is loaded; a recorder the config does not
        /// create is simply skipped.
        /// </summary>
        private void settingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            mAudioPreview = mConfig.CreateAudioRecorder();
            if (mAudioPreview != null)
            {
                // The peak handler is attached before monitoring starts so the very first levels
                // already reach InputLevel.
                mAudioPreview.OnPeakLevel += OnPeakLevel;
                mAudioPreview.BeginMonitoring();
            }

            mVideoPreview = mConfig.CreateVideoRecorder(inSetupWindow: true);
            if (mVideoPreview != null)
            {
                // The video preview is given its container before monitoring begins so it has a
                // place to render.
                mVideoPreview.SetContainer(videoContainer);
                mVideoPreview.BeginMonitoring();
            }
        }

        /// <summary>
        /// Undoes what Loaded and SetupVisibility set up: the singleton's login event is detached
        /// so it no longer calls into this dialog, and both previews stop; only the video preview
        /// is also disposed.
        /// </summary>
        private void settingsDialog_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SyvalinClientCommunicator.Instance().LoginChanged -= LoginChangedHandler;
            if (mAudioPreview != null)
            {
                mAudioPreview.OnPeakLevel -= OnPeakLevel;
                mAudioPreview.StopMonitoring();
            }
            if (mVideoPreview != null)
            {
                mVideoPreview.StopMonitoring();
                mVideoPreview.Dispose();
            }
        }

        /// <summary>
        /// Fills the button captions, title and labels from the localized resources.
        /// </summary>
        private void Languages()
        {
            SetOkString(Lantalix.IQMediaPlayer.Properties.Resources.OK);
            SetCancelString(Lantalix.IQMediaPlayer.Properties.Resources.Cancel);
            Title = Lantalix.IQMediaPlayer.Properties.Resources.AVSettings;

            txtAudioInputSource.Text = Lantalix.IQMediaPlayer.Properties.Resources.AudioInputSource;
            txtVideoInputSource.Text = Lantalix.IQMediaPlayer.Properties.Resources.VideoInputSource;
            txtAudioCodec.Text = Lantalix.IQMediaPlayer.Properties.Resources.AudioCodec;
            txtVideoCodec.Text = Lantalix.IQMediaPlayer.Properties.Resources.VideoCodec;
            labelShareSettings.Header = Lantalix.IQMediaPlayer.Properties.Resources.CopySettings;

            txtExtended.Text = Lantalix.IQMediaPlayer.Properties.Resources.AdvancedSettings;
            txtCameraResolution.Text = Lantalix.IQMediaPlayer.Properties.Resources.CameraResolution;
            txtVideoRecording.Text = Lantalix.IQMediaPlayer.Properties.Resources.VideoRecording;
        }

        /// <summary>
        /// Order matters: the backend radio buttons are set first, and SetupVideo and
        /// SetupVideoCodec then branch on the same UseMediaFoundation flag.
        /// </summary>
        private void SetupVisibility()
        {
            labelShareSettings.Visibility = (SyvalinClientCommunicator.Instance().IsLoggedIn) ? Visibility.Visible : Visibility.Collapsed;
            SyvalinClientCommunicator.Instance().LoginChanged += LoginChangedHandler;

            SetupDs();
            SetupAudio();
            SetupVideo();
            SetupAudioCodec();
            SetupVideoCodec();
        }

        void SetupDs()
        {
            rbDS.IsChecked = !mConfig.UseMediaFoundation;
            rbMF.IsChecked = mConfig.UseMediaFoundation;
        }

        /// <summary>
        /// With no audio devices the combo and slider are disabled and the volume text is hidden,
        /// while Hidden keeps its layout space; otherwise the stored device and recording level are
        /// shown.
        /// </summary>
        void SetupAudio()
        {
            mInitializing = true;
            cbAudioCaptureDevice.ItemsSource = mConfig.AudioCaptureDevices;

            if (cbAudioCaptureDevice.Items.Count == 0)
            {
                cbAudioCaptureDevice.IsEnabled = false;
                sldMicVol.IsEnabled = false;
                tblkMicrophoneVolume.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // Selects by the stored name; a name that is not in the list leaves no item
                // selected.
                cbAudioCaptureDevice.SelectedItem = mConfig.AudioCaptureDeviceName;
                sldMicVol.Value = mConfig.RecordingLevel;
                tblkMicrophoneVolume.Text = mConfig.RecordingLevel.ToString();
                tblkMicrophoneVolume.Visibility = System.Windows.Visibility.Visible;
            }
            mInitializing = false;
        }

        /// <summary>
        /// Selects the stored video backend, device and format; any exception is swallowed so the
        /// dialog still opens, and the guard is lowered afterwards either way.
        /// </summary>
        void SetupVideo()
        {
            mInitializing = true;
            try
            {
                rbWPF.IsChecked = !mConfig.UseFFME;
                rbFFME.IsChecked = mConfig.UseFFME;
                cbVideoCaptureDevice.ItemsSource = mConfig.VideoCaptureDevices;

                // Setup video device
                if (cbVideoCaptureDevice.Items.Count == 0)
                {
                    cbVideoCaptureDevice.IsEnabled = false;
                    cbVideoResolution.IsEnabled = false;
                }
                else
                {
                    cbVideoCaptureDevice.SelectedItem = mConfig.VideoCaptureDeviceName;
                    // The refill selects a default format first; the loops below replace it only
                    // when a stored format matches exactly.
                    FillVideoResolutionList();

                    if (mConfig.UseMediaFoundation)
                    {
                        foreach (var item in cbVideoResolution.Items)
                        {
                            // Media Foundation entries are wrapped in a DescribedItem whose Data holds
                            // the format, so the wrapper is read dynamically.
                            MediaFoundationVideoFormatInfo mfItem = ((dynamic)item).Data;
                            // A Media Foundation format matches on width, height, frame rate and
                            // subtype; these formats carry no bit count to compare.
                            if (mfItem.FrameSizeWidth == mConfig.VideoWidth &&
                                mfItem.FrameSizeHeight == mConfig.VideoHeight &&
                                mfItem.FrameRate == mConfig.VideoFPS &&
                                mfItem.SubType == mConfig.VideoSubtype)
                            {
                                cbVideoResolution.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in cbVideoResolution.Items)
                        {
                            Resolution DsItem = (Resolution)item;
                            // A DirectShow format must match all five stored values, bit count
                            // included; a single mismatch leaves the default chosen by the refill.
                            if (DsItem.Width == mConfig.VideoWidth &&
                                DsItem.Height == mConfig.VideoHeight &&
                                DsItem.BitCount == mConfig.VideoBitCount &&
                                DsItem.FPS == mConfig.VideoFPS &&
                                DsItem.SubType == mConfig.VideoSubtype)
                            {
                                cbVideoResolution.SelectedItem = item;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            mInitializing = false;
        }

        /// <summary>
        /// Rebuilds the format list for the selected camera from the active backend; with no device
        /// selected, or no device of that name found, the list keeps its old items.
        /// </summary>
        private void FillVideoResolutionList()
        {
            // Select resolutions
            if (String.IsNullOrEmpty((string)cbVideoCaptureDevice.SelectedItem))
                return;

            if (mConfig.UseMediaFoundation)
            {
                MediaFoundationDeviceInfo videoCaptureDevice = RadWebCam.GetVideoCaptureDevices().Where((device) => device.FriendlyName == (string)cbVideoCaptureDevice.SelectedItem).FirstOrDefault();
                if (videoCaptureDevice != null)
                {
                    IList<MediaFoundationVideoFormatInfo> formats = RadWebCam.GetVideoFormats(videoCaptureDevice, true);
                    // Each format is wrapped with its friendly text, and DisplayMemberPath shows
                    // that text in the combo.
                    cbVideoResolution.ItemsSource = formats.Select(s => new DescribedItem<MediaFoundationVideoFormatInfo, string>(s, Utils.FriendlyName(s)));
                    cbVideoResolution.DisplayMemberPath = "Description";
                    if (cbVideoResolution.Items.Count > 0)
                    {
                        cbVideoResolution.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                DsDevice videoCaptureDevice = MultimediaUtil.VideoInputDevices.Where((device) => device.Name == (string)(cbVideoCaptureDevice.SelectedItem)).FirstOrDefault();
                if (videoCaptureDevice != null)
                {
                    ResolutionList resolutionList = MultimediaUtil.GetResolutionList(videoCaptureDevice.Mon);
                    // The format the driver reports first is remembered before sorting and then
                    // reselected at whatever index sorting moves it to; for example, if it ends up
                    // third, index 2 is selected.
                    int preferredIndex = 0;
                    if (resolutionList.Count > 0)
                    {
                        Resolution preferredItem = resolutionList[0];
                        resolutionList.Sort();
                        preferredIndex = resolutionList.IndexOf(preferredItem);
                    }

                    cbVideoResolution.ItemsSource = resolutionList;
                    // Cleared so Resolution items display through their own text instead of the
                    // Description path left over from a Media Foundation fill.
                    cbVideoResolution.DisplayMemberPath = null;
                    if (cbVideoResolution.Items.Count > 0)
                    {
                        cbVideoResolution.SelectedIndex = preferredIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the stored audio codec, falling back to the first entry when it is not in the
        /// list; an empty list disables the combo.
        /// </summary>
        private void SetupAudioCodec()
        {
            mInitializing = true;

            try
            {
                cbAudioCodec.ItemsSource = mConfig.AudioCodecs;
                cbAudioCodec.IsEnabled = (cbAudioCodec.Items.Count > 0);
                if (cbAudioCodec.IsEnabled)
                {
                    cbAudioCodec.SelectedItem = mConfig.AudioCodec;
                    if (cbAudioCodec.SelectedIndex < 0)
                        cbAudioCodec.SelectedIndex = 0;
                }
            }
            catch
            {
            }

            mInitializing = false;
        }

        private void SetupVideoCodec()
        {
            mInitializing = true;

            try
            {
                // Under Media Foundation the codec combo is disabled without being refilled, and
                // cbVideoCodec_SelectionChanged writes nothing while it is disabled.
                if (mConfig.UseMediaFoundation)
                {
                    //! Video codec should not be changed
                    cbVideoCodec.IsEnabled = false;
                }
                else
                {
                    cbVideoCodec.ItemsSource = mConfig.VideoCodecs;
                    cbVideoCodec.IsEnabled = (cbVideoCodec.Items.Count > 0);
                    if (cbVideoCodec.IsEnabled)
                    {
                        cbVideoCodec.SelectedItem = mConfig.VideoCodec;
                        if (cbVideoCodec.SelectedIndex < 0)
                            cbVideoCodec.SelectedIndex = 0;
                    }
                }
            }
            catch
            {
            }

            mInitializing = false;
        }

        /// <summary>
        /// Each preview is stopped, reconfigured from the current config and started again; every
        /// handler that changes a capture setting routes through here.
        /// </summary>
        private void RestartUserPreview()
        {
            if (mAudioPreview != null)
            {
                mAudioPreview.StopMonitoring();
                mAudioPreview.Configure(mConfig);
                mAudioPreview.BeginMonitoring();
            }

            if (mVideoPreview != null)
            {
                mVideoPreview.StopMonitoring();
                mVideoPreview.Configure(mConfig);
                mVideoPreview.RequestMonitoring();
            }
        }

        // Show/hide the share settings button when the login state changes
        private void LoginChangedHandler(bool success)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(UpdateShareSettingsVisibility));
            }
            catch { }
        }

        private void UpdateShareSettingsVisibility()
        {
            labelShareSettings.Visibility = (SyvalinClientCommunicator.Instance().IsLoggedIn) ? Visibility.Visible : Visibility.Collapsed;
            // When the advanced section is expanded the height follows the copy-settings button:
            // 600 when it is shown, 550 when it is hidden.
            if (!mCollapsed)
            {
                // The collapsed height is left alone and only the expanded height follows the
                // button.
                Height = (labelShareSettings.Visibility == System.Windows.Visibility.Visible) ? 600 : 550;
            }
        }

        #region Dalvator.Widgets.WPF

        /// <summary>
        /// Saves the config and then has the communicator send the media config.
        /// </summary>
        private void btnSendConfig_Click(object sender, RoutedEventArgs e)
        {
            bool success = mConfig.SaveData();
            SyvalinClientCommunicator.Instance().SendMediaConfig();
        }

        /// <summary>
        /// Shows the connected booths heading and the given info, on separate lines, in an
        /// information box owned by the dialog's owner.
        /// </summary>
        public void ConnectedPosisReceived(string info)
        {
            ZalrorenMessageBoxResult result = ZalrorenMessageBox.Show(this.Owner, Lantalix.IQMediaPlayer.Properties.Resources.ConnectedBooths + "\r\n" + info, Lantalix.IQMediaPlayer.Properties.Resources.Info, ZalrorenMessageBoxButton.OK, ZalrorenMessageBoxImage.Information, 320);
        }

        #endregion


        #region DirectShow MF

        private void rbDS_Click(object sender, RoutedEventArgs e)
        {
            // The flag must change first, because SetupVideo and SetupVideoCodec read it to decide
            // which device and format types to load.
            mConfig.UseMediaFoundation = false;

            //Only when switching ds↔mf
            SetupVideo();
            SetupVideoCodec();

            // Restarts the previews so they run on the newly chosen backend.
            RestartUserPreview();
        }

        private void rbMF_Click(object sender, RoutedEventArgs e)
        {
            mConfig.UseMediaFoundation = true;

            // Only when switching ds↔mf
            SetupVideo();
            SetupVideoCodec();

            RestartUserPreview();
        }
        #endregion

        #region WPF MediaElement FFME

        private void rbWPF_Click(object sender, RoutedEventArgs e)
        {
            // Only the flag is stored; unlike the backend switch, the previews are not restarted.
            mConfig.UseFFME = false;
        }

        private void rbFFME_Click(object sender, RoutedEventArgs e)
        {
            mConfig.UseFFME = true;
        }

        #endregion

        private void OnPeakLevel(object sender, float peakLevel)
        {
            // Scales the peak to a percentage: 0.35 becomes 35.
            InputLevel = peakLevel * 100.0f;
        }

        #region Combobox and sliders

        private void SldMicVol_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Skipped while setting up, so loading the stored level does not write it back;
            // otherwise 47.6 is shown and stored as 48.
            if (!mInitializing)
            {
                tblkMicrophoneVolume.Text = ((int)Math.Round(sldMicVol.Value)).ToString();
                mConfig.RecordingLevel = (int)Math.Round(sldMicVol.Value);
            }
        }

        /// <summary>
        /// Applies the unrounded slider value to the live previews when the mouse is released
        /// rather than on every step of a drag.
        /// </summary>
        private void sldMicVol_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (mAudioPreview != null)
                mAudioPreview.MicrophoneLevel = sldMicVol.Value;
            if (mVideoPreview != null)
                mVideoPreview.SetVolume(sldMicVol.Value);
        }

        private void cbVideoCaptureDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mInitializing)
            {
                // The guard is raised around the refill so the default format it selects is not
                // applied twice; it is applied once below.
                if (cbVideoCaptureDevice.SelectedIndex > -1)
                {
                    mConfig.VideoCaptureDeviceName = (string)(cbVideoCaptureDevice.SelectedItem);
                    mInitializing = true;
                    FillVideoResolutionList();
                    mInitializing = false;
                    // A camera reporting no formats gets the YUY2 subtype, and the preview is
                    // restarted with it; otherwise the default format selected by the refill is
                    // applied, which restarts the preview.
                    if (cbVideoResolution.Items.Count == 0)
                    {
                        // Empty capture device selected
                        mConfig.VideoSubtype = MediaSubType.YUY2;
                        // Reconfigures the previews for the new, empty device.
                        RestartUserPreview();
                    }
                    else
                        cbVideoResolution_SelectionChanged(cbVideoResolution, null);
                }
            }
        }

        private void cbAudioCaptureDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the chosen device and restarts the previews so monitoring moves to it.
            if (!mInitializing && cbAudioCaptureDevice.SelectedIndex > -1)
            {
                mConfig.AudioCaptureDeviceName = (string)(cbAudioCaptureDevice.SelectedValue);
                RestartUserPreview();
            }
        }

        private void cbVideoCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mInitializing)
            {
                if (cbVideoCodec.SelectedIndex > -1)
                {
                    // The enabled check keeps a disabled combo from writing a codec into the
                    // config.
                    if (cbVideoCodec.IsEnabled)
                    {
                        mConfig.VideoCodec = (string)cbVideoCodec.SelectedItem;
                    }
                }
            }
        }

        private void cbAudioCodec_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mInitializing)
            {
                if (cbAudioCodec.SelectedIndex > -1)
                {
                    mConfig.AudioCodec = (string)cbAudioCodec.SelectedItem;
                }
            }
        }

        /// <summary>
        /// Copies the chosen format into the config and restarts the previews; the frame rate is
        /// narrowed to short.
        /// </summary>
        private void cbVideoResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mInitializing)
            {
                if (cbVideoResolution.SelectedIndex > -1)
                {
                    // Media Foundation items are read through the DescribedItem wrapper and leave
                    // VideoBitCount unchanged; DirectShow items are Resolution objects and set the
                    // bit count too.
                    if (mConfig.UseMediaFoundation)
                    {
                        var item = cbVideoResolution.SelectedItem;
                        MediaFoundationVideoFormatInfo mfItem = ((dynamic)item).Data;
                        mConfig.VideoWidth = mfItem.FrameSizeWidth;
                        mConfig.VideoHeight = mfItem.FrameSizeHeight;
                        mConfig.VideoFPS = (short)mfItem.FrameRate;
                        mConfig.VideoSubtype = mfItem.SubType;
                    }
                    else
                    {
                        Resolution item = (Resolution)cbVideoResolution.SelectedItem;
                        mConfig.VideoWidth = (int)item.Width;
                        mConfig.VideoHeight = (int)item.Height;
                        mConfig.VideoBitCount = item.BitCount;
                        mConfig.VideoFPS = (short)item.FPS;
                        mConfig.VideoSubtype = item.SubType;
                    }
                    RestartUserPreview();
                }
            }
        }

        #endregion

        #region Pnl Mouse Down

        /// <summary>
        /// Toggles the advanced section: expanded height is 600 with the copy-settings button shown
        /// or 550 without it, and the collapsed height is 390.
        /// </summary>
        private void pnlExpand_MouseDown(object sender, MouseButtonEventArgs e)
        {
            double expandedHeight = (labelShareSettings.Visibility == System.Windows.Visibility.Visible) ? 600 : 550;
            double collapsedHeight = 390;

            mCollapsed = !mCollapsed;

            Height = mCollapsed ? collapsedHeight : expandedHeight;
            // Swaps the indicator glyph to match the new state.
            txtOnOff.Text = mCollapsed ? '\uE315'.ToString() : '\uE313'.ToString();

            // Animate
            DoubleAnimation HeighAnimation = new DoubleAnimation();
            // Animates over 150 ms from the old height to the new one.
            HeighAnimation.From = mCollapsed ? expandedHeight : collapsedHeight;
            HeighAnimation.To = mCollapsed ? collapsedHeight : expandedHeight;
            HeighAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(150));

            this.BeginAnimation(HeightProperty, HeighAnimation);
        }
        #endregion

        /// <summary>
        /// Shows the localized help text on the playback backends in an information box owned by
        /// the dialog's owner.
        /// </summary>
        private void btnHelpPlayback_Click(object sender, RoutedEventArgs e)
        {
            ZalrorenMessageBoxResult result = ZalrorenMessageBox.Show(this.Owner, Lantalix.IQMediaPlayer.Properties.Resources.InfoVideoPlayback, "IQMP - MediaFoundation / Directshow", ZalrorenMessageBoxButton.OK, ZalrorenMessageBoxImage.Information, 800);
        }

        /// <summary>
        /// Shows the localized help text on the video recording requirements in an information box
        /// owned by the dialog's owner.
        /// </summary>
        private void btnHelpRecording_Click(object sender, RoutedEventArgs e)
        {
            ZalrorenMessageBoxResult result = ZalrorenMessageBox.Show(this.Owner, Lantalix.IQMediaPlayer.Properties.Resources.InfoVideoRecording, "IQMP - Dalvator requirements", ZalrorenMessageBoxButton.OK, ZalrorenMessageBoxImage.Information, 800);
        }

        #endregion

    }
}
