using System;
using System.Windows;
using System.Windows.Controls;
using ITF = Lantalix.ITF;
using Common = Lantalix.Common;

namespace Lantalix.Media
{
  public partial class MediaPlayer
  {
    public event EventHandler OnVideoResize;
    /// <summary>
    /// When true, file handling will be performed along audio playing
    /// </summary>
    public static readonly DependencyProperty StandAloneProperty = DependencyProperty.RegisterAttached(nameof(StandAlone), typeof(bool), typeof(MediaPlayer), new PropertyMetadata(standAloneChanged));
    /// <summary>
    /// When true, the MediaPlayer will send audio DATA to all relevant audio channels
    /// This is necessary for the control apps, which need to monitor that ALL audiostreams have been mixed to ch 1&2
    /// </summary>
    public static readonly DependencyProperty MixChannelsProperty = DependencyProperty.RegisterAttached(nameof(MixChannels), typeof(bool), typeof(MediaPlayer), new PropertyMetadata(mixChannelsChanged));
    // Issued when a newly loaded file has another media type
    public event EventHandler ContainsVideoChanged;
    /// <summary>
    /// When Standalone, a file path is returned via 'FileDropped'
    /// </summary>
    /// <param name="path"></param>
    public delegate void FileHandler(string path);
    public event FileHandler FileDropped;

    #region Properties
    public bool StandAlone
    {
      get
      {
        return ((bool)GetValue(StandAloneProperty));
      }
      set { SetValue(StandAloneProperty, value); }
    }

    private static void standAloneChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      if (o is MediaPlayer mediaplayer)
      {
        // Standalone mode hides the video area and shows the file name instead; otherwise the
        // reverse.
        mediaplayer.videoGrid.Visibility = mediaplayer.StandAlone ? Visibility.Collapsed : Visibility.Visible;
        mediaplayer.txtFileName.Visibility = mediaplayer.StandAlone ? Visibility.Visible : Visibility.Collapsed;
        mediaplayer.UpdateFileDrop();
      }
    }
    /// <summary>
    /// When true, the MediaPlayer will send audio DATA to all relevant audio channels
    /// This is necessary for the control apps, which need to monitor that ALL audiostreams have been mixed to ch 1&2
    /// </summary>
    public bool MixChannels
    {
      get
      {
        return ((bool)GetValue(MixChannelsProperty));
      }
      set { SetValue(MixChannelsProperty, value); }
    }

