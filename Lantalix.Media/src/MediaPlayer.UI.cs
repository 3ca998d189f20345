using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ITF = Lantalix.ITF;

namespace Lantalix.Media
{
  public partial class MediaPlayer
  {
    private void mainGrid_MouseDown(object sender, MouseButtonEventArgs e)
    {
      btnVolume.IsChecked = false;
      btnBalance.IsChecked = false;
    }
    private void btnPlayPause_Click(object sender, RoutedEventArgs e)
    {
      if (PlayStatus == ITF.PlayStatus.playing)
      {
        Pause();
      }
      else
      {
        Play();
      }
      // Both these events are sent only if the keyboard is used!!!!!!!!!!!
      btnVolume.IsChecked = false;
      btnBalance.IsChecked = false;
    }
    private void btnStop_Click(object sender, RoutedEventArgs e)
    {
      Stop();
      btnVolume.IsChecked = false;
      btnBalance.IsChecked = false;
    }
    // Commands on the buttons depend on playing state
    // This functions reflects this state onto the buttons
    private void UpdatePlayButton()
    {
      if (PlayStatus == ITF.PlayStatus.playing)
      {
        btnPlayPause.ToolTip = Properties.Resources.Pause;
        btnPlayPause.Content = '\uE034'.ToString();
      }
      else
      {
        // Stopped or paused
        btnPlayPause.ToolTip = Properties.Resources.Play;
        btnPlayPause.Content = '\uE037'.ToString();
      }
    }
    //20210205: developpers' instruction manual: Play and pause markers
    private void btnPrev_Click(object sender, RoutedEventArgs e)
    {
      bool found = false;
      // Find the first previous marker: it depends on where we are, so we'll scan the list from the back
      // We must find the actual time, whatever the media state
      int currentTime = currentPlayer?.Position ?? 0;                    // will do nothing if 0
      for (int index = markerPositions.Count - 1; index >= 0; index--)
      {
        // Markers less than 500 ms behind are skipped, so a click just after passing a marker
        // jumps to the previous one, e.g. at 10 400 ms a marker at 10 000 is skipped.
        if (markerPositions[index] < currentTime - 500)                // Eliminate the annoying "Onset" signals
        {
          SetPosition(markerPositions[index]);
          found = true;
          break;
        }
      }
      if (!found)
      {
        // Return to beginning
        SetPosition(0);
      }
      // Both these events are sent only if the keyboard is used!!!!!!!!!!!
      btnVolume.IsChecked = false;
      btnBalance.IsChecked = false;
    }
    private void btnNext_Click(object sender, RoutedEventArgs e)
    {
      bool found = false;
      // Find the first next marker: it depends on where we are, so we'll scan the list
      int currentTime = currentPlayer?.Position ?? 0;                    // will do nothing if 0
      // Relies on markerPositions being sorted ascending by PlaceMarkers; the first marker more
      // than 5 ms ahead wins.
      foreach (var position in markerPositions)
      {
        if (position > currentTime + 5) // Eliminate the annoying "Onset" signals
        {
          SetPosition(position);
          found = true;
          break;
        }
      }
      if (!found)
        SetPosition(duration);
      // Both these events are sent only if the keyboard is used!!!!!!!!!!!
      btnVolume.IsChecked = false;
      btnBalance.IsChecked = false;
    }  //20210205
    #region Playcontrols
    public void Play()
    {
      currentPlayer?.Play();
      playStartPosition = currentPlayer?.Position ?? 0;
      playStartTime = DateTime.Now;
      playbackTimer.Start();
      PlayStatus = ITF.PlayStatus.playing;
      UpdatePlayButton();
    }
    public void Pause()
    {
      currentPlayer?.Pause();
      playbackTimer.Stop();
      PlayStatus = ITF.PlayStatus.inpause;
      UpdatePlayButton();
    }
    public void Stop()
    {
      currentPlayer?.Stop();
      playbackTimer.Stop();
      SetPosition(0);
      // For videoplayer, Stop is called, causing sound to be lost
      // So always go to pause (which is like Stop, but not quite)
      if (ReferenceEquals(currentPlayer, videoPlayer))
        currentPlayer.Pause();
      PlayStatus = ITF.PlayStatus.notplaying;
      UpdatePlayButton();
    }

    #endregion
    #region slider/timer handling

