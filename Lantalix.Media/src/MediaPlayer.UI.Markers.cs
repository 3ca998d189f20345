using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using ITF = Lantalix.ITF;
using Marker = Lantalix.Media.Marker;

namespace Lantalix.Media
{
  public partial class MediaPlayer
  {
    private void LoadWaveform(string mediaPath)
    {
      // We let the "Setsource" determine whether the sound file extension is ok - Just check presence of bitmap
      string path = Path.ChangeExtension(mediaPath, mediaplayer.OutlineHelper.ContourExtension);
      if (File.Exists(path))
      {
        if (contourExtractor.IsBusy)
        {
          extractionAborted = true;
          contourExtractor.Abort();
        }
        try
        {
          Util.AudioMetadata metadata = Util.AudioMetadata.Load(path);
          WaveformContour leftContour = new WaveformContour(metadata.LeftContour);
          WaveformContour rightContour = new WaveformContour(metadata.RightContour);
          ShowWaveform(leftContour, rightContour);
        }
        catch
        {
          // An unreadable stored waveform is extracted from the media, as when none is stored.
          txtLeftWaveform.Visibility = Visibility.Visible;
          leftWaveform.Visibility = Visibility.Hidden;
          txtRightWaveform.Visibility = Visibility.Visible;
          rightWaveform.Visibility = Visibility.Hidden;
          contourExtractor.RunAsync(mediaPath, ContourExtractor.EnumTrack.stereo, 0);
        }
      }
      else
      {
        txtLeftWaveform.Visibility = Visibility.Visible;
        leftWaveform.Visibility = Visibility.Hidden;
        txtRightWaveform.Visibility = Visibility.Visible;
        rightWaveform.Visibility = Visibility.Hidden;
        contourExtractor.RunAsync(mediaPath, ContourExtractor.EnumTrack.stereo, 0);
      }
    }
    private void contourExtractor_ExtractionOngoing(ContourExtractor.ContourInfo info)
    {
      if (!extractionAborted)
      {
        ShowWaveform(info.LeftContour, info.RightContour);
      }
    }
    private void contourExtractor_ExtractionFinished(ContourExtractor.ContourInfo info)
    {
      if (extractionAborted)
      { // We aborted, but still got event
        extractionAborted = false;
        return;
      }
      ShowWaveform(info.LeftContour, info.RightContour);
    }
    private void ShowWaveform(WaveformContour leftContour, WaveformContour rightContour)
    {
      leftWaveform.Initialize(leftContour);
      rightWaveform.Initialize(rightContour);
      txtLeftWaveform.Visibility = Visibility.Collapsed;
      leftWaveform.Visibility = Visibility.Visible;
      txtRightWaveform.Visibility = Visibility.Collapsed;
      rightWaveform.Visibility = Visibility.Visible;
    }

    #region MarkerControl handling

    /// <summary>
    /// Create markers from the recording metadata
    /// </summary>
    private void PlaceMarkers()
    {
      // Before layout the bar has no width, so placement is deferred until
      // progressTotal_SizeChanged.
      if (progressTotal.ActualWidth == 0)
      {
        markersPending = true;// PlaceMarks -=> Each time when size changes
        return;
      }
      markerPositions.Clear();
      // Keeps the first two children (the line and the cursor) and removes all earlier markers.
      while (markerGrid.Children.Count > 2)        // First is slider line, second is cursor
      {
        markerGrid.Children.RemoveAt(markerGrid.Children.Count - 1); // Last one is the rightmost
      }

      // We need to know positions in advance to add the slicedelimiters at the right moments
      if (duration > 0 && recordingMetadata != null)
      {
        foreach (var marker in recordingMetadata.MarkerList)
        {
          // Student position 0 marks markers shared by all students.
          if (marker.StudentPosition == 0 || marker.StudentPosition == studentPosition)
          {
            // Shifted 5 px left so the marker sits centred on its time.
            double positionOnLine = progressTotal.ActualWidth * marker.Position / duration - 5;
            var markerInstance = new SimpleMarkerControl { Marker = marker };
            markerInstance.Margin = new Thickness(positionOnLine, -2, 0, 0);
            markerInstance.MarkerClicked += marker_Clicked;
            int number = markerGrid.Children.Add(markerInstance);
            markerPositions.Add(marker.Position);
          }
        }
      }

      // Sorted so the previous and next buttons can scan the list in order.
      markerPositions.Sort();
      btnNext.IsEnabled = markerPositions.Count > 0;
      btnPrev.IsEnabled = markerPositions.Count > 0;
    }    // No ProgressBar - Performed after we got the size
    /// <summary>
    /// Reposition the markers after a size change
    /// </summary>
    private void RepositionMarkers()
    {
      foreach (var child in markerGrid.Children)
      {
        if (child is MarkerControl markerInstance)
        {
          // Only MarkerControl children are moved, so the line and the cursor stay put.
          markerInstance.Margin = new Thickness(progressTotal.ActualWidth * markerInstance.Marker.Position / duration - 5, -2, 0, 0);
        }
      }
    }

    private void marker_Clicked(Marker marker)
    {
      SetPosition(marker.Position);
    }
    #endregion

    #region SizeChanged to ProgressBar
    private void progressTotal_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (e.WidthChanged)
      {
        if (progressTotal.ActualWidth > 0 && duration > 0 && currentPlayer != null)
        {
          progressBar.Width = (double)currentPlayer.Position / duration * progressTotal.ActualWidth;
          if (markersPending)
          {
            markersPending = false;
            PlaceMarkers();// PlaceMarks -> The very first time
          }
          else
          {
            RepositionMarkers();// The regular case
          }
        }
      }
    }
    #endregion

    #region fileDrop for Standandalone
    private void fileDrop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
        if (files.Length > 0)
        {
          // Only the first of several dropped files is passed on.
          FileDropped?.Invoke(files[0]);
        }
      }
    }
    #endregion
  }
}
