/*
 * Plays a source recording next to a student's interpretation on one shared timeline, and records
 * new student audio or video against the source. The timeline position is counted from wall-clock
 * time in playbackTimer_Tick. GetPlayerPositions maps it through recordingSlices to a separate
 * source position and student position, and the tick starts, pauses or re-seeks each IMediaPlayer
 * to match. Callers must create players with InitializePlayers and recorders with
 * InitializeRecorders, set metadata through Initialize or InitializeProject, and then load tracks
 * with InitializeMediaFile or InitializePlayback. The exercise buttons move ExerciseStatus through
 * simultaneous or consecutive recording, and recorder callbacks from other threads come back
 * through the Dispatcher. Markers, segments, dots and waveform rectangles are all drawn as
 * fractions of GetTotalDuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using mediaplayer;
using Lantalix.Gui;
using Lantalix.ITF;
using Lantalix.Util;
using Lantalix.Util.Logging;
using Dalvator.Widgets.WPF;
using Category = Lantalix.Util.Logging.Category;
using Thread = System.Threading.Thread;


namespace Lantalix.Media
{
    public partial class MediaPlayer3 : UserControl, IMediaPlayerUserControl
    {
        /// <summary>
        /// Slack in milliseconds for three checks: when playback counts as having reached a
        /// segment, when ToTimelinePosition decides a slice starts before a source position, and
        /// how far past a consecutive slice start UpdateSegments places its end dot.
        /// </summary>
        private const int SegmentTolerance = 50;
        /// <summary>
        /// Milliseconds by which the simultaneous audio recorder start is delayed through
        /// recordingDelayTimer. StartDelayedRecording subtracts the same amount from the source
        /// position when it starts waveform generation.
        /// </summary>
        private const int RecordingDelay = 300;
        /// <summary>
        /// Milliseconds used two ways: PositionSegment hides a segment when a recorded slice starts
        /// within this distance of it, and OnRecordingActuallyStarted moves a simultaneous
        /// student-video slice start back by this amount.
        /// </summary>
        private const int StartOffsetTolerance = 150;
        /// <summary>
        /// The source drift counter is compared against this value with equality. In
        /// non-consecutive mode the clock correction is applied once, on the detection where the
        /// counter already stands at this value.
        /// </summary>
        private const int MaxSyncCorrections = 4;

        /// <summary>
        /// Signature of ExerciseStatusChanged, which receives the new status after the Continue
        /// button has been refreshed.
        /// </summary>
        public delegate void StatusHandler(ExerciseStatus value);

        /// <summary>
        /// Raised when the major control value (ExerciseStatus) is changed.
        /// </summary>
        public event StatusHandler ExerciseStatusChanged;
        public event EventHandler OnVideoResize;
        public event EventHandler ContainsVideoChanged;
        /// <summary>
        /// Raised from OnRecordingStopped on the UI thread, with the recorded file name as sender
        /// and the current slice list as the argument.
        /// </summary>
        public event EventHandler<List<RecordingSlice>> RecordingStopped;
        public event EventHandler VersionConfirmed;
        /// <summary>
        /// Raised with true each time a marker or segment is added to or removed from metadata.
        /// </summary>
        public event EventHandler<bool> SaveNeeded;
        /// <summary>
        /// Raised with true when stopping a started video recording begins processing, and with
        /// false when Mp4Processed reports that processing is done.
        /// </summary>
        public event EventHandler<bool> ProcessingVideoRecording;

        private Window parentWindow;
        private Decorator defaultVideoContainer;
        /// <summary>
        /// Decorator that currently holds videoCanvas. It starts as the XAML videoHost and is
        /// swapped by MoveVideoCanvas.
        /// </summary>
        private Decorator currentVideoContainer;
        /// <summary>
        /// Set when the canvas is moved. The next MediaOpened of the source video player then
        /// re-seeks and resumes or pauses, instead of re-reading duration and rewinding. It is
        /// cleared there or on VideoFailed.
        /// </summary>
        private volatile bool restoreSourcePosition;
        private volatile bool restoreStudentPosition;
        private Decorator externalVideoContainer;
        private bool videoMovedOut;
        /// <summary>
        /// Ticks of the last canvas move. Source video size changes within one second of it are
        /// passed on as OnVideoResize.
        /// </summary>
        private long videoMoveTicks;
        /// <summary>
        /// When true, the next playback tick takes DateTime.Now as the new anchor time and clears
        /// clockCorrection. Seeks, Play and Pause set it, so elapsed time is always counted from
        /// the tick that actually resumes.
        /// </summary>
        private bool resetPlaybackClock;
        /// <summary>
        /// Timeline anchor used by playbackTimer_Tick: position = playbackStartPosition +
        /// milliseconds since playbackStartTime - clockCorrection.
        /// </summary>
        private DateTime playbackStartTime;
        private int playbackStartPosition;
        /// <summary>
        /// Timeline position in milliseconds last shown in txtPosition. Only UpdatePositionText
        /// writes it.
        /// </summary>
        private int currentPosition;
        /// <summary>
        /// Source length in milliseconds, taken from the player or from sourceLengthOverride. While
        /// it is zero, GetTotalDuration returns zero and the progress bar, markers and segments are
        /// not laid out.
        /// </summary>
        private int sourceDuration;
        private MediaProject project;
        private RecordingMetadata metadata;
        /// <summary>
        /// Student track or version number set by InitializeMediaFile. Zero means only the source
        /// is loaded. Values from 101 to 199, and above 200, change the effective mediaType.
        /// </summary>
        private int studentPosition;
        private DispatcherTimer playbackTimer;
        private Timer resizeTimer;
        private DispatcherTimer buttonLockTimer;
        private DispatcherTimer consecutiveRecordingTimer;
        private Timer recordingDelayTimer;
        private AudioPlayer sourceAudioPlayer;
        private AudioPlayer studentAudioPlayer;
        private IVideoPlayer sourceVideoPlayer;
        private IVideoPlayer studentVideoPlayer;
        private AudioRecorder audioRecorder;
        private VideoRecorder videoRecorder;
        private IMediaPlayer sourcePlayer;
        private IMediaPlayer studentPlayer;
        private IMediaRecorder currentRecorder;
        /// <summary>
        /// Recorded student material as source StartTime plus Duration in milliseconds.
        /// GetPlayerPositions and GetTotalDuration read the list differently for consecutive and
        /// non-consecutive interpreting.
        /// </summary>
        private List<RecordingSlice> recordingSlices;
        /// <summary>
        /// Milliseconds by which the source starts late on the timeline. In Common.Global.IsIQL
        /// mode it is taken from a non-student file with exactly one slice; GetPlayerPositions
        /// subtracts it in non-consecutive mode.
        /// </summary>
        private int sourceOffset;
        /// <summary>
        /// When nonzero, InitializeDuration uses it instead of the duration the source player
        /// reports.
        /// </summary>
        private int sourceLengthOverride;
        /// <summary>
        /// Every marker and segment dot currently in dotsGrid. UpdateMarkers and UpdateSegments
        /// each remove only their own type, and the list is what previous/next navigation searches.
        /// </summary>
        private List<Ellipse> markerDots;
        private string sourceFile;
        /// <summary>
        /// True when the loaded file is a student track (studentOrVersion above zero). Pause, Stop
        /// and SetPosition touch the student player only in that case.
        /// </summary>
        private bool isStudentTrack;
        private ExerciseStatus exerciseStatus;
        private bool initializing;
        private ContourExtractor sourceContourExtractor;
        private ContourExtractor studentContourExtractor;
        private PlayStatus sourcePlayStatus;
        private PlayStatus studentPlayStatus;
        /// <summary>
        /// Whether playback was running when a track change began. studentVideoPlayer_MediaOpened
        /// reads it and leaves seeking to the timer when it was.
        /// </summary>
        private PlayStatus previousPlayStatus;
        private bool sourceLoaded;
        private bool closed;
        private bool recordingStarted;
        private DateTime recordingSliceStart;
        /// <summary>
        /// Set when markers are requested while progressTotal has zero width.
        /// progressTotal_SizeChanged then builds markers and segments once a width is known.
        /// </summary>
        private volatile bool markersPending;
        /// <summary>
        /// Set when a running source extraction is abandoned because a saved contour file was
        /// found. Later progress and finish callbacks for the left track are then ignored, and the
        /// finish callback clears it again.
        /// </summary>
        private volatile bool sourceExtractionAborted;
        private volatile bool studentExtractionAborted;
        /// <summary>
        /// Makes ShowSourceWaveform insert silence into the source contour at most once per
        /// LoadSourceWaveform call. Later redraws of the same contour skip the insertion.
        /// </summary>
        private bool silenceInserted;
        /// <summary>
        /// Set in StopExercise when a started audio recording stops, and cleared by Mp3Converted.
        /// WaitForMp3Conversion and WaitForConversion poll it.
        /// </summary>
        private volatile bool convertingAudio;
        /// <summary>
        /// Video counterpart of convertingAudio: set in StopExercise and cleared by Mp4Processed.
        /// </summary>
        private volatile bool processingVideo;
        /// <summary>
        /// Arms currentRecorder_RecordingStarted for one call. Only the first RecordingStarted
        /// after StartRecording fixes the slice start; later ones are ignored.
        /// </summary>
        private volatile bool awaitingRecordingStart;
        /// <summary>
        /// Set in consecutive mode when the source was playing at a track change. Source drift is
        /// then corrected by seeking the player instead of shifting the clock.
        /// </summary>
        private bool forceSourceSync;
        /// <summary>
        /// Milliseconds subtracted from the wall-clock timeline once source drift has been seen
        /// MaxSyncCorrections times. resetPlaybackClock clears it.
        /// </summary>
        private int clockCorrection;
        /// <summary>
        /// Counts playback ticks on which the source player was more than 200 ms away from its
        /// computed position. It is reset by SetPosition and whenever the player is started.
        /// </summary>
        private int sourceDriftCount;
        private int studentDriftCount;
        /// <summary>
        /// True when a video recording also runs the audio recorder, writing to the same path with
        /// the audio extension. Pause, continue and stop are then also sent to the audio recorder.
        /// </summary>
        private bool recordAudioForVideo;
        /// <summary>
        /// Remembers that the student VideoPlayerFFMPEG was closed because it held the student
        /// container when recording was enabled. Disabling recording recreates the player.
        /// </summary>
        private bool studentPlayerClosedForRecording;

        #region Dependency properties

        /// <summary>
        /// Registered as attached properties owned by MediaPlayer3. The bool? ones treat null as
        /// false through GetValueOrDefault or == true, and the change callbacks apply the new value
        /// to the UI at once.
        /// </summary>
        public static readonly DependencyProperty ShowFeedbackSupportedProperty = DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(4713), typeof(bool?), typeof(MediaPlayer3), new PropertyMetadata(showFeedbackSupportedChanged));
        public static readonly DependencyProperty EditMarkerSupportedProperty = DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(4756), typeof(bool?), typeof(MediaPlayer3), new PropertyMetadata(editMarkerSupportedChanged));
        public static readonly DependencyProperty ShowGlobalMarkersProperty = DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(4795), typeof(bool?), typeof(MediaPlayer3), new PropertyMetadata(showGlobalMarkersChanged));
        public static readonly DependencyProperty RecordingSupportedProperty = DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(4830), typeof(bool?), typeof(MediaPlayer3), new PropertyMetadata(recordingSupportChanged));
        public static readonly DependencyProperty MixChannelsProperty = DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(3924), typeof(bool), typeof(MediaPlayer3), new PropertyMetadata(mixChannelsChanged));
        public static readonly DependencyProperty SourceMarkersSupportedProperty = DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(4867), typeof(bool), typeof(MediaPlayer3), new PropertyMetadata(sourceMarkerSupportChanged));
        public static readonly DependencyProperty InputLevelProperty = DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(4912), typeof(double), typeof(MediaPlayer3));
        public static readonly DependencyProperty CurrentUserNameProperty = DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(4933), typeof(string), typeof(MediaPlayer3));

        public bool? ShowFeedbackSupported
        {
            get { return (bool?)GetValue(ShowFeedbackSupportedProperty); }
            set { SetValue(ShowFeedbackSupportedProperty, value); }
        }
        private static void showFeedbackSupportedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayer3 player = o as MediaPlayer3;
            if (player != null)
            {
                // The feedback toggle is only offered when feedback is enabled and a student track
                // (nonzero studentPosition) is loaded. UpdateFeedbackList applies the same rule on
                // each load.
                bool visible = ((bool?)e.NewValue).GetValueOrDefault() && player.studentPosition != 0;
                player.feedbackSidebar.CanCollapse = visible;
                player.feedbackToggle.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public bool? EditMarkerSupported
        {
            get { return (bool?)GetValue(EditMarkerSupportedProperty); }
            set { SetValue(EditMarkerSupportedProperty, value); }
        }
        private static void editMarkerSupportedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            bool editable = ((bool?)e.NewValue).GetValueOrDefault();
            // Changes the read-only state of marker controls that already exist. Controls created
            // later take the value in UpdateMarkers.
            foreach (MarkerControl markerControl in (o as MediaPlayer3).markersGrid.Children)
                markerControl.ReadOnly = !editable;
        }
        public bool? ShowGlobalMarkers
        {
            get { return (bool?)GetValue(ShowGlobalMarkersProperty); }
            set { SetValue(ShowGlobalMarkersProperty, value); }
        }
        private static void showGlobalMarkersChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayer3 player = o as MediaPlayer3;
            if (player == null)
                return;
            // Rebuilds all markers, so global markers (StudentPosition 0) appear or disappear.
            player.UpdateMarkers();
        }
        public bool? RecordingSupported
        {
            get { return (bool?)GetValue(RecordingSupportedProperty); }
            set { SetValue(RecordingSupportedProperty, value); }
        }
        private static void recordingSupportChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayer3 player = o as MediaPlayer3;
            if (player == null)
                return;
            // Re-evaluates the visible buttons, the chosen recorder, monitoring and the control
            // row for the new value.
            player.InitializeRecordingSupport();
        }
        public bool MixChannels
        {
            get { return (bool)GetValue(MixChannelsProperty); }
            set { SetValue(MixChannelsProperty, value); }
        }
        private static void mixChannelsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayer3 player = o as MediaPlayer3;
            // Before InitializePlayers there are no players; it reads MixChannels itself.
            if (player != null && player.sourceAudioPlayer != null)
            {
                bool mix = (bool)e.NewValue;
                // Without mixing, the source goes to the left channel and the student to the
                // right. The video players use balance -1 and 1 to make the same split.
                player.sourceAudioPlayer.StereoBehaviour = mix ? VolumeSampleProvider.MixingMode.mixchannels : VolumeSampleProvider.MixingMode.mixtoleft;
                player.studentAudioPlayer.StereoBehaviour = mix ? VolumeSampleProvider.MixingMode.mixchannels : VolumeSampleProvider.MixingMode.mixtoright;
                player.sourceVideoPlayer.Balance = mix ? 0f : -1f;
                player.studentVideoPlayer.Balance = mix ? 0f : 1f;
            }
        }
        public bool SourceMarkersSupported
        {
            get { return (bool)GetValue(SourceMarkersSupportedProperty); }
            set { SetValue(SourceMarkersSupportedProperty, value); }
        }
        private static void sourceMarkerSupportChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MediaPlayer3 player = o as MediaPlayer3;
            if (player != null)
            {
                bool supported = (bool)e.NewValue;
                player.btnGlobalMarker.Visibility = supported ? Visibility.Visible : Visibility.Hidden;
                // The segment marker button is only shown in consecutive mode. Metadata can still
                // be null here, and the null-conditional comparison is then false, so the button
                // collapses.
                player.btnSegmentMarker.Visibility = supported && player.metadata?.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public double InputLevel
        {
            get { return (double)GetValue(InputLevelProperty); }
            set { SetValue(InputLevelProperty, value); }
        }
        public string CurrentUserName
        {
            get { return (string)GetValue(CurrentUserNameProperty); }
            set { SetValue(CurrentUserNameProperty, value); }
        }

        #endregion

        /// <summary>
        /// Whether an exercise is currently ongoing (i.e. control mode is Play or Record).
        /// </summary>
        private bool exerciseOngoing => ExerciseStatus == ExerciseStatus.started_playback || ExerciseStatus == ExerciseStatus.started_recording;
        
        public delegate bool ValidationHandler();
        /// <summary>
        /// Asked before webcam monitoring starts in InitializeRecordingSupport. The constructor
        /// sets it to DefaultWebcamIsFree, which always allows monitoring.
        /// </summary>
        public ValidationHandler WebcamIsFree { get; set; }

        private bool DefaultWebcamIsFree()
        {
            return true;
        }

        /// <summary>
        /// Effective media type. For studentPosition 101 to 199, a student-video type is reported
        /// as its student-audio counterpart. Above 200, a student-audio type is reported as
        /// student-video. Otherwise the metadata type is used, or none when metadata is null.
        /// Example: SourceVideoStudentVideo with studentPosition 150 gives SourceVideoStudentAudio.
        /// Exactly 100 and 200 fall through to the metadata type.
        /// </summary>
        private RecordingMetadata.RecordingMediaType mediaType
        {
            get
            {
                if (metadata != null && studentPosition > 100 && studentPosition < 200)
                {
                    switch (metadata.MediaType)
                    {
                        case RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo:
                            return RecordingMetadata.RecordingMediaType.SourceAudioStudentAudio;
                        case RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo:
                            return RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio;
                        default:
                            return metadata.MediaType;
                    }
                }
                if (metadata != null && studentPosition > 200)
                {
                    switch (metadata.MediaType)
                    {
                        case RecordingMetadata.RecordingMediaType.SourceAudioStudentAudio:
                            return RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo;
                        case RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio:
                            return RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo;
                        default:
                            return metadata.MediaType;
                    }
                }
                return metadata?.MediaType ?? RecordingMetadata.RecordingMediaType.none;
            }
        }
        /// <summary>
        /// True only for effective student-video types, and only while recording is enabled.
        /// InitializeMediaFile uses it to show the student side even with no student file.
        /// </summary>
        private bool supportsVideoRecording
        {
            get
            {
                var type = mediaType;
                if (type == RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo || type == RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo)
                    return RecordingSupported.GetValueOrDefault();
                return false;
            }
        }
        /// <summary>
        /// For SourceAudioStudentVideo, video only exists when a student track is loaded or
        /// recording is on. All other types decide from the source side or SingleVideo. The result
        /// also picks the grid row of playerControls.
        /// </summary>
        public bool ContainsVideo
        {
            get
            {
                var type = mediaType;
                if (type == RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo)
                    return isStudentTrack || RecordingSupported.GetValueOrDefault();
                return type == RecordingMetadata.RecordingMediaType.SingleVideo
                    || type == RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio
                    || type == RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo;
            }
        }
        public AudioRecorder AudioRecorder => audioRecorder;
        public VideoRecorder VideoRecorder => videoRecorder;
        /// <summary>
        /// Screen area of the visible video element in parent window coordinates, with the window
        /// handle. It uses externalVideoContainer after MoveVideoTo and videoCanvas otherwise.
        /// SetParent must have been called first.
        /// </summary>
        public Common.DesktopData DesktopData
        {
            get
            {
                FrameworkElement element = videoMovedOut ? (FrameworkElement)externalVideoContainer : videoCanvas;
                IntPtr handle = new WindowInteropHelper(parentWindow).Handle;
                Point origin = element.TranslatePoint(default(Point), parentWindow);
                return new Common.DesktopData(handle, (int)origin.X, (int)origin.Y, (int)element.ActualWidth, (int)element.ActualHeight);
            }
        }
        public VideoOverlayPosition CurrentVideoLayout => videoCanvas.OverlayPosition;
        public bool ShowSourceOnMainWindow => videoCanvas.ShowSourceOnMainWindow;
        /// <summary>
        /// Every status change made through the property refreshes the Continue button before
        /// raising ExerciseStatusChanged. ToggleRecording reads the backing field directly.
        /// </summary>
        public ExerciseStatus ExerciseStatus
        {
            get { return exerciseStatus; }
            private set
            {
                exerciseStatus = value;
                UpdateContinueButton();
                ExerciseStatusChanged?.Invoke(exerciseStatus);
            }
        }
        

        #region Client control routines / events

        /// <summary>
        /// initializing stays true across InitializeComponent and InitializeResources. The volume
        /// toggle handlers therefore ignore Checked and Unchecked events raised while the XAML sets
        /// its initial state.
        /// </summary>
        public MediaPlayer3()
        {
            recordingSlices = new List<RecordingSlice>();
            markerDots = new List<Ellipse>();
            initializing = true;

            InitializeComponent();

            InitializeResources();
            initializing = false;

            sourceContourExtractor = new ContourExtractor();
            sourceContourExtractor.ExtractionOngoing += ContourExtractor_ExtractionOngoing;
            sourceContourExtractor.ExtractionFinished += ContourExtractor_ExtractionFinished;
            studentContourExtractor = new ContourExtractor();
            studentContourExtractor.ExtractionOngoing += ContourExtractor_ExtractionOngoing;
            studentContourExtractor.ExtractionFinished += ContourExtractor_ExtractionFinished;

            sourcePlayStatus = PlayStatus.notplaying;
            studentPlayStatus = PlayStatus.notplaying;
            ExerciseStatus = ExerciseStatus.notstarted;
            // The 100 ms dispatcher tick only samples the clock. The timeline is computed from
            // elapsed wall-clock time, so late or missed ticks do not slow it down.
            playbackTimer = new DispatcherTimer();
            playbackTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            playbackTimer.Tick += playbackTimer_Tick;
            // A System.Timers.Timer raises Elapsed on a pool thread, so OnVideoResize subscribers
            // are called off the UI thread.
            resizeTimer = new Timer();
            resizeTimer.Interval = 500;
            resizeTimer.Elapsed += resizeTimer_Elapsed;
            // After Start or Continue is pressed, Stop exercise stays disabled and Continue is
            // blocked until this one-second tick.
            buttonLockTimer = new System.Windows.Threading.DispatcherTimer();
            buttonLockTimer.Interval = new TimeSpan(0, 0, 1);
            buttonLockTimer.Tick += buttonLockTimer_Tick;
            consecutiveRecordingTimer = new DispatcherTimer();
            consecutiveRecordingTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            consecutiveRecordingTimer.Tick += consecutiveRecordingTimer_Tick;
            // One-shot timer whose interval is set to RecordingDelay each time StartRecording uses
            // it.
            recordingDelayTimer = new Timer();
            recordingDelayTimer.Elapsed += recordingDelayTimer_Elapsed;
            recordingDelayTimer.AutoReset = false;

            feedbackSidebar.OnNewFeedback += FeedbackSidebar_OnNewFeedback;
            feedbackSidebar.OnFeedbackSelected += FeedbackSidebar_OnFeedbackSelected;
            feedbackSidebar.OnDeleteFeedback += FeedbackSidebar_OnDeleteFeedback;
            feedbackSidebar.CollapsedChanged += FeedbackSidebar_CollapsedChanged;
            feedbackSidebar.OnFeedbackTyped += FeedbackSidebar_OnFeedbackTyped;
            
            sourceWaveform.Clicked += Waveform_Clicked;
            studentWaveform.Clicked += Waveform_Clicked;

            leftVolume.VolumeChanged += LeftVolume_VolumeChanged;
            rightVolume.VolumeChanged += RightVolume_VolumeChanged;

            // Both references start at the XAML host, so RestoreVideoDisplay can move the canvas
            // back after MoveVideoTo.
            defaultVideoContainer = videoHost;
            currentVideoContainer = videoHost;
            // Starting from construction time, size changes of the source video in the first
            // second are also passed on as OnVideoResize.
            videoMoveTicks = DateTime.Now.Ticks;
            vuMeter.IsActive = true;
            
            WebcamIsFree = DefaultWebcamIsFree;

            Utils.checkXvidRegistrySetting();
        }
        /// <summary>
        /// Applies localized tooltips and headers. The constructor calls it while initializing is
        /// set, and it can be called again later to refresh the texts.
        /// </summary>
        public void InitializeResources()
        {
            btnPlayPause.ToolTip = Properties.Resources.Play;
            btnStop.ToolTip = Properties.Resources.Stop;
            btnPrev.ToolTip = Properties.Resources.PrevMarker;
            btnNext.ToolTip = Properties.Resources.NextMarker;
            btnLeftVolume.ToolTip = Properties.Resources.LeftVolume;
            btnRightVolume.ToolTip = Properties.Resources.RightVolume;
            btnGlobalMarker.ToolTip = Properties.Resources.AddGlobalMarker;
            btnStartExercise.Header = Properties.Resources.StartExercise;
            btnStopExercise.Header = Properties.Resources.StopExercise;
            btnContinue.Header = Properties.Resources.Continue;
            txtSelectVersion.Text = Properties.Resources.SelectVersion + OutlineHelper.ReplacePath(3947);
            btnConfirmVersion.Header = Properties.Resources.OK;
            txtSourceRetrieving.Text = Properties.Resources.RetrievingWaveform + OutlineHelper.ReplacePath(1677);
            txtStudentRetrieving.Text = Properties.Resources.RetrievingWaveform + OutlineHelper.ReplacePath(1677);
            markerContextMenu.GetMenuItem(OutlineHelper.ReplacePath(3956)).Header = Properties.Resources.Delete;
            btnShowFeedback.ToolTip = Properties.Resources.FeedbackWindow;
            feedbackSidebar.InitializeResources();
        }
        /// <summary>
        /// Must run before any track is loaded: Close, AssignPlayers, ApplyVolumes and the
        /// MixChannels callback all use these players. The flag chooses VideoPlayerFFMPEG or
        /// VideoPlayerWPF for both video players.
        /// </summary>
        public void InitializePlayers(bool useFFME = false)
        {
            sourceAudioPlayer = new AudioPlayer
            {
                StereoBehaviour = MixChannels ? VolumeSampleProvider.MixingMode.mixchannels : VolumeSampleProvider.MixingMode.mixtoleft
                
            };
            sourceAudioPlayer.Stopped += sourceAudioPlayer_Stopped;
            studentAudioPlayer = new AudioPlayer
            {
                StereoBehaviour = MixChannels ? VolumeSampleProvider.MixingMode.mixchannels : VolumeSampleProvider.MixingMode.mixtoright,
            };
            studentAudioPlayer.Stopped += studentAudioPlayer_Stopped;

            CreateSourceVideoPlayer(useFFME);
            CreateStudentVideoPlayer(useFFME);
        }
        private void CreateSourceVideoPlayer(bool useFFME)
        {
            sourceVideoPlayer = useFFME ? new VideoPlayerFFMPEG() : (IVideoPlayer)new VideoPlayerWPF();
            sourceVideoPlayer.SetContainer(videoCanvas.SourceContainer);
            sourceVideoPlayer.Name = OutlineHelper.ReplacePath(4005);
            // Balance -1 sends the source fully left, matching the mixtoleft setting of the audio
            // player.
            sourceVideoPlayer.Balance = MixChannels ? 0f : -1f;
            if (sourceVideoPlayer is VideoPlayerDS)
                ((VideoPlayerDS)sourceVideoPlayer).MixChannels = true;
            // MediaOpened finishes a source load: duration, waveforms, pausing and enabling the
            // buttons. Only the source player's SizeChanged drives OnVideoResize.
            sourceVideoPlayer.MediaOpened += sourceVideoPlayer_MediaOpened;
            sourceVideoPlayer.MediaEnded += sourceVideoPlayer_MediaEnded;
            sourceVideoPlayer.VideoFailed += sourceVideoPlayer_VideoFailed;
            sourceVideoPlayer.SizeChanged += sourceVideoPlayer_SizeChanged;
        }
        private void CreateStudentVideoPlayer(bool useFFME)
        {
            studentVideoPlayer = useFFME ? new VideoPlayerFFMPEG() : (IVideoPlayer)new VideoPlayerWPF();
            studentVideoPlayer.SetContainer(videoCanvas.StudentContainer);
            studentVideoPlayer.Name = OutlineHelper.ReplacePath(4030);
            studentVideoPlayer.Balance = MixChannels ? 0f : 1f;
            if (studentVideoPlayer is VideoPlayerDS)
                ((VideoPlayerDS)studentVideoPlayer).MixChannels = true;
            studentVideoPlayer.MediaOpened += studentVideoPlayer_MediaOpened;
            studentVideoPlayer.MediaEnded += studentVideoPlayer_MediaEnded;
            studentVideoPlayer.VideoFailed += studentVideoPlayer_VideoFailed;
        }
        public void SetParent(Window parent)
        {
            parentWindow = parent;
        }
        public void InitializeLayout(VideoOverlayPosition layout, bool showSourceOnMainWindow)
        {
            videoCanvas.SetLayout(layout, showSourceOnMainWindow);
        }
        /// <summary>
        /// Each player is reset to centre balance and full volume before closing. Any exception is
        /// logged, and closed is still set, so Dispose does not call Close again.
        /// </summary>
        public void Close()
        {
            try
            {
                playbackTimer.Stop();
                sourceVideoPlayer.Balance = 0f;
                sourceVideoPlayer.Volume = 1.0f;
                sourceVideoPlayer.Close();
                studentVideoPlayer.Balance = 0f;
                studentVideoPlayer.Volume = 1.0f;
                studentVideoPlayer.Close();
                sourceAudioPlayer.Close();
                studentAudioPlayer.Close();
                audioRecorder?.StopRecording();
                audioRecorder?.StopMonitoring();
                videoRecorder?.StopRecording();
                videoRecorder?.StopMonitoring();
                sourceContourExtractor.Abort();
                studentContourExtractor.Abort();
            }
            catch (Exception e)
            {
                LoggerService.Logger.Log(Category.MEDIA, e, OutlineHelper.ReplacePath(3679), true);
            }
            closed = true;
        }
        /// <summary>
        /// Resets both players' sources, blanks both time texts and hides the grid. Clearing
        /// sourceLoaded makes the next InitializeMediaFile that shows a student side set the source
        /// file again.
        /// </summary>
        public void Hide()
        {
            sourcePlayer?.SetSource(OutlineHelper.ReplacePath(3683));
            studentPlayer?.SetSource(OutlineHelper.ReplacePath(3701));
            txtPosition.Text = OutlineHelper.ReplacePath(3737);
            txtDuration.Text = OutlineHelper.ReplacePath(3737);
            mainGrid.Visibility = Visibility.Hidden;
            sourceLoaded = false;
        }
        /// <summary>
        /// Zero hides the whole player. Any other position only resets the student side and hides
        /// its track row and volume button.
        /// </summary>
        public void HideFor(int studentPosition)
        {
            if (studentPosition == 0)
            {
                Hide();
                return;
            }

            studentPlayer?.SetSource(OutlineHelper.ReplacePath(3701));
            UpdateStudentTrackVisibility(false);
        }
        public void Dispose()
        {
            if (!closed)
                Close();
            audioRecorder?.StopMonitoring();
            videoRecorder?.Dispose();
        }
        private void mainGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseVolumePopups();
        }
        private void CloseVolumePopups()
        {
            btnLeftVolume.IsChecked = false;
            btnRightVolume.IsChecked = false;
        }
        private void UpdateStudentTrackVisibility(bool showStudent)
        {
            // Even when showStudent is false, the student track row stays visible while recording
            // is supported.
            studentTrack.Visibility = showStudent ? Visibility.Visible : RecordingSupported == true ? Visibility.Visible : Visibility.Hidden;
            btnRightVolume.Visibility = showStudent ? Visibility.Visible : Visibility.Hidden;
        }
        /// <summary>
        /// VideoPlayerFFMPEG players are closed before the canvas is reparented. Afterwards they
        /// are recreated for the new container with their saved file and the current canvas size.
        /// Other player types move with the canvas unchanged. BeginInit and EndInit wrap the
        /// change.
        /// </summary>
        private void MoveVideoCanvas(Decorator container)
        {
            BeginInit();
            string sourceMediaFile = "";
            string studentMediaFile = "";
            if (sourcePlayer is VideoPlayerFFMPEG || studentPlayer is VideoPlayerFFMPEG)
            {
                // Only with VideoPlayerFFMPEG: playback is stopped and rewound to zero, because
                // these players are rebuilt below.
                playbackTimer.Stop();
                SetPosition(0);
                sourcePlayStatus = PlayStatus.notplaying;
                studentPlayStatus = PlayStatus.notplaying;
                UpdatePlayPauseButton();
            }
            if (sourcePlayer is VideoPlayerFFMPEG)
            {
                sourceMediaFile = sourcePlayer.CurrentMediafile;
                ((VideoPlayerFFMPEG)sourcePlayer).Close();
            }
            if (studentPlayer is VideoPlayerFFMPEG)
            {
                studentMediaFile = studentPlayer.CurrentMediafile;
                ((VideoPlayerFFMPEG)studentPlayer).Close();
            }
            if (currentVideoContainer != null)
            {
                // A WPF element can have only one logical parent. The canvas must be detached from
                // its old decorator before it can become the Child of another.
                if (currentVideoContainer.Child == videoCanvas)
                    currentVideoContainer.Child = null;
            }
            currentVideoContainer = container;
            currentVideoContainer.Child = videoCanvas;
            if (sourcePlayer is VideoPlayerFFMPEG)
            {
                CreateSourceVideoPlayer(true);
                ((VideoPlayerFFMPEG)sourceVideoPlayer).SetLimits(videoCanvas.ActualWidth, videoCanvas.ActualHeight);
                sourceVideoPlayer.SetSource(sourceMediaFile);
                sourcePlayer = sourceVideoPlayer;
            }
            if (studentPlayer is VideoPlayerFFMPEG)
            {
                CreateStudentVideoPlayer(true);
                ((VideoPlayerFFMPEG)studentVideoPlayer).SetLimits(videoCanvas.ActualWidth, videoCanvas.ActualHeight);
                studentVideoPlayer.SetSource(studentMediaFile);
                studentPlayer = studentVideoPlayer;
            }
            EndInit();
        }
        /// <summary>
        /// Saves the current timeline position as the playback anchor and notes which video
        /// containers are visible. The MediaOpened handlers of those players then re-seek and
        /// resume or pause instead of reinitializing. externalVideoContainer is then what
        /// DesktopData reports.
        /// </summary>
        public void MoveVideoTo(Decorator container)
        {
            videoMoveTicks = DateTime.Now.Ticks;
            playbackStartPosition = currentPosition;
            playbackStartTime = DateTime.Now;
            resetPlaybackClock = true;
            restoreSourcePosition = (videoCanvas.SourceContainer.Visibility == Visibility.Visible);
            restoreStudentPosition = (videoCanvas.StudentContainer.Visibility == Visibility.Visible);
            MoveVideoCanvas(container);
            externalVideoContainer = container;
            videoMovedOut = true;
        }
        /// <summary>
        /// Mirror of MoveVideoTo that returns the canvas to the XAML host and clears the external
        /// container.
        /// </summary>
        public void RestoreVideoDisplay()
        {
            videoMoveTicks = DateTime.Now.Ticks;
            playbackStartPosition = currentPosition;
            playbackStartTime = DateTime.Now;
            resetPlaybackClock = true;
            restoreSourcePosition = (videoCanvas.SourceContainer.Visibility == Visibility.Visible);
            restoreStudentPosition = (videoCanvas.StudentContainer.Visibility == Visibility.Visible);
            MoveVideoCanvas(defaultVideoContainer);
            videoMovedOut = false;
            externalVideoContainer = null;
        }
        /// <summary>
        /// Debounce: each size change within one second of a canvas move restarts the 500 ms timer,
        /// so OnVideoResize fires once, 500 ms after the last change.
        /// </summary>
        private void sourceVideoPlayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if ((DateTime.Now.Ticks - videoMoveTicks) < TimeSpan.TicksPerSecond)
            {
                resizeTimer.Stop();
                resizeTimer.Start();
            }
        }
        private void resizeTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            resizeTimer.Stop();
            OnVideoResize?.Invoke(this, EventArgs.Empty);
        }
        private void videoCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the decoding limits of VideoPlayerFFMPEG players equal to the canvas size.
            if (sourcePlayer is VideoPlayerFFMPEG)
                ((VideoPlayerFFMPEG)sourcePlayer).SetLimits(e.NewSize.Width, e.NewSize.Height);
            if (studentPlayer is VideoPlayerFFMPEG)
                ((VideoPlayerFFMPEG)studentPlayer).SetLimits(e.NewSize.Width, e.NewSize.Height);
        }
        /// <summary>
        /// The first recording of the project becomes the source file. An empty Recordings list
        /// throws here.
        /// </summary>
        public void InitializeProject(MediaProject project)
        {
            this.project = project;
            Initialize(project.Metadata, project.Recordings[0].RecordingFile);
        }
        /// <summary>
        /// Stops playback, resets both sources and blocks the UI thread for 500 ms before switching
        /// metadata. Metadata is stored before mediaType is read, because AssignPlayers depends on
        /// it. An effective type of none hides the control. sourceLoaded is cleared so the next
        /// InitializeMediaFile loads srcfile.
        /// </summary>
        public void Initialize(RecordingMetadata metadata, string srcfile)
        {
            StopPlayback();
            sourcePlayer?.SetSource(OutlineHelper.ReplacePath(3683));
            studentPlayer?.SetSource(OutlineHelper.ReplacePath(3701));
            Thread.Sleep(500);
            isStudentTrack = false;
            this.metadata = metadata;
            if (mediaType == RecordingMetadata.RecordingMediaType.none)
            {
                Hide();
                return;
            }
            sourceFile = srcfile;
            AssignPlayers();
            sourceWaveform.Visibility = Visibility.Hidden;
            studentWaveform.Visibility = Visibility.Hidden;
            mainGrid.Visibility = Visibility.Visible;
            UpdateStartExerciseButton();
            sourceLoaded = false;
        }
        /// <summary>
        /// An index outside Recordings stops and hides the player. Otherwise the recording's file,
        /// its position and the slices from its version metadata are passed to InitializeMediaFile.
        /// </summary>
        public void InitializePlayback(int fileIndex, bool changingTrack)
        {
            if (project != null)
            {
                if ((fileIndex < 0) || (fileIndex >= project.Recordings.Count))
                {
                    StopPlayback();
                    Hide();
                    return;
                }
                InitializeMediaFile(project.Recordings[fileIndex].RecordingFile, project.Recordings[fileIndex].Position, changingTrack, project.Recordings[fileIndex].VersionMetaData?.Slices);
            }
        }
        /// <summary>
        /// Central loader. Both button groups stay disabled until the source duration is known.
        /// That happens either in this method (audio source or source already loaded) or in
        /// sourceVideoPlayer_MediaOpened when a video source was just set.
        /// </summary>
        public void InitializeMediaFile(string mediaFile, int studentOrVersion, bool changingTrack = false, List<RecordingSlice> slices = null)
        {
            closed = false;
            bool sourceSet = false;
            playbackButtons.IsEnabled = false;
            exerciseButtons.IsEnabled = false;
            // The play state is captured before anything stops, so a track change during playback
            // can be told apart from a fresh load.
            if (changingTrack && (sourcePlayStatus == PlayStatus.playing || studentPlayStatus == PlayStatus.playing))
                previousPlayStatus = PlayStatus.playing;
            else
                previousPlayStatus = PlayStatus.notplaying;
            // Missing file: only the student side is hidden, or the whole player at position 0.
            // For SourceAudioStudentVideo with a student position, the controls move to row 0
            // because no video remains.
            if (!File.Exists(mediaFile))
            {
                previousPlayStatus = PlayStatus.notplaying;
                StopPlayback();
                HideFor(studentOrVersion);
                if (studentOrVersion > 0)
                {
                    if (mediaType == RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo)
                        playerControls.SetValue(Grid.RowProperty, 0);
                }
                return;
            }
            if (!changingTrack)
                StopPlayback();
            mainGrid.Visibility = Visibility.Visible;
            studentWaveform.Clear();
            studentWaveform.SegmentMode = metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive;
            // showedStudent and previousMediaType are read before studentPosition changes, because
            // mediaType and supportsVideoRecording depend on it. A changed effective type re-runs
            // AssignPlayers.
            bool showedStudent = isStudentTrack || supportsVideoRecording;
            var previousMediaType = mediaType;
            studentPosition = studentOrVersion;
            isStudentTrack = studentOrVersion > 0;
            bool showStudent = isStudentTrack || supportsVideoRecording;
            bool videotypeChanged = previousMediaType != mediaType;
            if (videotypeChanged)
                AssignPlayers();
            videoCanvas.UpdateContainerVisibility(mediaType, showStudent);
            playerControls.SetValue(Grid.RowProperty, ContainsVideo ? 1 : 0);
            // In Common.Global.IsIQL mode, a non-student file with exactly one slice supplies an
            // offset and a length instead of slices. Example: a slice with StartTime 2000 and
            // Duration 30000 gives sourceOffset 2000 and sourceLengthOverride 30000, so the source
            // starts 2 s into the timeline.
            if (Common.Global.IsIQL)
            {
                if (isStudentTrack)
                    recordingSlices = slices ?? new List<RecordingSlice>();
                else
                {
                    recordingSlices = new List<RecordingSlice>();
                    sourceOffset = (slices?.Count ?? 0) == 1 ? slices[0].StartTime : 0;
                    sourceLengthOverride = (slices?.Count ?? 0) == 1 ? slices[0].Duration : 0;
                }
            }
            else
                recordingSlices = slices ?? new List<RecordingSlice>();

            // When a student side is going to be shown and the source is not loaded yet,
            // sourceFile goes into the source player first. sourceDuration is zeroed until
            // InitializeDuration reads it.
            if (!sourceLoaded && showStudent)
            {
                sourceDuration = 0;
                if (!string.IsNullOrEmpty(sourceFile))
                    sourcePlayer?.SetSource(sourceFile);
                sourceWaveform.Visibility = Visibility.Visible;
                studentWaveform.Visibility = Visibility.Visible;
                sourceSet = true;
                sourceLoaded = true;
            }
            switch (mediaType)
            {
                case RecordingMetadata.RecordingMediaType.SourceAudioStudentAudio:
                case RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo:
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio:
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo:
                    UpdateStudentTrackVisibility(showStudent);
                    break;
            }
            // A student file goes to the student player. Otherwise mediaFile itself becomes the
            // source, unless a source is already loaded, and the student player is reset.
            if (isStudentTrack)
                studentPlayer?.SetSource(mediaFile);
            else
            {
                if (!sourceLoaded)
                {
                    sourceDuration = 0;
                    sourcePlayer?.SetSource(mediaFile);
                    sourceSet = true;
                    sourceLoaded = true;
                }
                studentPlayer?.SetSource(OutlineHelper.ReplacePath(3701));
            }
            // ContainsVideo depends on the effective type and, for SourceAudioStudentVideo, on
            // whether the student side is shown. Listeners are told when either changes.
            if (videotypeChanged || (mediaType == RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo && (showStudent != showedStudent)))
                ContainsVideoChanged?.Invoke(this, EventArgs.Empty);
            if (!changingTrack)
                ApplyVolumes();
            // The source video player is only reinitialized on a fresh load, not on a track
            // change.
            if (sourcePlayer == sourceVideoPlayer && !changingTrack)
                sourceVideoPlayer.Initialize();
            if (isStudentTrack && studentPlayer == studentVideoPlayer)
                studentVideoPlayer.Initialize();
            studentPlayStatus = PlayStatus.notplaying;
            // On a track change with playback stopped, the players are seeked to the saved
            // timeline anchor so the new student track lines up.
            if (changingTrack && isStudentTrack && previousPlayStatus != PlayStatus.playing)
                SetPosition(playbackStartPosition);
            forceSourceSync = (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive) && sourcePlayStatus == PlayStatus.playing;
            // When a video source was just set, the remaining setup waits for
            // sourceVideoPlayer_MediaOpened. Otherwise the duration is read now, and the position
            // is reset to zero only if a source was set by this call.
            if (sourcePlayer == sourceVideoPlayer && sourceSet)
                sourceVideoPlayer.Stop();
            else
            {
                InitializeDuration(sourceSet);
                playbackButtons.IsEnabled = true;
                exerciseButtons.IsEnabled = true;
            }
            // Both waveforms are reloaded on every call, from saved contour files or by background
            // extraction.
            if (!string.IsNullOrEmpty(sourceFile))
                LoadSourceWaveform(sourceFile);
            if (isStudentTrack)
                LoadStudentWaveform(mediaFile);
            // The segment marker button is shown only when source markers are supported and the
            // interpreting type is consecutive.
            btnSegmentMarker.Visibility = SourceMarkersSupported && metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Maps the effective media type to concrete audio or video players. For none, the previous
        /// player references are kept.
        /// </summary>
        private void AssignPlayers()
        {
            videoCanvas.Initialize(mediaType);
            switch (mediaType)
            {
                case RecordingMetadata.RecordingMediaType.SingleAudio:
                    sourcePlayer = sourceAudioPlayer;
                    studentPlayer = null;
                    break;
                case RecordingMetadata.RecordingMediaType.SingleVideo:
                    sourcePlayer = sourceVideoPlayer;
                    studentPlayer = null;
                    break;
                case RecordingMetadata.RecordingMediaType.SourceAudioStudentAudio:
                    sourcePlayer = sourceAudioPlayer;
                    studentPlayer = studentAudioPlayer;
                    break;
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio:
                    sourcePlayer = sourceVideoPlayer;
                    studentPlayer = studentAudioPlayer;
                    break;
                case RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo:
                    sourcePlayer = sourceAudioPlayer;
                    studentPlayer = studentVideoPlayer;
                    break;
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo:
                    sourcePlayer = sourceVideoPlayer;
                    studentPlayer = studentVideoPlayer;
                    break;
                default:
                    break;
            }
            if (sourcePlayer is VideoPlayerFFMPEG)
                ((VideoPlayerFFMPEG)sourcePlayer).SetLimits(videoCanvas.ActualWidth, videoCanvas.ActualHeight);
            if (studentPlayer is VideoPlayerFFMPEG)
                ((VideoPlayerFFMPEG)studentPlayer).SetLimits(videoCanvas.ActualWidth, videoCanvas.ActualHeight);
            playerControls.SetValue(Grid.RowProperty, ContainsVideo ? 1 : 0);
        }
        /// <summary>
        /// A playing source goes through Stop, which also rewinds and ends any exercise, followed
        /// by a 200 ms sleep. Otherwise only the timer is halted and the source is marked not
        /// playing.
        /// </summary>
        private void StopPlayback()
        {
            if (sourcePlayStatus == PlayStatus.playing)
            {
                Stop();
                Thread.Sleep(200);
                return;
            }
            playbackTimer.Stop();
            sourcePlayStatus = PlayStatus.notplaying;
            UpdatePlayPauseButton();
        }
        private void UpdatePlayPauseButton()
        {
            // The button shows the pause state when either player is playing, and the play state
            // otherwise.
            if (sourcePlayStatus == PlayStatus.playing || studentPlayStatus == PlayStatus.playing)
            {
                btnPlayPause.ToolTip = Properties.Resources.Pause;
                btnPlayPause.Content = ((char)0xe034).ToString();
            }
            else
            {
                btnPlayPause.ToolTip = Properties.Resources.Play;
                btnPlayPause.Content = ((char)0xe037).ToString();
            }
        }
        private void UpdateStartExerciseButton()
        {
            // Consecutive and simultaneous exercises get different start icons and button styles.
            btnStartExercise.Icon = (metadata?.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive ? (char) 0xE037 : (char) 0xE061).ToString();
            btnStartExercise.ButtonStyle = ((metadata?.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive ? FindResource(OutlineHelper.ReplacePath(4094)) : FindResource(OutlineHelper.ReplacePath(4057))) as Style);
        }
        private void UpdateContinueButton()
        {
            // Continue is visible only during an ongoing consecutive exercise. With no segments it
            // only waits for the button lock. With segments it also needs the source paused at a
            // segment or a recording in progress. During playback it offers starting or continuing
            // recording, depending on recordingStarted; during recording it offers continuing
            // playback.
            if (metadata?.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive && exerciseOngoing) 
            {
                btnContinue.Visibility = Visibility.Visible;
                btnContinue.IsEnabled = metadata?.SegmentList.Count == 0 ? !buttonLockTimer.IsEnabled : !buttonLockTimer.IsEnabled && (sourcePlayStatus == PlayStatus.inpause || ExerciseStatus == ExerciseStatus.started_recording);
                btnContinue.Header = (ExerciseStatus == ExerciseStatus.started_playback ? recordingStarted ? Properties.Resources.ContinueRecording : Properties.Resources.StartRecording : Properties.Resources.ContinuePlayback);
                btnContinue.Icon = (ExerciseStatus == ExerciseStatus.started_playback ? (char)0xe061 : (char)0xe037).ToString();
                btnContinue.ButtonStyle = FindResource(ExerciseStatus == ExerciseStatus.started_playback ? OutlineHelper.ReplacePath(4057) : OutlineHelper.ReplacePath(4094)) as Style;
                return;
            }
            btnContinue.Visibility = Visibility.Collapsed;
        }
        private void btnPlayPause_Click(object sender, RoutedEventArgs e)
        {
            if (sourcePlayStatus == PlayStatus.playing || studentPlayStatus == PlayStatus.playing)
                Pause();
            else
                Play();
            CloseVolumePopups();
        }
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            Stop();
            CloseVolumePopups();
        }
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // The current time comes from the progress bar width ratio, not from currentPosition.
            // Example: total 60000 with 300 of 600 px filled gives 30000. The target is the latest
            // dot more than the margin before that point, or zero if there is none. While playing,
            // the 500 ms margin makes a press just after passing a dot go to the dot before it.
            if (!exerciseOngoing)
            {
                int current = (int)(GetTotalDuration() * progressCurrent.ActualWidth / progressTotal.ActualWidth);
                int target = 0;
                int margin = sourcePlayStatus == PlayStatus.playing || studentPlayStatus == PlayStatus.playing ? 500 : 5;
                foreach (int dotPosition in GetDotPositions().AsEnumerable().Reverse())
                {
                    if (dotPosition < current - margin)
                    {
                        target = dotPosition;
                        break;
                    }
                }
                SetPosition(target);
                CloseVolumePopups();
            }
        }
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to the first dot more than 5 ms ahead of the bar position, or to the end of
            // the timeline when there is none.
            if (!exerciseOngoing)
            {
                int current = (int)(GetTotalDuration() * progressCurrent.ActualWidth / progressTotal.ActualWidth);
                int target = GetTotalDuration();
                foreach (int dotPosition in GetDotPositions())
                {
                    if (dotPosition > current + 5)
                    {
                        target = dotPosition;
                        break;
                    }
                }
                SetPosition(target);
                CloseVolumePopups();
            }
        }

        /// <summary>
        /// Ignored while either waveform extraction is running. Segments already behind the source
        /// position are marked recorded, so they do not trigger a pause. Simultaneous mode opens a
        /// slice at the source position and records at once. Consecutive mode only plays, and
        /// recording begins later through Continue or a reached segment.
        /// </summary>
        private void btnStartExercise_Click(object sender, RoutedEventArgs e)
        {
            if (sourceContourExtractor.IsBusy || studentContourExtractor.IsBusy)
                return;
            btnStopExercise.IsEnabled = false;
            buttonLockTimer.Start();
            recordingStarted = false;
            if (!exerciseOngoing)
            {
                metadata.SegmentList.ForEach(MarkSegmentRecorded);
                switch (metadata.TypeOfInterpreting)
                {
                    case RecordingMetadata.InterpretingType.Simultaneous:
                        recordingSlices.Add(new RecordingSlice(sourcePlayer.Position, 0));
                        Play();
                        StartRecording();
                        break;

                    case RecordingMetadata.InterpretingType.Consecutive:
                        Play();
                        SetExerciseMode(ExerciseStatus.started_playback);
                        break;
                }
                btnStartExercise.Visibility = Visibility.Collapsed;
                btnStopExercise.Visibility = Visibility.Visible;
                playbackButtons.Visibility = Visibility.Collapsed;
            }
            CloseVolumePopups();
        }
        private void btnStopExercise_Click(object sender, RoutedEventArgs e)
        {
            StopExercise();
        }
        /// <summary>
        /// Restarts the one-second button lock, then switches between recording and playback.
        /// </summary>
        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            buttonLockTimer.Start();
            ToggleRecording();
        }
        private void buttonLockTimer_Tick(object sender, EventArgs e)
        {
            buttonLockTimer.Stop();
            btnStopExercise.IsEnabled = true;
            UpdateContinueButton();
        }
        private void btnGlobalMarker_Click(object sender, RoutedEventArgs e)
        {
            if (!exerciseOngoing)
                AddGlobalMarker();
        }
        private void btnSegmentMarker_Click(object sender, RoutedEventArgs e)
        {
            if (!exerciseOngoing)
                AddSegment();
        }
        /// <summary>
        /// Each shortcut acts only through a button that is visible, and for Record, Stop and the
        /// marker keys also enabled. It calls the click handler with null arguments, which none of
        /// these handlers read.
        /// </summary>
        public void OnShortcutKey(ShortcutKey shortcutKey)
        {
            switch (shortcutKey)
            {
                case ShortcutKey.PlayPause:
                    if (btnPlayPause.IsVisible)
                    {
                        btnPlayPause_Click(null, null);
                        return;
                    }
                    break;
                case ShortcutKey.Record:
                    if (btnContinue.IsVisible && btnContinue.IsEnabled)
                    {
                        btnContinue_Click(null, null);
                        return;
                    }
                    if (btnStartExercise.IsVisible)
                    {
                        btnStartExercise_Click(null, null);
                        return;
                    }
                    break;
                case ShortcutKey.Stop:
                    if (btnStopExercise.IsVisible && btnStopExercise.IsEnabled)
                    {
                        btnStopExercise_Click(null, null);
                        return;
                    }
                    if (btnStop.IsVisible && btnStop.IsEnabled)
                    {
                        btnStop_Click(null, null);
                        return;
                    }
                    break;
                case ShortcutKey.NextMarker:
                    if (btnNext.IsEnabled)
                    {
                        btnNext_Click(null, null);
                        return;
                    }
                    break;
                case ShortcutKey.PreviousMarker:
                    if (btnPrev.IsEnabled)
                    {
                        btnPrev_Click(null, null);
                        return;
                    }
                    break;
                case ShortcutKey.Enter:
                    if (btnConfirmVersion.IsVisible)
                    {
                        btnConfirmVersion_Click(null, null);
                        return;
                    }
                    break;
                default:
                    return;
            }
        }
        /// <summary>
        /// Dot times are recovered from the dots' left margins through GetDotPosition and sorted
        /// ascending, for previous/next navigation.
        /// </summary>
        private List<int> GetDotPositions()
        {
            List<int> positions = new List<int>();
            positions.AddRange(markerDots.Select(GetDotPosition));
            positions.Sort();
            return positions;
        }
        /// <summary>
        /// The players are not started here. Both are marked not playing and the timer starts; the
        /// next tick seeks each active player to the anchored position and starts it.
        /// </summary>
        public void Play()
        {
            sourcePlayStatus = PlayStatus.notplaying;
            studentPlayStatus = PlayStatus.notplaying;
            playbackStartPosition = currentPosition;
            playbackStartTime = DateTime.Now;
            resetPlaybackClock = true;
            playbackTimer.Start();
            UpdatePlayPauseButton();
        }
        /// <summary>
        /// The student player is paused only when a student track is loaded. The anchor is moved to
        /// the current position, so Play resumes from here.
        /// </summary>
        public void Pause()
        {
            sourcePlayer?.Pause();
            if (isStudentTrack)
                studentPlayer?.Pause();

            playbackTimer.Stop();
            sourcePlayStatus = PlayStatus.inpause;
            studentPlayStatus = PlayStatus.inpause;
            playbackStartPosition = currentPosition;
            resetPlaybackClock = true;
            UpdatePlayPauseButton();
        }
        /// <summary>
        /// Rewinds everything to zero and then ends any ongoing exercise. StopExercise does nothing
        /// when no exercise is running.
        /// </summary>
        public void Stop()
        {
            playbackTimer.Stop();
            sourcePlayer?.Stop();
            if (isStudentTrack)
                studentPlayer?.Stop();

            SetPosition(0);
            sourcePlayStatus = PlayStatus.notplaying;
            studentPlayStatus = PlayStatus.notplaying;
            UpdatePlayPauseButton();

            StopExercise();
        }
        /// <summary>
        /// Stops only the recorders that are currently monitoring.
        /// </summary>
        public void StopMonitoring()
        {
            if (videoRecorder?.State == VideoRecorder.RecordingState.Monitoring)
                videoRecorder.StopMonitoring();

            if (audioRecorder?.RecordState == AudioRecorder.RecordingState.Monitoring)
                audioRecorder.StopMonitoring();
        }
        public void StopExercise()
        {
            // wasRecording is read before the status changes. The status is set to finished first,
            // so the nested Stop in consecutive mode sees no exercise running and its own
            // StopExercise call returns early.
            bool wasRecording = ExerciseStatus == ExerciseStatus.started_recording;
            if (exerciseOngoing)
            {
                ExerciseStatus = ExerciseStatus.finished;
                // The conversion and processing flags are set only when a recording really
                // started. Without them, WaitForConversion returns at once.
                convertingAudio = currentRecorder is AudioRecorder && recordingStarted;
                processingVideo = currentRecorder is VideoRecorder && recordingStarted;
                if (processingVideo)
                {
                    vuMeter.Visibility = Visibility.Collapsed;
                    txtProcessingVideo.Visibility = Visibility.Visible;
                    ProcessingVideoRecording?.Invoke(this, true);
                }
                currentRecorder?.StopRecording();
                if (recordAudioForVideo)
                    audioRecorder.StopRecordingForVideo();
                audioRecorder?.StopWaveformGeneration();

                // If no recording started, the start button comes back. Otherwise the whole
                // exercise button area is hidden until InitializeRecordingSupport shows it again.
                if (!recordingStarted)
                {
                    btnStartExercise.Visibility = Visibility.Visible;
                    btnStopExercise.Visibility = Visibility.Collapsed;
                }
                else
                    exerciseButtons.Visibility = Visibility.Collapsed;

                playbackButtons.Visibility = Visibility.Visible;
                // Simultaneous mode pauses and keeps the position. Consecutive mode closes the
                // open slice and then rewinds through Stop.
                switch (metadata.TypeOfInterpreting)
                {
                    case RecordingMetadata.InterpretingType.Simultaneous:
                        Pause();
                        break;

                    case RecordingMetadata.InterpretingType.Consecutive:
                        FinishRecordingSlice(wasRecording);
                        Stop();
                        break;
                }
            }
            CloseVolumePopups();
        }
        public void ArmVideoRecorder()
        {
            // Starts webcam monitoring when a video recorder exists.
            videoRecorder?.BeginMonitoring();
        }
        public void InitializeRecordingSupport()
        {
            // Audio monitoring is stopped first. It is restarted below only when recording is
            // enabled.
            audioRecorder?.StopMonitoring();
            if (RecordingSupported == true)
            {
                exerciseButtons.Visibility = Visibility.Visible;
                btnStartExercise.Visibility = Visibility.Visible;
                btnStopExercise.Visibility = Visibility.Collapsed;
                vuMeter.Visibility = Visibility.Visible;
                studentWaveform.Visibility = Visibility.Visible;
                // A VideoPlayerFFMPEG holding the student container is closed before the video
                // recorder is given that container. The else branch recreates the player when
                // recording is switched off.
                if (studentVideoPlayer is VideoPlayerFFMPEG && (studentVideoPlayer.Container == videoCanvas.StudentContainer))
                {
                    studentVideoPlayer.Close();
                    studentPlayerClosedForRecording = true;
                }
                videoRecorder?.SetContainer(videoCanvas.StudentContainer);
                // The recorder is chosen by effective media type. Video monitoring starts only
                // when WebcamIsFree allows it. Audio monitoring always runs, which keeps the VU
                // meter fed.
                switch (mediaType)
                {
                    case RecordingMetadata.RecordingMediaType.SingleAudio:
                    case RecordingMetadata.RecordingMediaType.SourceAudioStudentAudio:
                    case RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio:
                        currentRecorder = audioRecorder;
                        break;

                    case RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo:
                    case RecordingMetadata.RecordingMediaType.SingleVideo:
                    case RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo:
                        currentRecorder = videoRecorder;
                        videoRecorder?.SetContext(videoCanvas, true);
                        if (WebcamIsFree())
                            videoRecorder?.BeginMonitoring();
                        break;
                }
                audioRecorder?.BeginMonitoring();
            }
            else
            {
                if (studentPlayerClosedForRecording)
                {
                    studentPlayerClosedForRecording = false;
                    CreateStudentVideoPlayer(true);
                    ((VideoPlayerFFMPEG)studentVideoPlayer).SetLimits(videoCanvas.ActualWidth, videoCanvas.ActualHeight);
                    studentPlayer = studentVideoPlayer;
                }
                exerciseButtons.Visibility = Visibility.Collapsed;
                vuMeter.Visibility = Visibility.Collapsed;
                // Without recording, both video containers are marked as holding content and the
                // student player gets its container back.
                videoCanvas.MainContainerIsEmpty = false;
                videoCanvas.OverlayContainerIsEmpty = false;
                studentVideoPlayer?.SetContainer(videoCanvas.StudentContainer);
            }
            playbackButtons.Visibility = Visibility.Visible;
            playerControls.SetValue(Grid.RowProperty, ContainsVideo ? 1 : 0);
        }
        /// <summary>
        /// The first call creates the recorders from config and wires their events. Later calls
        /// reconfigure them in place, stopping monitoring around Configure and restarting it (video
        /// through RequestMonitoring). Either recorder can be null when config creates none, so
        /// callers use null-conditional calls.
        /// </summary>
        public void InitializeRecorders(MediaConfig config)
        {
            if (audioRecorder == null)
            {
                audioRecorder = config.CreateAudioRecorder();
                if (audioRecorder != null)
                {
                    audioRecorder.OnPeakLevel += AudioRecorder_OnPeakLevel;
                    audioRecorder.OnContourChanged += AudioRecorder_OnContourChanged;
                    audioRecorder.OnContourRefreshNeeded += AudioRecorder_OnContourRefreshNeeded;
                    audioRecorder.RecordingStarted += currentRecorder_RecordingStarted;
                    audioRecorder.RecordingStopped += audioRecorder_RecordingStopped;
                    audioRecorder.Mp3Converted += audioRecorder_Mp3Converted;
                }
            }
            else
            {
                bool wasMonitoring = audioRecorder.RecordState == AudioRecorder.RecordingState.Monitoring;
                if (wasMonitoring)
                    audioRecorder.StopMonitoring();
                audioRecorder.Configure(config);
                if (wasMonitoring)
                    audioRecorder.BeginMonitoring();
            }
            if (videoRecorder == null)
            {
                videoRecorder = config.CreateVideoRecorder(false);
                if (videoRecorder != null)
                {
                    videoRecorder.RecordingStarted += currentRecorder_RecordingStarted;
                    videoRecorder.RecordingStopped += videoRecorder_RecordingStopped;
                    videoRecorder.Mp4Processed += videoRecorder_Mp4Processed;
                    videoRecorder.CapturingInterrupted += videoRecorder_CapturingInterrupted;
                }
            }
            else
            {
                bool wasMonitoring = videoRecorder.State == VideoRecorder.RecordingState.Monitoring;
                if (wasMonitoring)
                    videoRecorder.StopMonitoring();
                videoRecorder.Configure(config);
                if (wasMonitoring)
                    videoRecorder.RequestMonitoring();
            }
        }
        private void StartRecording()
        {
            // Without a project there is no place to store the file, so nothing starts and
            // recordingStarted stays false.
            if (project == null)
                return;
            recordingStarted = true;
            string extension = OutlineHelper.ReplacePath(721);
            // Student-video types record with Common.Global.VideoExtension. All others use the
            // default extension.
            if (mediaType == RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo || mediaType == RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo)
                extension = Common.Global.VideoExtension;
            // The file name is formatted from the project location, the current time and the
            // extension.
            string recordingPath = string.Format(OutlineHelper.ReplacePath(4129), project.FileLocation, DateTime.Now, extension);
            if (currentRecorder != null)
                currentRecorder.RecordingPath = recordingPath;
            bool studentVideo = mediaType == RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo || mediaType == RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo;
            // Consecutive and student-video recordings start now, and their slice start is fixed
            // when RecordingStarted arrives. When a video recording also runs the audio recorder,
            // its path is the video path with the audio extension.
            if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive || studentVideo)
            {
                recordAudioForVideo = currentRecorder is VideoRecorder && (videoRecorder.UseMediaFoundation || videoRecorder.NoCamImageFallbackActive) && audioRecorder != null;
                awaitingRecordingStart = true;
                currentRecorder?.StartRecording();
                if (recordAudioForVideo)
                {
                    audioRecorder.RecordingPath = recordingPath.Replace(Common.Global.VideoExtension, OutlineHelper.ReplacePath(721));
                    audioRecorder.StartRecording();
                }
            }
            else
            {
                // Simultaneous audio: the slice added by btnStartExercise_Click gets the current
                // source position, and the recorder start is delayed by RecordingDelay
                // milliseconds through the one-shot timer.
                recordAudioForVideo = false;
                recordingSlices[recordingSlices.Count - 1].StartTime = sourcePlayer.Position;
                recordingDelayTimer.Interval = RecordingDelay;
                recordingDelayTimer.Start();
            }
            ExerciseStatus = ExerciseStatus.started_recording;
        }
        private void recordingDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer fires on a pool thread. Dispatcher.Invoke runs StartDelayedRecording on
            // the UI thread and blocks the timer thread until it finishes.
            Dispatcher.Invoke((Action) StartDelayedRecording);
        }
        /// <summary>
        /// Blocks the calling thread, polling every 600 ms up to 1000 times (at most 10 minutes),
        /// until video processing and audio conversion both finish. Returns false if the count runs
        /// out.
        /// </summary>
        public bool WaitForConversion()
        {
            int remaining = 1000;
            while ((processingVideo || convertingAudio) && remaining > 0)
            {
                --remaining;
                Thread.Sleep(600);
            }
            return remaining > 0;
        }
        /// <summary>
        /// Polls every 100 ms for up to 100 s, on the UI thread when called from
        /// OnRecordingStopped.
        /// </summary>
        private void WaitForMp3Conversion()
        {
            for (int remaining = 1000; remaining > 0 && convertingAudio; --remaining)
                Thread.Sleep(100);
        }
        private void SetExerciseMode(ExerciseStatus mode)
        {
            // Only consecutive mode changes anything here. Returning to playback from recording
            // closes the last slice with the wall-clock time since recordingSliceStart. Entering
            // recording opens a zero-length slice at the current source position and starts the
            // ticking timer.
            consecutiveRecordingTimer.Stop();
            if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive)
            {
                if (mode == ExerciseStatus.started_playback)
                {
                    if (ExerciseStatus == ExerciseStatus.started_recording)
                        recordingSlices[recordingSlices.Count - 1].Duration = (int)DateTime.Now.Subtract(recordingSliceStart).TotalMilliseconds;
                }
                else if (mode == ExerciseStatus.started_recording)
                {
                    recordingSlices.Add(new RecordingSlice(sourcePlayer.Position, 0));
                    consecutiveRecordingTimer.Start();
                    recordingSliceStart = DateTime.Now;
                }
                ExerciseStatus = mode;
            }
        }
        private void ToggleRecording(bool force = false)
        {
            // From recording: the recorder, any parallel audio recording and the waveform are
            // paused, and Play resumes the timeline from where it stopped.
            if (exerciseStatus == ExerciseStatus.started_recording)
            {
                currentRecorder?.PauseRecording();
                if (recordAudioForVideo)
                    audioRecorder?.PauseRecording();
                audioRecorder?.PauseWaveformGeneration();
                Play();
                SetExerciseMode(ExerciseStatus.started_playback);
            }
            else
            {
                // Into recording, only when more than 1000 ms of timeline remain or when forced at
                // the source end. Example: total 60000 at timeline 59500 leaves 500, so the press
                // is ignored. The first time this calls StartRecording, later times continue.
                // Pause freezes the source while the student speaks.
                int totalDuration = GetTotalDuration();
                int timelinePosition = ToTimelinePosition(sourcePlayer.Position);
                if (force || totalDuration - timelinePosition > 1000)
                {
                    if (recordingStarted)
                    {
                        currentRecorder?.ContinueRecording();
                        if (recordAudioForVideo)
                            audioRecorder?.ContinueRecording();
                        audioRecorder?.ContinueWaveformGeneration(totalDuration, timelinePosition);
                    }
                    else
                        StartRecording();
                    Pause();
                    SetExerciseMode(ExerciseStatus.started_recording);
                }
            }
        }
        private void FinishRecordingSlice(bool wasRecording)
        {
            // The open slice gets its wall-clock length only when the exercise ended while
            // recording.
            consecutiveRecordingTimer.Stop();

            if (wasRecording)
                recordingSlices[recordingSlices.Count - 1].Duration = (int)DateTime.Now.Subtract(recordingSliceStart).TotalMilliseconds;
        }
        private void currentRecorder_RecordingStarted(object sender, RecordingEventArgs args)
        {
            // Both recorders share this handler. Only the first event after StartRecording armed
            // the flag is handled.
            if (!awaitingRecordingStart)
                return;
            awaitingRecordingStart = false;
            // The slice start is fixed on the UI thread, and only then is recordingSliceStart
            // reset, so consecutive slice time is counted from the real recorder start.
            Dispatcher.Invoke((Action)OnRecordingActuallyStarted);
            recordingSliceStart = DateTime.Now;
        }
        private void audioRecorder_RecordingStopped(object sender, RecordingEventArgs args)
        {
            // BeginInvoke queues the work on the UI thread without blocking the recorder's thread.
            Dispatcher.BeginInvoke(new Action(() => { OnRecordingStopped(args.FileName, args.Duration, true); }));
        }
        private void videoRecorder_RecordingStopped(object sender, RecordingEventArgs args)
        {
            Dispatcher.BeginInvoke(new Action(() => { OnRecordingStopped(args.FileName, args.Duration, false); }));
        }
        private void OnRecordingStopped(string fileName, int duration, bool isAudio)
        {
            // In simultaneous mode, the recorder's own duration replaces the tick-based length of
            // the last slice.
            if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Simultaneous)
            {
                if (recordingSlices.Count > 0)
                    recordingSlices[recordingSlices.Count - 1].Duration = duration;
            }
            if (audioRecorder?.RecordingContour != null)
            {
                audioRecorder.RecordingContour.Save(fileName, false);
            }
            // After an audio recording, monitoring restarts and the UI thread waits for MP3
            // conversion before RecordingStopped is raised.
            if (isAudio)
            {
                audioRecorder?.BeginMonitoring();
                WaitForMp3Conversion();
            }

            RecordingStopped?.Invoke(fileName, recordingSlices);
            ExerciseStatus = ExerciseStatus.finished;
            SetPosition(0);
        }
        private void AudioRecorder_OnPeakLevel(object sender, float level)
        {
            // The peak level is multiplied by 100 for InputLevel and the meter.
            InputLevel = level * 100;
            vuMeter.Value = (int)InputLevel;
        }
        private void AudioRecorder_OnContourChanged(object sender, WaveformContour contour)
        {
            // While recording grows the student waveform, blank space is inserted into the source
            // contour at the current position. In consecutive mode this always happens, sized to
            // the total duration. In simultaneous mode it happens only once the timeline has
            // passed the source end.
            if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive)
            {
                int totalDuration = GetTotalDuration();
                sourceWaveform.Contour.InsertBlank(currentPosition, totalDuration);
            }
            else if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Simultaneous)
            {
                if (currentPosition > sourcePlayer.Duration)
                    sourceWaveform.Contour.InsertBlank(currentPosition, sourceDuration);
            }
        }
        private void AudioRecorder_OnContourRefreshNeeded(object sender, WaveformContour contour)
        {
            // The source waveform and markers are redrawn under the same conditions that insert
            // blanks, because the total duration has grown.
            ShowStudentWaveform(contour);
            if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive || metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Simultaneous && currentPosition > sourcePlayer.Duration)
            {
                ShowSourceWaveform(sourceWaveform.Contour, false);
                RepositionMarkers();
            }
        }
        private void audioRecorder_Mp3Converted(object sender, EventArgs e)
        {
            convertingAudio = false;
        }
        /// <summary>
        /// ProcessingVideoRecording(false) is raised on the thread that raised Mp4Processed. The
        /// label is then hidden on the UI thread through Dispatcher.Invoke.
        /// </summary>
        private void videoRecorder_Mp4Processed(object sender, EventArgs e)
        {
            processingVideo = false;
            ProcessingVideoRecording?.Invoke(this, false);
            Dispatcher.Invoke((Action)HideProcessingVideo);
        }
        private void videoRecorder_CapturingInterrupted(object sender, EventArgs e)
        {
            // Shows a modal warning with only an OK button over parentWindow.
            ZalrorenMessageBox.Show(parentWindow, OutlineHelper.ReplacePath(4164), OutlineHelper.ReplacePath(4584), ZalrorenMessageBoxButton.OK, ZalrorenMessageBoxImage.Warning, 320.0);
        }
        private void playbackTimer_Tick(object sender, EventArgs e)
        {
            // Consecutive playback alternates between source and student slices. Every other type
            // plays them side by side, and that flag controls clock correction and the open
            // slice's running length.
            bool notAccompaniment = metadata.TypeOfInterpreting != RecordingMetadata.InterpretingType.Consecutive;
            if (resetPlaybackClock)
            {
                resetPlaybackClock = false;
                playbackStartTime = DateTime.Now;
                clockCorrection = 0;
            }
            // Example: anchor 10000, 2500 ms elapsed, no correction, gives timeline 12500.
            int position = playbackStartPosition + (int)DateTime.Now.Subtract(playbackStartTime).TotalMilliseconds - clockCorrection;
            if (sourceDuration > 0)
                UpdateProgressBar(position);
            UpdatePositionText(position);
            int sourcePosition = position;
            int studentTrackPosition = -1;
            bool sourceActive = false;
            bool studentActive = false;
            GetPlayerPositions(position, out sourceActive, out studentActive, out sourcePosition, out studentTrackPosition);
            // Playback stops when neither side is active and no exercise runs. The position >=
            // sourceOffset condition keeps the lead-in before a late-starting source from ending
            // playback.
            if (!sourceActive && !studentActive && (!exerciseOngoing && position >= sourceOffset))
            {
                Stop();
            }
            else
            {
                if (sourcePlayer != null)
                {
                    if (sourceActive)
                    {
                        // Drift over 200 ms: forceSourceSync seeks the player. Otherwise, in
                        // non-consecutive mode, when the counter already equals MaxSyncCorrections
                        // (the fifth detection), the clock is shifted to follow the player.
                        // Example: computed 20000 with the player at 19600 gives clockCorrection
                        // 400, so the next tick reads 400 ms lower.
                        if (sourcePlayStatus == PlayStatus.playing && Math.Abs(sourcePlayer.Position - sourcePosition) > 200)
                        {
                            if (forceSourceSync)
                                sourcePlayer.Position = sourcePosition;
                            else if (notAccompaniment && sourceDriftCount == MaxSyncCorrections)
                                clockCorrection = sourcePosition - sourcePlayer.Position;
                            ++sourceDriftCount;
                        }
                        // A stopped or paused source starts only once the timeline reaches
                        // sourceOffset. It is seeked first and its drift count restarts.
                        if (sourcePlayStatus != PlayStatus.playing && position >= sourceOffset)
                        {
                            sourceDriftCount = 0;
                            sourcePlayer.Position = sourcePosition;
                            sourcePlayer.Play();
                            sourcePlayStatus = PlayStatus.playing;
                            UpdatePlayPauseButton();
                        }
                        else if (!notAccompaniment && exerciseOngoing && RecordingSupported == true)
                        {
                            // During a consecutive exercise with recording enabled, reaching the
                            // first unrecorded segment (within SegmentTolerance) marks it
                            // recorded. It then either pauses and waits for Continue, or switches
                            // straight to recording.
                            Segment segment = metadata.SegmentList.FirstOrDefault(s => !s.Recorded);
                            if (segment != null && sourcePlayer.Position > segment.Position - SegmentTolerance)
                            {
                                segment.Recorded = true;
                                if (metadata.PauseOnSegments)
                                {
                                    Pause();
                                    UpdateContinueButton();
                                }
                                else
                                    ToggleRecording();
                            }
                        }
                    }
                    else
                    {
                        // An inactive source (during a consecutive student slice, or past the
                        // source end) is held at its computed position and paused. A simultaneous
                        // exercise past the source end keeps the waveform moving and refreshes the
                        // growing total duration.
                        if (sourcePlayer.Position != sourcePosition)
                            sourcePlayer.Position = sourcePosition;
                        if (exerciseOngoing)
                        {
                            if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Simultaneous)
                            {
                                if (sourcePlayStatus == PlayStatus.playing)
                                    audioRecorder?.UpdateWaveformGeneration(true);
                                UpdateDurationText();
                            }
                        }
                        if (sourcePlayStatus == PlayStatus.playing)
                        {
                            sourcePlayer.Pause();
                            sourcePlayStatus = PlayStatus.inpause;
                            UpdatePlayPauseButton();
                        }
                    }
                }
                // The student player follows the timeline only outside exercises, because during
                // an exercise the student side is being recorded.
                if (studentPlayer != null && !exerciseOngoing)
                {
                    if (studentActive)
                    {
                        if (studentPlayStatus == PlayStatus.playing && Math.Abs(studentPlayer.Position - studentTrackPosition) > 200)
                        {
                            // Student drift is corrected by seeking, in non-consecutive mode only,
                            // when the counter stands at 5.
                            if (notAccompaniment && studentDriftCount == 5)
                                studentPlayer.Position = studentTrackPosition;
                            studentDriftCount++;
                        }
                        if (studentPlayStatus != PlayStatus.playing)
                        {
                            studentDriftCount = 0;
                            // A stopped student player is seeked, started and seeked again at the
                            // same track position.
                            studentPlayer.Position = studentTrackPosition;
                            studentPlayer.Play();
                            studentPlayer.Position = studentTrackPosition;
                            studentPlayStatus = PlayStatus.playing;
                            UpdatePlayPauseButton();
                        }
                    }
                    else
                    {
                        if (studentPlayer.Position != studentTrackPosition)
                            studentPlayer.Position = studentTrackPosition;
                        if (studentPlayStatus == PlayStatus.playing)
                        {
                            studentPlayer.Pause();
                            studentPlayStatus = PlayStatus.inpause;
                            UpdatePlayPauseButton();
                        }
                    }
                }
                // When consecutive playback runs out with neither side active, the source is moved
                // to its end and recording is forced, skipping the 1000 ms check. Continue is
                // disabled because no playback is left to continue.
                if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive)
                {
                    if (ExerciseStatus == ExerciseStatus.started_playback && sourcePlayer != null && currentRecorder != null && !sourceActive && !studentActive)
                    {
                        sourcePlayer.Position = sourcePlayer.Duration;
                        ToggleRecording(true);
                        btnContinue.IsEnabled = false;
                    }
                }
                // In non-consecutive exercises the last slice grows with the timeline. Its length
                // is the position minus its StartTime.
                if (exerciseOngoing && notAccompaniment && recordingSlices.Count > 0)
                    recordingSlices[recordingSlices.Count - 1].Duration = position - recordingSlices[recordingSlices.Count - 1].StartTime;
            }
        }
        /// <summary>
        /// Consecutive only: adds the durations of slices that start more than SegmentTolerance
        /// before the source position, because recorded material is inserted into the timeline
        /// there. Slices must be in start order. Example with slices (10000, 5000) and (20000,
        /// 3000): source 25000 maps to 33000, while source 10030 stays 10030 because 10050 is not
        /// below it.
        /// </summary>
        private int ToTimelinePosition(int sourcePosition)
        {
            int result = sourcePosition;
            if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive)
            {
                int index = 0;
                while (index < recordingSlices.Count && recordingSlices[index].StartTime + SegmentTolerance < sourcePosition)
                {
                    result += recordingSlices[index].Duration;
                    ++index;
                }
            }
            return result;
        }
        /// <summary>
        /// Maps a position inside the concatenated student recording to the timeline. With slices
        /// (10000, 5000) and (20000, 3000), recording 6000 falls in the second slice (5000 to 8000)
        /// and maps to ToTimelinePosition(20000) + 1000 = 26000. At a shared boundary the later
        /// slice wins.
        /// </summary>
        private int FromRecordingPosition(int recordingPosition)
        {
            int result = recordingPosition;
            int sliceStart = 0;
            for (int index = 0; index < recordingSlices.Count; ++index)
            {
                if (recordingPosition >= sliceStart && recordingPosition <= sliceStart + recordingSlices[index].Duration)
                    result = ToTimelinePosition(recordingSlices[index].StartTime) + (recordingPosition - sliceStart);
                sliceStart += recordingSlices[index].Duration;
            }
            return result;
        }
        /// <summary>
        /// A total of zero leaves the bar at zero width. Unchanged widths are not reassigned.
        /// </summary>
        private void UpdateProgressBar(int position)
        {
            double width = 0.0;
            double totalDuration = GetTotalDuration();
            if (totalDuration > 0.0)
                width = (double)position / totalDuration * progressTotal.ActualWidth;
            if (progressCurrent.Width == width)
                return;
            progressCurrent.Width = width;
        }
        private void UpdatePositionText(int position)
        {
            currentPosition = position;
            string positionTime = Utils.ToTimeString(position);
            if (txtPosition.Text == positionTime)
                return;
            txtPosition.Text = positionTime;
        }
        private void consecutiveRecordingTimer_Tick(object sender, EventArgs e)
        {
            // While recording a consecutive slice, the timeline is the mapped source position plus
            // the growing slice length. Example: an earlier slice (10000, 5000) and the current
            // slice at 20000 after 2000 ms gives 25000 + 2000 = 27000.
            if (sourcePlayer != null && (sourceDuration > 0 && ExerciseStatus == ExerciseStatus.started_recording))
            {
                RecordingSlice recordingSlice = recordingSlices[recordingSlices.Count - 1];
                recordingSlice.Duration = (int)DateTime.Now.Subtract(recordingSliceStart).TotalMilliseconds;
                UpdatePositionText(ToTimelinePosition(sourcePlayer.Position) + recordingSlice.Duration);
                UpdateProgressBar(currentPosition);
                UpdateDurationText();
            }
        }
        /// <summary>
        /// Defaults: source active at the position minus sourceOffset, student inactive at -1. At
        /// or past the total duration, both are inactive at zero. A negative position keeps the
        /// defaults.
        /// </summary>
        private void GetPlayerPositions(int position, out bool sourceActive, out bool studentActive, out int sourcePosition, out int studentTrackPosition)
        {
            sourceActive = true;
            studentActive = false;
            sourcePosition = position - sourceOffset;
            studentTrackPosition = -1;
            if (position >= GetTotalDuration())
            {
                sourceActive = false;
                studentActive = false;
                sourcePosition = 0;
                studentTrackPosition = 0;
            }
            else
            {
                if (recordingSlices != null && position >= 0)
                {
                    int sliceStart = 0;
                    int recordedDuration = 0;
                    // Consecutive: slice i starts on the timeline at StartTime plus all earlier
                    // recorded time. Before it, the source plays. Inside it, the source is held at
                    // StartTime and the student plays. Example with slices (10000, 5000) and
                    // (20000, 3000): timeline 26000 is inside slice 2 (25000 to 28000), so the
                    // student is at 6000 and the source at 20000. Timeline 30000 puts the source
                    // at 22000.
                    if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive)
                    {
                        for (int index = 0; index < recordingSlices.Count; ++index)
                        {
                            sliceStart = recordingSlices[index].StartTime + recordedDuration;
                            if (position < sliceStart)
                            {
                                sourceActive = true;
                                studentActive = false;
                                studentTrackPosition = recordedDuration;
                                sourcePosition = position - recordedDuration;
                                break;
                            }
                            if (position < sliceStart + recordingSlices[index].Duration)
                            {
                                sourceActive = false;
                                studentActive = true;
                                studentTrackPosition = position - recordingSlices[index].StartTime;
                                sourcePosition = recordingSlices[index].StartTime;
                                break;
                            }
                            recordedDuration += recordingSlices[index].Duration;
                            if (index == recordingSlices.Count - 1)
                            {
                                studentActive = false;
                                studentTrackPosition = recordedDuration;
                                sourcePosition = position - recordedDuration;
                            }
                        }
                    }
                    else
                    {
                        // Side by side: the source is active until its length after the offset and
                        // is capped at its end. The student plays inside any slice, at the offset
                        // within that slice plus all earlier slice lengths. Example with slices
                        // (5000, 10000) and (30000, 4000): timeline 31000 gives student 1000 +
                        // 10000 = 11000.
                        sourcePosition = Math.Min(position - sourceOffset, sourceDuration);
                        sourceActive = position - sourceOffset < sourceDuration;
                        for (int index = 0; index < recordingSlices.Count; ++index)
                        {
                            if (position >= recordingSlices[index].StartTime && position <= recordingSlices[index].StartTime + recordingSlices[index].Duration)
                            {
                                studentTrackPosition = position - recordingSlices[index].StartTime;
                                for (int previous = 0; previous < index; ++previous)
                                    studentTrackPosition += recordingSlices[previous].Duration;
                                studentActive = true;
                                break;
                            }
                        }
                    }
                }
            }
        }
        private void SeekToFraction(double fraction)
        {
            // Example: fraction 0.25 of a total of 80000 seeks to 20000.
            int position = (int)(fraction * GetTotalDuration());
            SetPosition(position);
        }
        /// <summary>
        /// Seeks both players to their mapped positions, moves the anchor and restarts the clock on
        /// the next tick. It also resets both drift counters and refreshes the bar and text. The
        /// student player is touched only with a student track loaded.
        /// </summary>
        private void SetPosition(int position)
        {
            int sourcePosition = position;
            int studentTrackPosition = -1;
            bool sourceActive = false;
            bool studentActive = false;
            GetPlayerPositions(position, out sourceActive, out studentActive, out sourcePosition, out studentTrackPosition);
            if (sourcePlayer != null)
                sourcePlayer.Position = sourcePosition;
            if (isStudentTrack && studentPlayer != null)
                studentPlayer.Position = studentTrackPosition;
            playbackStartPosition = position;
            playbackStartTime = DateTime.Now;
            resetPlaybackClock = true;
            UpdateProgressBar(playbackStartPosition);
            UpdatePositionText(playbackStartPosition);
            sourceDriftCount = 0;
            studentDriftCount = 0;
            // When feedback is supported, a feedback marker at exactly this position is selected;
            // otherwise the selection is cleared.
            if (ShowFeedbackSupported == true)
                SelectFeedbackAt(position);
        }
        /// <summary>
        /// Zero while the source length is unknown. Consecutive timelines add the offset and every
        /// slice length to the source length, because slices are inserted. Other types take the
        /// later of the source end and the latest slice end. Examples: source 60000 with slices of
        /// 5000 and 3000 gives 68000 consecutive; slice (55000, 8000) gives 63000 simultaneous.
        /// </summary>
        private int GetTotalDuration()
        {
            int total = sourceDuration;
            if (sourceDuration > 0)
            {
                total += sourceOffset;
                if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive)
                {
                    for (int index = 0; index < recordingSlices.Count; ++index)
                        total += recordingSlices[index].Duration;
                }
                else
                {
                    for (int index = 0; index < recordingSlices.Count; ++index)
                    {
                        if (recordingSlices[index].StartTime + recordingSlices[index].Duration > total)
                            total = recordingSlices[index].StartTime + recordingSlices[index].Duration;
                    }
                }
            }
            return total;
        }
        private void Waveform_Clicked(double fraction)
        {
            if (exerciseOngoing)
                return;
            SeekToFraction(fraction);
        }
        private void progressMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (exerciseOngoing)
                return;
            var grid = (Grid)sender;
            // The click's x-fraction of the grid width becomes a timeline fraction.
            double fraction = e.GetPosition(grid).X / grid.ActualWidth;
            SeekToFraction(fraction);
        }
        private void dot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MarkerBase tag = (MarkerBase)((Ellipse)sender).Tag;
            // Segments and global markers store source positions, which are converted to the
            // timeline. Student markers already store timeline positions. Marking the event
            // handled stops it from bubbling further.
            bool onSourceTimeline = tag is Segment || tag is Marker && ((Marker)tag).StudentPosition == 0;
            SetPosition(onSourceTimeline ? ToTimelinePosition(tag.Position) : tag.Position);
            e.Handled = true;
        }
        private void InitializeDuration(bool resetPosition = true)
        {
            // The duration is read before markers, segments and feedback are laid out, because
            // they are positioned as fractions of it.
            sourceDuration = sourcePlayer?.Duration ?? 0;
            if (sourceLengthOverride > 0)
            {
                if (sourceLengthOverride != sourceDuration)
                    sourceDuration = sourceLengthOverride;
            }
            txtDuration.Text = Utils.ToTimeString(GetTotalDuration());
            if (resetPosition)
                SetPosition(0);
            UpdateMarkers();
            UpdateSegments();
            UpdateFeedbackList();
            // A student track without slices gets one slice covering the whole source at its
            // offset.
            if (isStudentTrack && recordingSlices.Count == 0)
                recordingSlices.Add(new RecordingSlice(sourceOffset, sourceDuration));
        }
        private void UpdateDurationText()
        {
            txtDuration.Text = Utils.ToTimeString(GetTotalDuration());
        }
        private void sourceAudioPlayer_Stopped(object sender, EventArgs e)
        {
        }
        private void studentAudioPlayer_Stopped(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs when a source video finishes opening. After a canvas move it only re-seeks, using
        /// the timeline anchor minus sourceOffset, and resumes or pauses. Otherwise it completes
        /// InitializeMediaFile: it reads the duration, rewinds, redraws both waveforms and leaves
        /// the player paused.
        /// </summary>
        private void sourceVideoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            ApplyVolumes();
            if (restoreSourcePosition)
            {
                restoreSourcePosition = false;
                sourceVideoPlayer.Position = playbackStartPosition - sourceOffset;
                if (sourcePlayStatus == PlayStatus.playing)
                    sourceVideoPlayer.Play();
                else
                    sourceVideoPlayer.Pause();
            }
            else
            {
                InitializeDuration(true);
                ShowSourceWaveform(sourceWaveform.Contour);
                ShowStudentWaveform(studentWaveform.Contour);
                sourceVideoPlayer.Pause();
                sourcePlayStatus = PlayStatus.notplaying;
                UpdatePlayPauseButton();
            }
            // The buttons disabled in InitializeMediaFile are re-enabled on both paths.
            playbackButtons.IsEnabled = true;
            exerciseButtons.IsEnabled = true;
        }
        /// <summary>
        /// Logs the failure with the file name and re-enables the buttons so the control stays
        /// usable.
        /// </summary>
        private void sourceVideoPlayer_VideoFailed(Exception exception)
        {
            if (restoreSourcePosition)
                restoreSourcePosition = false;
            LoggerService.Logger.Log(Category.MEDIA, exception, OutlineHelper.ReplacePath(3773) + sourceVideoPlayer.CurrentMediafile, true);
            sourceVideoPlayer.Volume -= 0.1f;
            sourceVideoPlayer.Volume += 0.1f;
            playbackButtons.IsEnabled = true;
            exerciseButtons.IsEnabled = true;
        }
        private void sourceVideoPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Reloads the same file and plays then pauses it, leaving the player paused with media
            // loaded instead of ended.
            sourceVideoPlayer.SetSource(sourceVideoPlayer.CurrentMediafile);
            sourceVideoPlayer.Play();
            sourceVideoPlayer.Pause();
        }
        /// <summary>
        /// After a canvas move, re-seeks to the anchor and matches the source's play state. After a
        /// normal load, it leaves seeking to the running timer if playback was active at the track
        /// change, and otherwise seeks everything to the anchor.
        /// </summary>
        private void studentVideoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            ApplyVolumes();
            if (restoreStudentPosition)
            {
                restoreStudentPosition = false;
                studentVideoPlayer.Position = playbackStartPosition;
                if (sourcePlayStatus == PlayStatus.playing)
                    studentVideoPlayer.Play();
                else
                    studentVideoPlayer.Pause();
            }
            else
            {
                if (previousPlayStatus == PlayStatus.playing)
                    return;
                SetPosition(playbackStartPosition);
            }
        }
        private void studentVideoPlayer_VideoFailed(Exception exception)
        {
            if (restoreStudentPosition)
                restoreStudentPosition = false;
            LoggerService.Logger.Log(Category.MEDIA, exception, OutlineHelper.ReplacePath(3773) + studentVideoPlayer.CurrentMediafile, true);
            studentVideoPlayer.Volume -= 0.1f;
            studentVideoPlayer.Volume += 0.1f;
        }
        private void studentVideoPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            studentVideoPlayer.SetSource(studentVideoPlayer.CurrentMediafile);
            studentVideoPlayer.Play();
            studentVideoPlayer.Pause();
        }
        /// <summary>
        /// The two volume popups cannot be open together: checking one unchecks the other.
        /// </summary>
        private void btnLeftVolume_Checked(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            leftVolume.Visibility = Visibility.Visible;
            btnRightVolume.IsChecked = false;
        }
        private void btnLeftVolume_Unchecked(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            leftVolume.Visibility = Visibility.Hidden;
        }
        private void btnRightVolume_Checked(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            rightVolume.Visibility = Visibility.Visible;
            btnLeftVolume.IsChecked = false;
        }
        private void btnRightVolume_Unchecked(object sender, RoutedEventArgs e)
        {
            if (initializing)
                return;
            rightVolume.Visibility = Visibility.Hidden;
        }
        private void LeftVolume_VolumeChanged(int volume)
        {
            // Slider values from 0 to 100 become player volumes from 0 to 1. The left slider
            // drives the source and the right slider drives the student.
            if (sourcePlayer == null)
                return;
            sourcePlayer.Volume = volume / 100f;
        }
        private void RightVolume_VolumeChanged(int volume)
        {
            if (studentPlayer == null)
                return;
            studentPlayer.Volume = volume / 100f;
        }
        /// <summary>
        /// Reapplies both sliders after a load or reopen, plus the MixChannels balance for video
        /// players.
        /// </summary>
        private void ApplyVolumes()
        {
            if (sourcePlayer != null)
            {
                sourcePlayer.Volume = leftVolume.Volume / 100f;
                if (sourcePlayer == sourceVideoPlayer)
                    sourcePlayer.Balance = MixChannels ? 0f : -1f;
            }
            if (studentPlayer == null)
                return;
            studentPlayer.Volume = rightVolume.Volume / 100f;
            if (studentPlayer == studentVideoPlayer)
                studentPlayer.Balance = MixChannels ? 0f : 1f;
        }
        private void LoadSourceWaveform(string mediaFile)
        {
            // Looks for a saved contour file next to the media file. The path must contain a dot,
            // or Substring throws. If the file exists, a running extraction is aborted and
            // flagged, and its left contour is shown. A load error falls back to extraction.
            string path = mediaFile.Substring(0, mediaFile.LastIndexOf('.')) + OutlineHelper.ReplacePath(1429);
            silenceInserted = false;
            bool loaded = false;
            if (File.Exists(path))
            {
                if (sourceContourExtractor.IsBusy)
                {
                    sourceExtractionAborted = true;
                    sourceContourExtractor.Abort();
                }
                try
                {
                    var waveformContour = new WaveformContour(AudioMetadata.Load(path).LeftContour);
                    ShowSourceWaveform(waveformContour);
                    loaded = true;
                }
                catch
                {
                }
            }
            if (!loaded)
            {
                int startTime = 0;
                // In Common.Global.IsIQL mode, a version with exactly one slice makes extraction
                // start at that slice's StartTime.
                if (Common.Global.IsIQL)
                {
                    var version = RecordingVersion.Load(mediaFile);
                    if (version.Slices.Count == 1)
                        startTime = version.Slices[0].StartTime;
                }
                txtSourceRetrieving.Visibility = Visibility.Visible;
                sourceWaveform.Visibility = Visibility.Hidden;
                sourceContourExtractor.RunAsync(mediaFile, ContourExtractor.EnumTrack.left, startTime);
            }
        }
        private void LoadStudentWaveform(string mediaFile)
        {
            // Same scheme as the source but for the right contour. The version file is read on
            // every fallback, whatever the mode.
            string path = mediaFile.Substring(0, mediaFile.LastIndexOf('.')) + OutlineHelper.ReplacePath(1429);
            bool loaded = false;
            if (File.Exists(path))
            {
                if (studentContourExtractor.IsBusy)
                {
                    studentExtractionAborted = true;
                    studentContourExtractor.Abort();
                }
                try
                {
                    var waveformContour = new WaveformContour(AudioMetadata.Load(path).RightContour);
                    ShowStudentWaveform(waveformContour);
                    loaded = true;
                }
                catch
                {
                }
            }
            if (!loaded)
            {
                int startTime = 0;
                var version = RecordingVersion.Load(mediaFile);
                if (version.Slices.Count == 1)
                    startTime = version.Slices[0].StartTime;
                txtStudentRetrieving.Visibility = Visibility.Visible;
                studentWaveform.Visibility = Visibility.Hidden;
                studentContourExtractor.RunAsync(mediaFile, ContourExtractor.EnumTrack.right, startTime);
            }
        }
        private void ContourExtractor_ExtractionOngoing(ContourExtractor.ContourInfo info)
        {
            // Both extractors share this handler, and the track tells them apart. Partial source
            // contours are shown without silence insertion, so silence is only added to the
            // finished one.
            switch (info.Track)
            {
                case ContourExtractor.EnumTrack.left:
                    if (sourceExtractionAborted)
                        break;
                    ShowSourceWaveform(info.LeftContour, false);
                    break;
                case ContourExtractor.EnumTrack.right:
                    if (studentExtractionAborted)
                        break;
                    ShowStudentWaveform(info.RightContour);
                    break;
            }
        }
        private void ContourExtractor_ExtractionFinished(ContourExtractor.ContourInfo info)
        {
            // A finished, non-aborted extraction is drawn with silence insertion. An aborted one
            // only clears its flag, so the next extraction is shown.
            switch (info.Track)
            {
                case ContourExtractor.EnumTrack.left:
                    if (sourceExtractionAborted)
                    {
                        sourceExtractionAborted = false;
                        break;
                    }
                    ShowSourceWaveform(info.LeftContour);
                    break;
                case ContourExtractor.EnumTrack.right:
                    if (studentExtractionAborted)
                    {
                        studentExtractionAborted = false;
                        break;
                    }
                    ShowStudentWaveform(info.RightContour);
                    break;
            }
        }
        /// <summary>
        /// Silence goes in at most once and only when the total duration is known. Consecutive
        /// contours get silent gaps at each slice, matching the inserted recordings.
        /// </summary>
        private void ShowSourceWaveform(WaveformContour contour, bool insertSilence = true)
        {
            sourceWaveform.ClearRectangles();
            if ((contour != null && insertSilence && (!silenceInserted && GetTotalDuration() > 0)))
            {
                silenceInserted = true;
                if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive)
                    contour.InsertSilentSlices(GetTotalDuration(), recordingSlices);
                else
                {
                    // A late-starting source is marked with a rectangle from its offset. Silence
                    // is added after the source end, up to the latest slice end. Example: source
                    // 60000 with no offset and a slice ending at 63000 gives InsertSilence(60000,
                    // 3000, 63000).
                    if (sourceOffset > 0)
                    {
                        ShowSliceRectangles(sourceWaveform,
                            new List<RecordingSlice> { new RecordingSlice(sourceOffset, sourceDuration) });
                    }

                    // The slice ending last past the source end sizes the padding.
                    RecordingSlice lastSlice = recordingSlices.Where(EndsAfterSource).OrderBy(s => s.StartTime + s.Duration).LastOrDefault();
                    if (lastSlice != null)
                        contour.InsertSilence(sourceDuration + sourceOffset, lastSlice.StartTime + lastSlice.Duration - sourceDuration - sourceOffset, GetTotalDuration());
                }
            }

            sourceWaveform.Initialize(contour);
            txtSourceRetrieving.Visibility = Visibility.Collapsed;
            sourceWaveform.Visibility = Visibility.Visible;
        }
        private void ShowStudentWaveform(WaveformContour contour)
        {
            // Rectangles mark recorded slices, but only when there is a contour, at least one
            // slice and a known total.
            if (contour != null && recordingSlices.Count > 0)
            {
                if (GetTotalDuration() > 0)
                    ShowSliceRectangles(studentWaveform, recordingSlices);
            }
            studentWaveform.Initialize(contour);
            txtStudentRetrieving.Visibility = Visibility.Collapsed;
            studentWaveform.Visibility = Visibility.Visible;
        }
        private void AddSliceRectangle(WaveFormVisual waveform, RecordingSlice slice)
        {
            if (slice == null)
                return;
            // Returns fractions of the total duration. Example: slice (20000, 3000) after (10000,
            // 5000) with total 68000 spans 25000/68000 to 28000/68000, about 0.368 to 0.412.
            waveform.AddRectangle((double)ToTimelinePosition(slice.StartTime) / GetTotalDuration(), (double)(ToTimelinePosition(slice.StartTime) + slice.Duration) / GetTotalDuration());
        }
        private void ShowSliceRectangles(WaveFormVisual waveform, List<RecordingSlice> slices)
        {
            waveform.ClearRectangles();
            // Zero-length slices, such as a freshly opened one, get no rectangle.
            foreach (RecordingSlice slice in slices.Where(s => s.Duration > 0))
                AddSliceRectangle(waveform, slice);
        }
        public void InterpretingTypeChanged()
        {
            // Re-evaluates the segment button and segment layout after the interpreting type
            // changes.
            btnSegmentMarker.Visibility = SourceMarkersSupported && metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive ? Visibility.Visible : Visibility.Collapsed;
            UpdateSegments();
        }
        private void progressTotal_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width changes matter. Nothing is laid out until the width, the source length
            // and a player are all available.
            if (!e.WidthChanged)
                return;
            if (progressTotal.ActualWidth <= 0.0 || sourceDuration <= 0 || sourcePlayer == null)
                return;
            UpdateProgressBar(currentPosition);
            // A deferred marker build is done once the width is known. Otherwise existing controls
            // are only moved.
            if (markersPending)
            {
                markersPending = false;
                UpdateMarkers();
                UpdateSegments();
            }
            else
                RepositionMarkers();
        }
        private void RepositionMarkers()
        {
            // Every child of markersGrid is treated as a MarkerControl and every child of
            // segmentsGrid as a SegmentControl, as UpdateMarkers and UpdateSegments build them.
            foreach (MarkerControl markerControl in markersGrid.Children)
                PositionMarker(markerControl);
            foreach (SegmentControl segmentControl in segmentsGrid.Children)
                PositionSegment(segmentControl);
            foreach (UIElement child in dotsGrid.Children)
            {
                Ellipse dot = child as Ellipse;
                if (dot != null)
                    PositionDot(dot);
            }
        }
        private void PositionMarker(MarkerControl markerControl)
        {
            Marker marker = markerControl.Marker;
            bool isGlobal = marker.StudentPosition == 0;
            double totalWidth = progressTotal.ActualWidth;
            int position;
            // Global markers hold source positions and are mapped to the timeline. Student markers
            // are already on it. Example: width 600, position 30000, total 60000 gives left 300 -
            // 8 = 292. The top margin puts global markers in an upper row and student markers in a
            // lower one.
            if (!isGlobal)
                position = marker.Position;
            else
                position = this.ToTimelinePosition(marker.Position);
            double left = totalWidth * position / this.GetTotalDuration();
            markerControl.Margin = new Thickness(left - 8.0, isGlobal ? 2.0 : 44.0, 0.0, 0.0);
        }
        private void PositionSegment(SegmentControl segmentControl)
        {
            Segment segment = segmentControl.Segment;
            double totalWidth = progressTotal.ActualWidth;
            // The control's left edge sits 3 px before the segment's timeline position.
            double left = totalWidth * ToTimelinePosition(segment.Position) / GetTotalDuration();
            segmentControl.Margin = new Thickness(left - 3.0, 0.0, 0.0, 0.0);
            // A segment is hidden once a recorded slice starts within StartOffsetTolerance of it.
            // Example: segment 20000 and a slice starting at 20100 are 100 apart, so it collapses.
            // Only UpdateSegments, which creates new controls, shows it again.
            foreach (var slice in recordingSlices.Where(s => s.Duration > 0))
                if (Utils.IsBetween(slice.StartTime, segment.Position - StartOffsetTolerance, segment.Position + StartOffsetTolerance))
                    segmentControl.Visibility = Visibility.Collapsed;
        }
        private void PositionDot(Ellipse dot)
        {
            int position = ((MarkerBase)dot.Tag).Position;
            bool onSourceTimeline = true;
            // The exact type check means only Marker tags with a nonzero StudentPosition keep
            // their stored value as a timeline position.
            if (dot.Tag.GetType() == typeof(Marker) && ((Marker)dot.Tag).StudentPosition != 0)
                onSourceTimeline = false;
            double totalWidth = progressTotal.ActualWidth;
            int timelinePosition = onSourceTimeline ? ToTimelinePosition(position) : position;
            double left = totalWidth * timelinePosition / GetTotalDuration();
            dot.Margin = new Thickness(left, 0.0, 0.0, 0.0);
        }
        private void UpdateMarkers()
        {
            // Deferred while progressTotal has no width; markersPending triggers the build later.
            if (progressTotal.ActualWidth == 0.0)
            {
                markersPending = true;
            }
            else
            {
                // Only marker dots are removed, so segment dots survive. Global markers appear
                // when ShowGlobalMarkers is set, and student markers only for the current
                // studentPosition.
                foreach (Ellipse dot in markerDots.Where(d => d.Tag.GetType() == typeof(Marker)))
                    dotsGrid.Children.Remove(dot);
                markerDots.RemoveAll(d => d.Tag.GetType() == typeof(Marker));
                markersGrid.Children.Clear();
                if (sourceDuration > 0 && metadata != null)
                {
                    foreach (Marker markerObj in metadata.MarkerList)
                    {
                        bool isGlobal = markerObj.StudentPosition == 0;
                        if ((isGlobal && ShowGlobalMarkers.GetValueOrDefault()) || (!isGlobal && markerObj.StudentPosition == studentPosition))
                        {
                            MarkerControl element = new MarkerControl() {
                                Marker = markerObj,
                                ReadOnly = !EditMarkerSupported.GetValueOrDefault()
                            };
                            PositionMarker(element);
                            element.MarkerClicked += MarkerOrSegment_Clicked;
                            markersGrid.Children.Add(element);
                            AddDot(markerObj);
                        }
                    }
                }
                // Navigation is enabled whenever any dot exists, marker or segment.
                btnNext.IsEnabled = markerDots.Count > 0;
                btnPrev.IsEnabled = markerDots.Count > 0;
            }
        }
        private void UpdateSegments()
        {
            foreach (var dot in markerDots.Where(d => d.Tag.GetType() == typeof(Segment)))
                dotsGrid.Children.Remove(dot);
            markerDots.RemoveAll(d => d.Tag.GetType() == typeof(Segment));
            segmentsGrid.Children.Clear();
            // SegmentList is sorted in place by position. playbackTimer_Tick relies on that order
            // when it takes the first unrecorded segment.
            metadata?.SegmentList.Sort((first, second) => first.Position.CompareTo(second.Position));
            // Segments are laid out only in consecutive mode with a known source length and bar
            // width.
            if (metadata != null && (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive && sourceDuration > 0 && progressTotal.ActualWidth > 0.0))
            {
                foreach (Segment segment in metadata.SegmentList)
                {
                    SegmentControl segmentControl = new SegmentControl() { Segment = segment };
                    PositionSegment(segmentControl);
                    segmentControl.SegmentClicked += MarkerOrSegment_Clicked;
                    segmentsGrid.Children.Add(segmentControl);
                    AddDot(segment);
                }
                // Each slice adds a dot at its start, unless it starts within 100 ms of zero or a
                // segment lies within ±100 ms of it. Each slice also adds a dot at StartTime + 1 +
                // SegmentTolerance, a source position that PositionDot maps just past the inserted
                // recording. Example: slice (20000, 3000) gives dots at timeline 20000 and 23051.
                foreach (var slice in recordingSlices)
                {
                    int sliceEnd = slice.StartTime + 1;
                    if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive)
                        sliceEnd += SegmentTolerance;
                    else
                        sliceEnd += slice.Duration;
                    if (slice.StartTime > 100 && metadata.SegmentList.Where(s => s.Position >= slice.StartTime - 100 && s.Position <= slice.StartTime + 100).FirstOrDefault() == null)
                        AddDot(new Segment(slice.StartTime));
                    if (sliceEnd < GetTotalDuration() - 100)
                        AddDot(new Segment(sliceEnd));
                }
            }
            btnNext.IsEnabled = markerDots.Count > 0;
            btnPrev.IsEnabled = markerDots.Count > 0;
        }
        private void AddDot(MarkerBase marker)
        {
            // Marker dots are black and segment dots red, including the slice dots made from new
            // Segment objects that are not in SegmentList.
            var element = new Ellipse {Tag = marker};
            PositionDot(element);
            element.Style = TryFindResource(OutlineHelper.ReplacePath(4603)) as Style;
            element.Stroke = new SolidColorBrush(marker.GetType() == typeof(Marker) ? Colors.Black : Colors.Red);
            element.Fill = element.Stroke;
            element.MouseDown += dot_MouseDown;
            dotsGrid.Children.Add(element);
            markerDots.Add(element);
        }
        private void AddGlobalMarker()
        {
            if (metadata == null || sourcePlayer == null)
                return;
            // Global markers store the source player position plus sourceOffset, with type
            // attentionpoint and student position 0.
            metadata.AddMarkerAt(sourcePlayer.Position + sourceOffset, RecordingMetadata.MarkerType.attentionpoint, 0);
            SaveNeeded?.Invoke(this, true);
            UpdateMarkers();
        }
        private Marker AddFeedbackMarker(string comment)
        {
            // Feedback is stored at the current timeline position for the current student. Without
            // a student track nothing is added and null is returned.
            if (metadata != null && studentPlayer != null && studentPosition > 0)
            {
                Marker marker = metadata.AddMarkerAt(currentPosition, RecordingMetadata.MarkerType.feedback, studentPosition);
                if (marker != null)
                {
                    marker.Comment = comment;
                    marker.CreatedBy = CurrentUserName;
                }
                SaveNeeded?.Invoke(this, true);
                UpdateMarkers();
                UpdateFeedbackList();
                return marker;
            }
            return null;
        }
        private void AddSegment()
        {
            if (metadata == null || sourcePlayer == null)
                return;
            metadata.AddSegmentAt(sourcePlayer.Position + sourceOffset);
            SaveNeeded?.Invoke(this, true);
            UpdateSegments();
        }
        private void GoToMarker(Marker marker)
        {
            // Ignored during an exercise. Null markers are skipped.
            if (exerciseOngoing)
                return;
            if (marker != null)
                SetPosition(marker.StudentPosition == 0 ? ToTimelinePosition(marker.Position) : marker.Position);
        }
        private void MarkerOrSegment_Clicked(UserControl control, Point clickPoint, bool showMenu)
        {
            // A menu request opens the shared context menu next to the control, placed relative to
            // playerRoot, with the clicked segment or marker kept in Tag for deletion. A plain
            // click seeks to the item's timeline position.
            if (exerciseOngoing || control == null)
                return;
            if (showMenu)
            {
                Point controlOrigin = control.TransformToAncestor(playerRoot).Transform(new Point(0.0, 0.0));
                switch (control)
                {
                    case SegmentControl _:
                        markerContextMenu.Tag = ((SegmentControl)control).Segment;
                        markerContextMenu.Left = controlOrigin.X + 15.0;
                        markerContextMenu.Top = controlOrigin.Y + clickPoint.Y - 20.0;
                        break;
                    case MarkerControl _:
                        markerContextMenu.Tag = ((MarkerControl)control).Marker;
                        markerContextMenu.Left = controlOrigin.X + 22.0;
                        markerContextMenu.Top = controlOrigin.Y - 14.0;
                        break;
                }
                this.markerContextMenu.Visibility = Visibility.Visible;
            }
            else
            {
                switch (control)
                {
                    case SegmentControl _:
                        Segment segment = ((SegmentControl)control).Segment;
                        SetPosition(ToTimelinePosition(segment.Position));
                        break;
                    case MarkerControl _:
                        Marker marker = ((MarkerControl)control).Marker;
                        SetPosition(marker.StudentPosition == 0 ? ToTimelinePosition(marker.Position) : marker.Position);
                        break;
                }
            }
        }
        private void mnuDeleteMarkerOrSegment_Click(object sender, EventArgs e)
        {
            // Deletes whatever the context menu's Tag holds, marker or segment, and refreshes the
            // matching layer.
            if (this.markerContextMenu.Tag is Marker)
            {
                DeleteMarker((Marker)this.markerContextMenu.Tag);
            }
            else
            {
                if (!(this.markerContextMenu.Tag is Segment))
                    return;
                metadata.SegmentList.Remove((Segment)this.markerContextMenu.Tag);
                SaveNeeded?.Invoke(this, true);
                UpdateSegments();
            }
        }
        private void DeleteMarker(Marker marker)
        {
            metadata.MarkerList.Remove(marker);
            SaveNeeded?.Invoke(this, true);
            UpdateMarkers();
            UpdateFeedbackList();
        }
        public void ShowVersionSelection(bool value)
        {
            // Showing the selection hides the playback and exercise buttons. Hiding it brings them
            // back, with the meter visible only when recording is supported.
            vuMeter.Visibility = !value ? (RecordingSupported == true ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed;
            playbackButtons.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            exerciseButtons.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            versionSelection.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            if (value)
            {
                // With a chosen version, its Posi is shown and a 10-unit countdown starts. Without
                // one, the version is confirmed at once. The OK button, the Enter shortcut and the
                // countdown expiring all raise VersionConfirmed.
                Recording chosenVersion = project?.GetChosenRecordedVersion();
                if (chosenVersion != null)
                {
                    txtVersion.Text = chosenVersion.Posi;
                    countdown.Run(10);
                }
                else
                    VersionConfirmed?.Invoke(this, EventArgs.Empty);
            }
        }
        public void VersionSelected()
        {
            txtVersion.Text = project?.GetChosenRecordedVersion()?.Posi ?? "";
        }
        private void btnConfirmVersion_Click(object sender, RoutedEventArgs e)
        {
            countdown.Stop();
            VersionConfirmed?.Invoke(this, EventArgs.Empty);
        }
        private void countdown_Elapsed(object sender, RoutedEventArgs e)
        {
            VersionConfirmed?.Invoke(this, EventArgs.Empty);
        }
        private void FeedbackSidebar_CollapsedChanged(object sender, EventArgs e)
        {
            // Keeps the toggle button in step with the sidebar.
            btnShowFeedback.IsChecked = !feedbackSidebar.Collapsed;
        }
        private void pnlShowFeedback_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the count panel flips the sidebar: a checked button collapses it and an
            // unchecked one opens it.
            feedbackSidebar.Collapsed = btnShowFeedback.IsChecked.Value;
            e.Handled = true;
        }
        private void btnShowFeedback_Click(object sender, RoutedEventArgs e)
        {
            feedbackSidebar.Collapsed = !btnShowFeedback.IsChecked.Value;
        }
        private void FeedbackSidebar_OnNewFeedback(object sender, string comment)
        {
            // The new marker is selected in the sidebar, or null when no student track is loaded.
            Marker markerObj = AddFeedbackMarker(comment);
            feedbackSidebar.SelectFeedback(markerObj);
        }
        private void FeedbackSidebar_OnDeleteFeedback(object sender, Marker marker)
        {
            DeleteMarker(marker);
        }
        private void FeedbackSidebar_OnFeedbackSelected(object sender, Marker marker)
        {
            GoToMarker(marker);
        }
        private void FeedbackSidebar_OnFeedbackTyped(object sender, EventArgs e)
        {
            // Typing feedback pauses playback if either player is running. AddFeedbackMarker uses
            // currentPosition, which stays fixed while paused.
            if (sourcePlayStatus != PlayStatus.playing && studentPlayStatus != PlayStatus.playing)
                return;
            Pause();
        }
        private void UpdateFeedbackList()
        {
            // Fills the sidebar with the current student's feedback markers. The toggle and
            // collapse rule matches showFeedbackSupportedChanged, and the count badge and its
            // panel show only when the count is above zero.
            List<Marker> markerList = metadata?.MarkerList.Where(IsStudentFeedback).ToList() ?? new List<Marker>();
            feedbackSidebar.UpdateFeedbackList(markerList);
            bool visible = ShowFeedbackSupported == true && studentPosition != 0;
            feedbackToggle.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            feedbackSidebar.CanCollapse = visible;
            if (!visible)
                return;
            int count = metadata?.MarkerList.Count(CountsAsStudentFeedback) ?? 0;
            txtFeedbackCount.Text = count.ToString();
            txtFeedbackCount.Visibility = count > 0 ? Visibility.Visible : Visibility.Hidden;
            pnlShowFeedback.Visibility = txtFeedbackCount.Visibility;
        }
        private void SelectFeedbackAt(int position)
        {
            // Requires an exact millisecond match. Seeking to a feedback marker selects it, and
            // any other seek clears the selection.
            var marker = metadata?.MarkerList.Where(m => m.Type == RecordingMetadata.MarkerType.feedback && m.StudentPosition == studentPosition && m.Position == position).FirstOrDefault();
            if (marker != null)
            {
                feedbackSidebar.Collapsed = false;
                feedbackSidebar.SelectFeedback(marker);
            }
            else
                feedbackSidebar.ClearSelection();
        }
        private void MarkSegmentRecorded(Segment segment)
        {
            // Segments before the current source position count as done, so the exercise will not
            // pause there. Segments at or after it stay pending.
            segment.Recorded = segment.Position < sourcePlayer.Position;
        }
        private int GetDotPosition(Ellipse dot)
        {
            // Inverse of PositionDot in timeline milliseconds. Example: margin 150 on a 600 px bar
            // with total 60000 gives 15000.
            return (int) (GetTotalDuration() * dot.Margin.Left / progressTotal.ActualWidth);
        }
        private void StartDelayedRecording()
        {
            // Runs on the UI thread after the delay. Waveform generation starts from the source
            // position minus RecordingDelay, clamped at zero. Example: source 10300 gives 10000.
            currentRecorder?.StartRecording();
            int position = Math.Max(0, sourcePlayer.Position - RecordingDelay);
            audioRecorder?.StartWaveformGeneration(sourceDuration, position, metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive);
        }
        private void OnRecordingActuallyStarted()
        {
            // Waveform generation is started only for the first slice. Later slices resume through
            // ContinueWaveformGeneration in ToggleRecording.
            if (recordingSlices.Count == 1)
                audioRecorder?.StartWaveformGeneration(sourceDuration, sourcePlayer.Position, metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Consecutive);
            RecordingSlice recordingSlice = recordingSlices[recordingSlices.Count - 1];
            int offset = 0;
            bool studentVideo = mediaType == RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo || mediaType == RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo;
            // The open slice's start becomes the current source position, moved back by
            // StartOffsetTolerance for simultaneous student video and clamped at zero. Example:
            // 12000 becomes 11850.
            if (metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.Simultaneous & studentVideo)
                offset = StartOffsetTolerance;
            recordingSlice.StartTime = Math.Max(0, sourcePlayer.Position - offset);
        }
        private void HideProcessingVideo()
        {
            txtProcessingVideo.Visibility = Visibility.Collapsed;
        }
        private bool EndsAfterSource(RecordingSlice slice)
        {
            // Example: source 60000 with offset 2000 ends at 62000, so a slice (58000, 5000)
            // ending at 63000 returns true.
            return slice.StartTime + slice.Duration > sourceDuration + sourceOffset;
        }
        /// <summary>
        /// True for feedback markers of the loaded student position. It selects the markers listed
        /// in the sidebar.
        /// </summary>
        private bool IsStudentFeedback(Marker marker)
        {
            if (marker.Type == RecordingMetadata.MarkerType.feedback)
                return marker.StudentPosition == studentPosition;
            return false;
        }
        /// <summary>
        /// Same rule as IsStudentFeedback. It counts the markers shown in the feedback badge.
        /// </summary>
        private bool CountsAsStudentFeedback(Marker marker)
        {
            return marker.Type == RecordingMetadata.MarkerType.feedback && marker.StudentPosition == studentPosition;
        }

        #endregion
    }
}
