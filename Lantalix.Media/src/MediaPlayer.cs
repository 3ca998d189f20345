/*
 * Builds the player control and tears down what is loaded. The constructor creates the audio
 * player, the video player, two timers and the contour extractor, and hooks their events to
 * handlers in the other parts of this class. Hide clears the current source and hides the whole
 * player.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Lantalix.Media
{
  /// <summary>
  /// Interaction logic for MediaPlayer.xaml
  /// </summary>
  public partial class MediaPlayer : UserControl, IMediaPlayerUserControl
  {
    public MediaPlayer()
    {
      markerPositions = new List<int>();
      // Kept true across InitializeComponent so the volume and balance toggle handlers ignore
      // Checked/Unchecked events raised while the XAML loads.
      initializing = true;
      InitializeComponent();
      InitializeTexts();
      initializing = false;
      PlayStatus = Lantalix.ITF.PlayStatus.notplaying;
      {
        audioPlayer = new AudioPlayer();
        audioPlayer.StereoBehaviour = MixChannels ? VolumeSampleProvider.MixingMode.mixchannels : VolumeSampleProvider.MixingMode.stereo;
        audioPlayer.Stopped += audioPlayer_Stopped;
      }
      videoPlayer = CreateVideoPlayer();
      videoPlayer.SetContainer(videoContainer);
      videoPlayer.MediaOpened += videoPlayer_MediaOpened;
      videoPlayer.MediaEnded += videoPlayer_MediaEnded;
      videoPlayer.VideoFailed += videoPlayer_VideoFailed;
      videoPlayer.SizeChanged += videoPlayer_SizeChanged;
      if (videoPlayer is VideoPlayerDS videoPlayerDS)
      {
        videoPlayerDS.MixChannels = MixChannels;
      }
      playbackTimer = new DispatcherTimer();
      // Each 100 ms tick computes the shown position from wall time elapsed since playStartTime,
      // not by asking the player.
      playbackTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
      playbackTimer.Tick += playbackTimer_Tick;
      resizeTimer = new System.Timers.Timer();
      // videoPlayer_SizeChanged restarts this timer on each change, so OnVideoResize fires once,
      // 500 ms after resizing stops, on a thread-pool thread.
      resizeTimer.Interval = 500;
      resizeTimer.Elapsed += resizeTimer_Elapsed;
      // Starting at now makes videoPlayer_MediaOpened skip, and videoPlayer_SizeChanged arm the
      // resize timer, during the first second.
      lastMoveTicks = DateTime.Now.Ticks;
      contourExtractor = new ContourExtractor();
      contourExtractor.ExtractionOngoing += contourExtractor_ExtractionOngoing;
      contourExtractor.ExtractionFinished += contourExtractor_ExtractionFinished;
      leftWaveform.Clicked += waveform_Clicked;
      rightWaveform.Clicked += waveform_Clicked;
      volumeControl.VolumeChanged += volumeControl_VolumeChanged;
      balanceControl.BalanceChanged += balanceControl_BalanceChanged;
    }

    /// <summary>
    /// Unload the media file and hide the player
    /// </summary>
    public void Hide()
    {
      currentPlayer?.SetSource("");
      txtFileName.FontStyle = FontStyles.Italic;
      txtFileName.Text = Properties.Resources.SelectMediaFile + "...";
      txtPosition.Text = "";
      txtDuration.Text = "";
      mainGrid.Visibility = Visibility.Hidden;
      MediaType = Lantalix.ITF.MediaTypeEnum.none;
    }
    public void HideFor(int studentPosition)
    {
      // studentPosition is not used; this behaves exactly like Hide.
      Hide();
    }
  }
}
