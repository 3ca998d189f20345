using System;
using System.Collections.Generic;
using System.Windows;

namespace Lantalix.Media
{
  public partial class MediaPlayer
  {
    /// <summary>
    /// Matched by prefix: a device name counts as found when this full name starts with it, so a
    /// truncated name reported by Windows still matches.
    /// </summary>
    private const string DVS34DeviceName = @"DVS Transmit  3-4 (Dante Virtual Soundcard)";
    private int duration;
    private Window parentWindow;                    // Used for passing mouse positions
    private AudioPlayer audioPlayer;          // Object for playing audio files
    private IVideoPlayer videoPlayer;
    private IMediaPlayer currentPlayer;             // Pointer to use for playing
    private System.Windows.Threading.DispatcherTimer playbackTimer;
    private System.Timers.Timer resizeTimer;
    private DateTime playStartTime;
    private int playStartPosition;
    private int studentPosition = 0;                   // The student who will manipulate all markers
    private RecordingMetadata recordingMetadata;
    private ContourExtractor contourExtractor;
    /// <summary>
    /// Set when a running extraction is cancelled so its late progress and finish events are
    /// ignored; cleared by the finish event.
    /// </summary>
    private volatile bool extractionAborted;
    /// <summary>
    /// Ticks of the last video move; video open and resize events within one second of it are
    /// treated as side effects of the move.
    /// </summary>
    private long lastMoveTicks;
    private bool seeking = false;
    private volatile bool pauseProgressUpdate = false;
    private volatile bool markersPending = false;
    private List<int> markerPositions;
    private bool initializing;                     // Special use: when true, the volume button will not hide the balance slider,
                                                  // and the balance button will not hide the volume slider
  }
}