    private static void mixChannelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      if (o is MediaPlayer mediaplayer)
      {
        bool newValue = (bool)e.NewValue;
        // mixchannels mixes every channel into the output; otherwise only the selected channel is
        // played.
        mediaplayer.audioPlayer.StereoBehaviour = newValue ? VolumeSampleProvider.MixingMode.mixchannels : VolumeSampleProvider.MixingMode.stereo;
        if (mediaplayer.videoPlayer is VideoPlayerDS videoPlayerDS)
        {
          videoPlayerDS.MixChannels = (bool)e.NewValue;
        }
      }
    }

    /// <summary>
    /// Media type of the loaded file (requires the media file to be loaded)
    /// </summary>
    public ITF.MediaTypeEnum MediaType { get; private set; }
    /// <summary>
    /// Playing (sort of read-only)
    /// </summary>
    public ITF.PlayStatus PlayStatus { get; private set; }
    // Enable window position & size to be known
    // Used for clipping areas for electree
    public Common.DesktopData DesktopData
    {
      get
      {
        // Needs SetParent to have been called first, since the handle and the translated point are
        // taken relative to parentWindow.
        var hwnd = new System.Windows.Interop.WindowInteropHelper(parentWindow).Handle;
        var pos = videoPlayer.TranslatePoint(new System.Windows.Point(0, 0), parentWindow);
        // Coordinates and size are truncated to whole pixels, e.g. 12.7 becomes 12.
        int X = (int)pos.X;
        int Y = (int)pos.Y;
        int dx = (int)videoPlayer.ActualWidth;
        int dy = (int)videoPlayer.ActualHeight;
        return new Common.DesktopData(hwnd, X, Y, dx, dy);
      }
    }
    public bool ContainsVideo
    {
      get { return (MediaType == ITF.MediaTypeEnum.video); }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Create a videoplayer object with the correct technology (now: only directshow permitted)
    /// </summary>
    /// <returns></returns>
    private IVideoPlayer CreateVideoPlayer()
    {
      return new VideoPlayerDS();
    }
    private void videoPlayer_DurationChanged(object sender, EventArgs e)
    {
    }
    #region GUI Help
    /// <summary>
    /// Text messages, tooltips
    /// </summary>
    private void InitializeTexts()
    {
      btnPlayPause.ToolTip = Properties.Resources.Play;
      btnStop.ToolTip = Properties.Resources.Stop;
      btnPrev.ToolTip = Properties.Resources.PrevMarker;
      btnNext.ToolTip = Properties.Resources.NextMarker;
      btnVolume.ToolTip = Properties.Resources.Volume;
      btnBalance.ToolTip = Properties.Resources.Balance;
      txtFileName.FontStyle = FontStyles.Italic;
      txtFileName.Text = Properties.Resources.SelectMediaFile + "...";
      txtNoVideo.Text = Properties.Resources.NoVideo;
      txtLeftWaveform.Text = Properties.Resources.RetrievingWaveform + "...";
      txtRightWaveform.Text = Properties.Resources.RetrievingWaveform + "...";
    }
    #endregion
    private void UpdateFileDrop()
    {
      videoPlayer.AllowDrop = StandAlone;
      leftWaveformGrid.AllowDrop = StandAlone;
      leftWaveform.AllowDrop = StandAlone;
      rightWaveformGrid.AllowDrop = StandAlone;
      rightWaveform.AllowDrop = StandAlone;
      // Each call adds or removes the handlers, so the same StandAlone value set twice in a row
      // attaches fileDrop twice.
      if (StandAlone)
      {
        videoPlayer.Drop += fileDrop;
        leftWaveformGrid.Drop += fileDrop;
        leftWaveform.Drop += fileDrop;
        rightWaveformGrid.Drop += fileDrop;
        rightWaveform.Drop += fileDrop;
      }
      else
      {
        videoPlayer.Drop -= fileDrop;
        leftWaveformGrid.Drop -= fileDrop;
        leftWaveform.Drop -= fileDrop;
        rightWaveformGrid.Drop -= fileDrop;
        rightWaveform.Drop -= fileDrop;
      }
    }
    /// <summary>
    /// Let the caller give us the parent to be able to pass mouse positions
    /// </summary>
    /// <param name="parent"></param>
    public void SetParent(Window parent)
    {
      parentWindow = parent;
    }
    #region Other Dirty Tricks
    /// <summary>
    /// Routes both the DirectShow and the NAudio output to the same soundcard; each lookup logs an
    /// error on its own and leaves its player's device unchanged if nothing matches.
    /// </summary>
    public void PlayOnDVS34()
    {
      string audioDevice = DVS34DeviceName;
      // Check audio devices for use in DirectShow
      bool found = false;
      foreach (var device in WPFMediaKit.DirectShow.Controls.MultimediaUtil.AudioRendererNames)
      {
        if (audioDevice.StartsWith(device))
        {
          videoPlayer.AudioRenderer = device;
          found = true;
          break;
        }
      }
      if (!found)
      {
        Util.Logging.LoggerService.Logger.Log(Util.Logging.Category.MEDIA, String.Format("Failed finding {0} in Windows", audioDevice), Lantalix.Util.Logging.Severity.error, true);
      }

      // Check audio devices for use in NAudio
      found = false;
      // WaveOut reports product names shortened, so a prefix match is used, like the DirectShow
      // lookup above.
      for (int n = 0; n < NAudio.Wave.WaveOut.DeviceCount; n++)
      {
        NAudio.Wave.WaveOutCapabilities caps = NAudio.Wave.WaveOut.GetCapabilities(n);
        if (audioDevice.StartsWith(caps.ProductName))
        {
          audioPlayer.PlaybackDeviceNumber = n;
          found = true;
          break;
        }
      }
      if (!found)
      {
        Util.Logging.LoggerService.Logger.Log(Util.Logging.Category.MEDIA, String.Format("Failed finding {0} in Windows", audioDevice), Lantalix.Util.Logging.Severity.error, true);
      }
    }
    public void MoveVideoTo(Decorator container)
    {
      // Check above
      lastMoveTicks = DateTime.Now.Ticks;
      txtNoVideo.Text = Properties.Resources.VideoOnLeftScreen;
      videoPlayer.MoveContainer(container, PlayStatus);
    }
    public void RestoreVideoDisplay()
    {
      // Check above
      lastMoveTicks = DateTime.Now.Ticks;
      txtNoVideo.Text = Properties.Resources.NoVideo;
      videoPlayer.MoveContainer(videoContainer, PlayStatus);
    }
    public void Close()
    {
      // Any failure during shutdown is logged and swallowed, so later steps are skipped after the
      // first exception.
      try
      {
        contourExtractor.Abort();
        // Resets the shared DirectShow output to neutral balance and full volume before closing
        // it.
        videoPlayer.Balance = 0;
        videoPlayer.Volume = 1;
        videoPlayer.Close();
        audioPlayer.Close();
      }
      catch (Exception ex)
      {
        Util.Logging.LoggerService.Logger.Log(Util.Logging.Category.MEDIA, ex, "MediaPlayer.Close()", true);
      }
    }

    /// <summary>
    /// Set the recording metadata holding the markers
    /// </summary>
    /// <param name="metadata"></param>
    /// <param name="sourcefile"></param>
    public void Initialize(RecordingMetadata metadata, string sourcefile)
    {
      this.recordingMetadata = metadata;
    }

    #endregion
    public void InitializeMediaFile(string path, int studentPosition, bool changingTrack = false, System.Collections.Generic.List<RecordingSlice> slices = null)
    {
      // Ensure we will be playing again
      if (PlayStatus == ITF.PlayStatus.playing)
      {
        Stop();
      }

      // A missing file unloads and hides the player instead of loading.
      if (!System.IO.File.Exists(path))
      {
        HideFor(studentPosition);
        return;
      }

      // We may get to this point before the 'slider changed' event is generated
      ResetVolumeBalance();
      // Stop Playback and show up whether we need a videoplayer

      currentPlayer?.SetSource("");
      // The timer is stopped before the media type changes so a tick cannot advance the position
      // of the new file.
      playbackTimer.Stop();
      PlayStatus = Lantalix.ITF.PlayStatus.notplaying;
      UpdatePlayButton();
      var oldMediaType = MediaType;
      MediaType = Common.Global.GetMediaType(path);
      txtFileName.FontStyle = FontStyles.Normal;
      // With no backslash, LastIndexOf returns -1 and the whole path is kept.
      txtFileName.Text = path.Substring(path.LastIndexOf(@"\") + 1);

      // Initialize marker
      // Though we have duplicate information now, overwrite once more:
      // previous files may have had markers from another file!
      this.studentPosition = studentPosition;          // This is also checked by 'PlaceMarkers' later on!!

      LoadWaveform(path);

      controlsPanel.IsEnabled = true;        // Always

      switch (MediaType)
      {
        case ITF.MediaTypeEnum.none:
        case ITF.MediaTypeEnum.text:
          break;
        case ITF.MediaTypeEnum.audio:
          videoContainer.Visibility = Visibility.Collapsed;
          // NAudio: use a pointer to the audioplayer
          currentPlayer = audioPlayer;
          currentPlayer.SetSource(path);
          // Audio duration is known at once; for video it is read later in
          // videoPlayer_MediaOpened.
          InitializeDuration();
          break;
        case ITF.MediaTypeEnum.video:
          videoContainer.Visibility = Visibility.Visible;
          // Video: use a pointer to the videoplayer
          currentPlayer = videoPlayer;
          currentPlayer.SetSource(path);
          break;
      }

      // In case te new file has no volume/balance parameters
      ResetVolumeBalance();
      mainGrid.Visibility = Visibility.Visible;
      if (oldMediaType != MediaType)
      {
        ContainsVideoChanged?.Invoke(this, EventArgs.Empty);
      }

      // Play then Stop primes the player so it starts at the beginning.
      currentPlayer?.Play();
      currentPlayer?.Stop();
    }
    #endregion
  }
}