    #region playbackTimer playing tick events
    private void playbackTimer_Tick(object sender, EventArgs e)      // Playback reached tick => update slider pos
    {
      if (!pauseProgressUpdate)
      {
        // Position is estimated from wall-clock time since the last play or seek, e.g. a start at
        // 2000 ms plus 1.5 s elapsed shows 3500 ms, not polled from the player.
        int newTime = playStartPosition + (int)DateTime.Now.Subtract(playStartTime).TotalMilliseconds;
        txtPosition.Text = FormatTime(newTime);          // Do it ourselves
        if (duration > 0)
          progressBar.Width = progressTotal.ActualWidth * newTime / duration;
      }
    }
    #endregion

    #region slider events
    // Playing will be resumed after seek command if applicable
    // Cursor is pulled along as long as mouse down is in progress
    private void progressBar_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      pauseProgressUpdate = true;
      seeking = true;
      // Update the cursor position
      progressBar.Width = e.GetPosition(progressBar).X;
    }
    private void progressBar_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      if (seeking)
      {// Mouse down in progress
        // Update the cursor position
        progressBar.Width = e.GetPosition(progressBar).X;
      }
    }
    // Releasing the mouse means we wish to abandon the cursor and return to normal playback
    private void progressBar_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      // Converts the bar width to milliseconds, e.g. 150 of 300 px in a 60 000 ms file gives 30
      // 000.
      EndSeek(progressBar.Width / progressTotal.ActualWidth * duration);
    }
    // We may drag outside of the slider - If so, simulate a button up
    private void progressBar_MouseLeave(object sender, MouseEventArgs e)
    {
      // Leaving the bar while dragging ends the seek at the last dragged width; without a drag
      // EndSeek does nothing.
      EndSeek(progressBar.Width / progressTotal.ActualWidth * duration);
    }
    private void EndSeek(double position)
    {
      if (seeking)
      {// Mouse down was in progress, seeking needed
        seeking = false;
        SetPosition((int)position);
        pauseProgressUpdate = false;
      }
    }
    #endregion
    /// <summary>
    /// Set the position of the cursor
    /// </summary>
    /// <param name="position"></param>
    private void SetPosition(int position)
    {
      // Scroll the media to the cursor
      if (currentPlayer != null)
        currentPlayer.Position = position;
      playStartPosition = position;
      playStartTime = DateTime.Now;
      progressBar.Width = duration > 0 ? (double)position / duration * progressTotal.ActualWidth : 0;
      txtPosition.Text = FormatTime(playStartPosition);
    }
    /// <summary>
    /// Called by the waveform controls
    /// </summary>
    /// <param name="factor"></param>
    private void waveform_Clicked(double factor)
    {
      // Forces seeking so EndSeek always jumps, even though no drag took place.
      seeking = true;
      EndSeek(duration * factor);
    }
    /// <summary>
    /// We need this to allow seeking with form left open
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void waveformMouseDown(object sender, MouseButtonEventArgs e)
    {
      Grid grid = (Grid)sender;
      // Click fraction across the grid, 0 at the left edge and 1 at the right.
      double factor = e.GetPosition(grid).X / grid.ActualWidth;
      seeking = true;
      EndSeek(duration * factor);
    }

    #endregion
    #region player events
    private void InitializeDuration()
    {
      duration = currentPlayer?.Duration ?? 0;
      txtDuration.Text = FormatTime(duration);
      PlaceMarkers();
      SetPosition(0);
    }
    #region Text Preparation
    // Format: mm:ss
    private string FormatTime(int milliseconds)
    {
      // Minutes are not wrapped into hours, e.g. 3 723 000 ms shows as 62:03.
      int minutes = milliseconds / 60000;
      int seconds = milliseconds / 1000 - minutes * 60;
      return string.Format(@"{0:00}:{1:00}", minutes, seconds);
    }
    #endregion

    // At end of play, the player stays stuck at last position
    // This event IS called
    // So we will reset our markers when this event is called
    // Set the cursor at zero (after the call to 'SetPosition' which also changes the content of the textbox!)
    private void audioPlayer_Stopped(object sender, EventArgs e)
    {
      playbackTimer.Stop();
      SetPosition(0);
      PlayStatus = ITF.PlayStatus.notplaying;
      UpdatePlayButton();
    }

    // We cannot rely on the duration value given in ShowVideo unfortunately
    // However, some tests indicate the value may be used after receiving
    // the medicaopened event.
    private void videoPlayer_MediaOpened(object sender, RoutedEventArgs e)
    {
      // 10 000 000 ticks is one second; an open event caused by moving the video container is
      // ignored so the position is not reset.
      if ((DateTime.Now.Ticks - lastMoveTicks) > TimeSpan.TicksPerSecond)          // More than 1 second since last playlist
      {
        InitializeDuration();
        videoPlayer.Pause();
        PlayStatus = ITF.PlayStatus.notplaying;
        UpdatePlayButton();
      }
    }
    private void videoPlayer_MediaEnded(object sender, RoutedEventArgs e)
    {
      playbackTimer.Stop();
      // Reloading the source returns DirectShow to the start.
      videoPlayer.SetSource(videoPlayer.CurrentMediafile);// To reset to 0
      SetPosition(0);
      // This is a dirty way to ensure the first frame becomes visible
      // There may be a way to notre the exact moment when it's ok
      videoPlayer.Play();
      videoPlayer.Pause();
      PlayStatus = ITF.PlayStatus.notplaying;
      UpdatePlayButton();
    }
    // We noticed DirectShow 'losing contact' with the dante soundcard
    // After display of a video, audio files won't play sound anymore
    // It can apparently only be resumed at the GUI thread
    private void videoPlayer_VideoFailed(Exception exception)
    {
      Util.Logging.LoggerService.Logger.Log(Util.Logging.Category.MEDIA, exception, nameof(videoPlayer_VideoFailed) + " - " + videoPlayer.CurrentMediafile, true);
      // Marshalled to the GUI thread, since that is the only thread where the audio can be brought
      // back.
      Dispatcher.Invoke(RefreshAudio);
    }
    private void RefreshAudio()
    {
      // Nudging the volume down and back up makes DirectShow reapply its output so the sound
      // returns.
      videoPlayer.Volume = videoPlayer.Volume - 0.1f;
      videoPlayer.Volume = videoPlayer.Volume + 0.1f;
    }

    private void videoPlayer_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Resizes only within one second of a move; otherwise the event is ignored.
      if ((DateTime.Now.Ticks - lastMoveTicks) < TimeSpan.TicksPerSecond)          // Less than 1 second since last playlist - Will reset at 'mediaopened'
      {//SetVideoWindowSize needs a valid parent size => so set variable, and resize when it stops changing for 500 ms
        resizeTimer.Stop();
        resizeTimer.Start();
      }
    }
    private void resizeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      resizeTimer.Stop();
      // Runs on a thread-pool thread because it comes from System.Timers.Timer, so handlers must
      // dispatch UI work themselves.
      OnVideoResize?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region volume/balance handling
    private void btnVolume_Checked(object sender, RoutedEventArgs e)
    {
      if (initializing != true)
      {
        volumeControl.Visibility = Visibility.Visible;
        btnBalance.IsChecked = false;
      }
    }

    private void btnVolume_Unchecked(object sender, RoutedEventArgs e)
    {
      if (initializing != true)
      {
        volumeControl.Visibility = Visibility.Hidden;
      }
    }

    private void btnBalance_Checked(object sender, RoutedEventArgs e)
    {
      if (initializing != true)
      {
        balanceControl.Visibility = Visibility.Visible;
        btnVolume.IsChecked = false;
      }
    }

    private void btnBalance_Unchecked(object sender, RoutedEventArgs e)
    {
      if (initializing != true)
      {
        balanceControl.Visibility = Visibility.Hidden;
      }
    }
    private void volumeControl_VolumeChanged(int volume)
    {
      if (currentPlayer != null)
        currentPlayer.Volume = volume / 100f;
    }
    private void balanceControl_BalanceChanged(int balance)
    {
      if (currentPlayer != null)
        currentPlayer.Balance = balance / 50f - 1;
    }
    /// <summary>
    /// Called AFTER we ran the media player...
    /// </summary>
    private void ResetVolumeBalance()
    {
      if (currentPlayer != null)
      {
        currentPlayer.Volume = 1;
        currentPlayer.Balance = 0;
      }
      volumeControl.Volume = 100;
      balanceControl.Balance = 50;
    }
    #endregion
  }
}
