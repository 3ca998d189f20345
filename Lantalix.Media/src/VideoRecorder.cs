using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DirectShowLib;
using mediaplayer;
using Telerik.Windows.Controls;
using Telerik.Windows.MediaFoundation;
using Lantalix.FFMpeg;
using Lantalix.Gui;
using Lantalix.Media.Properties;
using Lantalix.Util;
using Lantalix.Util.Logging;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;
using EventHandler = System.EventHandler;

namespace Lantalix.Media
{
    public partial class VideoRecorder : UserControl, IMediaRecorder
    {
        public enum RecordingState
        {
            Stopped = 0,
            Monitoring = 1,
            Recording = 2,
            RecordingPaused = 3,
            MonitorStopRequested = 4,
        }

        #region properties
        private VideoCanvas2 _canvas; //may be null
        private bool _student;
        private int _framelessTicks;
        private Timer _frameTimer;
        private Timer _timeoutTimer;
        private Timer _eventTimer;
        private object _sync = new object();
        RecordingState _state;
        private volatile bool _monitoringStopTriggered;
        private bool _useFrameWorkaround;
        const string ERROR_IMAGE_FILENAME = "capture_na.jpg";
        private bool _mediaFoundationUsed;
        private bool _mfDestroyed;
        private volatile bool _loadPending;
        private volatile bool _webcamLoaded;
        private MediaConfig _config;
        private volatile bool _pauseTriggered;
        private volatile bool _recorderEnabled;
        private int _pieceIndex;
        private string _baseFilename;
        private string _extension;
        private bool _isSetupWindowInstance;
        private EventHandler<RecordingEventArgs> _onRecordingStarted;
        private EventHandler<RecordingEventArgs> _onRecordingStopped;
        private EventHandler _onMp4Processed;
        private EventHandler _onCapturingInterrupted;
        private bool _noCamImageFallbackActive;
        private double _aspectRatio;
        private Decorator _container;
        private string _recordingPath;

        /// <summary>
        /// Whether the no-camera image fallback is being displayed
        /// </summary>
        public bool NoCamImageFallbackActive { get => _noCamImageFallbackActive; private set => _noCamImageFallbackActive = value; }

        /// <summary>
        /// Raised when the recording has started
        /// </summary>
        public event EventHandler<RecordingEventArgs> RecordingStarted
        {
            add { _onRecordingStarted += value; }
            remove { _onRecordingStarted -= value; }
        }

        /// <summary>
        /// Raised when a recording has been stopped and the mp4 conversion of it is started
        /// </summary>
        public event EventHandler<RecordingEventArgs> RecordingStopped
        {
            add { _onRecordingStopped += value; }
            remove { _onRecordingStopped -= value; }
        }

        /// <summary>
        /// Raised when the destination video file has been converted to mp4
        /// </summary>
        public event EventHandler Mp4Processed
        {
            add { _onMp4Processed += value; }
            remove { _onMp4Processed -= value; }
        }

        public event EventHandler CapturingInterrupted
        {
            add { _onCapturingInterrupted += value; }
            remove { _onCapturingInterrupted -= value; }
        }

        public bool UseMediaFoundation
        {
            get { return _mediaFoundationUsed; }
            set
            {
                _mediaFoundationUsed = value;
                if (value)
                {
                    VideoCaptureElement.Visibility = Visibility.Collapsed;
                    webcam.Visibility = Visibility.Visible;
                }
                else
                {
                    webcam.Visibility = Visibility.Collapsed;
                    VideoCaptureElement.Visibility = Visibility.Visible;
                }
                if (_canvas != null)
                    _canvas.MediaFoundationUsed = value;
            }
        }

        public double AspectRatio
        {
            get { return _aspectRatio; }
            set { _aspectRatio = value; }
        }

        public Decorator ParentContainer { get => _container; private set => _container = value; }
        /// <summary>
        /// Path + filename where the active recording must be saved
        /// </summary>
        public string RecordingPath
        {
            get { return _recordingPath; }
            set { _recordingPath = value; }
        }

        #endregion

        public RecordingState State
        {
            get
            {
                lock (_sync)
                {
                    return _state;
                }
            }
        }

        void UpdateState(RecordingState state)
        {
            lock (_sync)
            {
                _state = state;
            }
        }

        public VideoRecorder(bool setupWindow = false)
        {
            _isSetupWindowInstance = setupWindow;
            this.InitializeComponent();
            // This is a one-shot 100 ms timer that CheckVideoFrames re-arms on each tick until
            // frames appear or the streak limit is reached.
            _frameTimer = new Timer(100);
            _frameTimer.AutoReset = false;
            _frameTimer.Elapsed += frameTimer_Elapsed;
            _timeoutTimer = new Timer();
            // The timer auto-resets, so the elapsed handler stops it to fire only once. After
            // three seconds a pending monitor stop is finished even if MediaClosed never arrives.
            _timeoutTimer.Interval = 3000;
            _timeoutTimer.Elapsed += timeoutTimer_Elapsed;
            _eventTimer = new Timer();
            // This is a one-shot delay before RecordingStarted is raised, used where no capture
            // callback would signal the start.
            _eventTimer.Interval = 100;
            _eventTimer.AutoReset = false;
            _eventTimer.Elapsed += eventDelayTimer_Elapsed;
            AspectRatio = 1.333;
            UpdateState(RecordingState.Stopped);
            VideoCaptureElement.RecordingStarted += dsVideoRecorder_RecordingStarted;
            VideoCaptureElement.RecordingStopped += dsVideoRecorder_RecordingStopped;
            VideoCaptureElement.MediaOpened += recorderOpened;
            VideoCaptureElement.MediaFailed += recorderFailed;
            VideoCaptureElement.MediaClosed += recorderClosed;
            VideoCaptureElement.CapturingInterrupted += recorder_CapturingInterrupted;
            webcam.RecordingStarted += mfVideoRecorder_RecordingStarted;
            webcam.RecordingEnded += mfVideoRecorder_RecordingEnded;
            NoCamImageFallbackActive = false;
        }	
        public void Dispose()
        {
            StopMonitoring();
            // Shut down only if a device was initialized.
            if (_recorderEnabled)
                webcam.ShutDown();
        }

        public void Configure(MediaConfig config)
        {
            _config = config;
            UseMediaFoundation = config.UseMediaFoundation;
            // A zero height keeps the previous aspect ratio, which defaults to 4:3.
            if (config.VideoHeight > 0)
                AspectRatio = (double)config.VideoWidth / config.VideoHeight;
            if (UseMediaFoundation)
            {
                // The setup-window instance only opens the camera so the canvas has a source to
                // read from. It never enters the normal load path.
                if (_isSetupWindowInstance)
                {
                    //just get the things going so the canvas can read out
                    LoadMediaFoundation();
                    webcam.Start();
                    return;
                }
                // The webcam control has already loaded, so the device can be opened now.
                // Otherwise webcam_Loaded opens it once _loadPending is set.
                if (_webcamLoaded)
                {
                    LoadMediaFoundation();
                    return;
                }
                _loadPending = true;
            }
            else
            {
                VideoCaptureElement.AudioCaptureSource = config.AudioCaptureDeviceName;
                VideoCaptureElement.VideoCaptureDevice =
                    MultimediaUtil.VideoInputDevices.Where(d => d.Name == _config.VideoCaptureDeviceName)
                        .FirstOrDefault();
                VideoCaptureElement.VideoCodec = config.VideoCodec;
                VideoCaptureElement.AudioCodec = config.AudioCodec;
                VideoCaptureElement.Volume = config.RecordingLevel;
                VideoCaptureElement.DesiredPixelWidth = config.VideoWidth;
                VideoCaptureElement.DesiredPixelHeight = config.VideoHeight;
                VideoCaptureElement.FPS = config.VideoFPS;
                VideoCaptureElement.SubType = config.VideoSubtype;
                VideoCaptureElement.BridgeMode = true;
                VideoCaptureElement.RecordOnlyRight = true; // hack to make it work on some PCs
                // The value passed is half the configured frame rate, for example 15 for 30 fps.
                VideoCaptureElement.Ip = config.VideoFPS / 2;
            }
        }

        private void LoadMediaFoundation()
        {
            if (_config != null)
            {
                MediaFoundationDeviceInfo videoDevice =
                    RadWebCam.GetVideoCaptureDevices().Where(d => d.FriendlyName == _config.VideoCaptureDeviceName).FirstOrDefault();
                MediaFoundationDeviceInfo audioDevice = RadWebCam.GetAudioCaptureDevices().Where(d => d.FriendlyName == _config.AudioCaptureDeviceName).FirstOrDefault();

                if (videoDevice != null)
                {
                    foreach (MediaFoundationVideoFormatInfo mfFormat in RadWebCam.GetVideoFormats(videoDevice, true))
                    {
                        // Only a format matching width, height, frame rate and subtype exactly is
                        // used. With no match the webcam stays uninitialized and _recorderEnabled
                        // stays false.
                        if (mfFormat.FrameSizeWidth != _config.VideoWidth)
                            continue;
                        if (mfFormat.FrameSizeHeight != _config.VideoHeight)
                            continue;
                        if (mfFormat.FrameRate != _config.VideoFPS)
                            continue;
                        if (mfFormat.SubType != _config.VideoSubtype)
                            continue;
                        NoCamImageFallbackActive = false;
                        webcam.Initialize(videoDevice, mfFormat, null);
                        _recorderEnabled = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the virtual master recorder's source volume
        /// </summary>
        /// <param name="value">Field volume level</param>
        public void SetVolume(double value)
        {
            VideoCaptureElement.Volume = value;
        }

        /// <summary>
        /// Sets the drawing context. DrawingVisual will be looked up based on whether or not student mode is active.
        /// </summary>
        /// <param name="canvas">Drawing Context</param>
        /// <param name="student">whether or not we are recording the students PoV</param>
        public void SetContext(VideoCanvas2 canvas, bool student)
        {
            _canvas = canvas;
            // The canvas must not be null here, so it is dereferenced immediately.
            _canvas.MediaFoundationUsed = _mediaFoundationUsed;
            _student = student;
            _canvas.RecorderAspectRatio = AspectRatio;
            DisableVideoReference();
        }

        /// <summary>
        /// Initializes and starts the capturing device with monitoring enabled.
        /// </summary>
        public void BeginMonitoring()
        {
            if (State == RecordingState.Stopped)
            {
                try
                {
                    if (UseMediaFoundation)
                    {
                        //if this is the webcam view, we can start monitoring, otherwise this is done in StartRecording
                        if (_webcamLoaded)
                            webcam.Start();
                    }
                    else
                    {
                        // Close and reinitialize so the graph is rebuilt with the current device.
                        // With no device, the still image is played instead.
                        VideoCaptureElement.Close();
                        VideoCaptureElement.Reinitialize();
                        if (VideoCaptureElement.VideoCaptureDevice == null)
                            NoCamImageFallbackActive = true;
                        // An empty still image name means live capture.
                        VideoCaptureElement.VideoCaptureStillImage = NoCamImageFallbackActive ? ERROR_IMAGE_FILENAME : "";
                        if (NoCamImageFallbackActive)
                            LoggerService.Logger.Log(Category.MEDIA, "Error: Video capturing device or still image error image are missing!", Severity.verbose, true);
                        VideoCaptureElement.Play();
                    }

                    UpdateState(RecordingState.Monitoring);
                }
                catch (Exception e)
                {
                    LoggerService.Logger.Log(Category.MEDIA, "Error while starting video playout: " + e.Message, Severity.error, true);
                }
            }
            else
            {
                if (State != RecordingState.Monitoring)
                    LoggerService.Logger.Log(Category.MEDIA, $"Trying to start monitoring while the device isn't stopped. Recorder state == {State}.", Severity.error, true);
            }

        }
        /// <summary>
        /// Stops the capturing device
        /// </summary>
        public void StopMonitoring()
        {
            if (UseMediaFoundation)
            {
                if (State == RecordingState.Monitoring)
                {
                    UpdateState(RecordingState.Stopped);
                    webcam.Stop();
                }
            }
            else
            {
                //delay the shutdown so the control will draw a black frame before shutting down
                if (State == RecordingState.Monitoring)
                {
                    // The real close happens in the MediaClosed handler or after the timeout,
                    // whichever comes first.
                    UpdateState(RecordingState.MonitorStopRequested);
                    _timeoutTimer.Start();
                }
                //the close method will be called from the mediaclose event
                VideoCaptureElement.Stop();
            }
        }

        /// <summary>
        /// Starts monitoring when this hasn't been done yet, otherwise will stop this monitor session and restart monitoring.
        /// </summary>
        public void RequestMonitoring()
        {
            // In Media Foundation mode there is no delayed stop, so monitoring is requested
            // directly. BeginMonitoring itself only acts from the Stopped state.
            if (UseMediaFoundation || State == RecordingState.Stopped)
            {
                // Abandon a pending stop so that BeginMonitoring sees Stopped.
                if (State == RecordingState.MonitorStopRequested)
                    UpdateState(RecordingState.Stopped);
                BeginMonitoring();
            }
            else
            {
                // While the element is still closing, only remember the request. The close handler
                // or the timeout will start monitoring again.
                if (State == RecordingState.MonitorStopRequested)
                    _monitoringStopTriggered = true;
            }
        }

        private void timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _timeoutTimer.Stop();
            // System.Timers events run on a thread-pool thread, so the state change and restart
            // are marshalled to the UI dispatcher.
            this.Dispatcher.Invoke(CompleteMonitorStop);
        }

        private void CompleteMonitorStop()
        {
            // MediaClosed may already have completed the stop. In that case the timeout does
            // nothing.
            if (State != RecordingState.MonitorStopRequested)
                return;
            UpdateState(RecordingState.Stopped);
            if (_monitoringStopTriggered)
            {
                _monitoringStopTriggered = false;
                BeginMonitoring();
            }
        }

        /// <summary>
        /// Start recording from the capture device
        /// </summary>
        public bool StartRecording()
        {
            try
            {
                // Reset the piece counter. Each ContinueRecording in Media Foundation mode adds
                // one, and HandleRecordingStopped passes _pieceIndex + 1 as the number of pieces.
                _pieceIndex = 0;
                // The extension keeps its leading dot, so "C:\rec\a.avi" gives ".avi" here and
                // "C:\rec\a" as the base name. A path with no dot makes Substring throw, which the
                // catch below turns into a false return.
                _extension = RecordingPath.Substring(RecordingPath.LastIndexOf('.'));
                // Only the extension at the end of the path is cut off.
                _baseFilename = RecordingPath.Substring(0, RecordingPath.Length - _extension.Length);
                if (UseMediaFoundation)
                {
                    webcam.RecordingFilePath = RecordingPath;
                    // After the camera was taken by another application, the webcam is not driven.
                    // The timer only raises RecordingStarted, so listeners still see a start.
                    if (_mfDestroyed)//Broken Cam Session
                        _eventTimer.Start();
                    else
                        webcam.StartRecording();
                }
                else
                {
                    DisableVideoReference();
                    // If an earlier viewer still holds the output file, close the element first so
                    // that the delete can succeed.
                    if (File.Exists(RecordingPath))//sometimes the viewer is still using it
                    {
                        VideoCaptureElement.Close();
                        File.Delete(RecordingPath);
                    }
                    VideoCaptureElement.OutputFileName = RecordingPath;
                    if (!VideoCaptureElement.BridgeMode)
                        VideoCaptureElement.Reinitialize();
                    VideoCaptureElement.Play();
                    // MJPG is detected case-insensitively. The flag is only used for DirectShow
                    // recordings during later processing.
                    _useFrameWorkaround = VideoCaptureElement.VideoCodec.ToUpper().IndexOf("MJPG") != -1;
                    // In still-image mode no start callback arrives, so the delay timer raises
                    // RecordingStarted instead.
                    if (NoCamImageFallbackActive)
                    {
                        //there are no frame reader callbacks that are triggered by this dcapture control. Add a delay instead to let the player know we're recording
                        _eventTimer.Start();
                    }
                }
                UpdateState(RecordingState.Recording);
                return true;

            }
            catch (Exception e)
            {
                LoggerService.Logger.Log(Category.MEDIA, e, Properties.Resources.ErrStartRecording + "\r\n\r\nDetails: " + e.Message, true);
                return false;
            }
        }
        /// <summary>
        /// Stop recording from the capture device
        /// </summary>
        public bool StopRecording()
        {
            //stop showing the no recording signs on the viewer side
            VideoMessageIndicator.Visibility = Visibility.Collapsed;
            if (State == RecordingState.Recording || State == RecordingState.RecordingPaused)
            {
                if (UseMediaFoundation)
                {
                    // Clear the pause flag first so that the ended event from this stop is handled
                    // as a real stop.
                    _pauseTriggered = false;
                    if (_mfDestroyed)
                        HandleRecordingStopped();
                    else
                        webcam.StopRecording();
                    // Clearing the path after stopping means the next piece gets its own name.
                    webcam.RecordingFilePath = "";//reset the path, so download links get the right name if there are more recording pieces
                    // The ended event of the earlier pause was suppressed by _pauseTriggered, so
                    // the stop handling for a paused recording is run here instead, unless the
                    // broken session above has run it already.
                    if (State == RecordingState.RecordingPaused && !_mfDestroyed)//in order to start a new video, we must resume the video monitor, but don't pass it along to the LANTALIX Viewer
                        HandleRecordingStopped();
                }
                else
                {
                    DisableVideoReference();
                    VideoCaptureElement.OutputFileName = "";
                    if (!VideoCaptureElement.BridgeMode)
                        VideoCaptureElement.Stop();
                    VideoCaptureElement.StopRecording();
                }
                UpdateState(RecordingState.Stopped);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Request the temporary pause of recording of the recording to the device or load of video set
        /// </summary>
        public bool PauseRecording()
        {
            if (State == RecordingState.Recording)
            {
                if (UseMediaFoundation)
                {
                    _pauseTriggered = true;
                    // A broken session has no running recording to stop. The state still moves to
                    // paused.
                    if (!_mfDestroyed)//don't stop the broken recording process
                        webcam.StopRecording();
                }
                else
                {
                    // Pause and resume are only supported in bridge mode. Otherwise the state is
                    // left unchanged and false is returned.
                    if (VideoCaptureElement.BridgeMode)
                        VideoCaptureElement.PauseRecording();
                    else
                        return false;
                }
                UpdateState(RecordingState.RecordingPaused);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Resumes the the recording to the device or load of video set
        /// </summary>
        public bool ContinueRecording()
        {
            if (State == RecordingState.RecordingPaused)
            {
                if (UseMediaFoundation)
                {
                    _pieceIndex++;
                    // A paused Media Foundation recording resumes into a new file named after the
                    // base name and the piece number, so that earlier pieces are not overwritten.
                    webcam.RecordingFilePath = String.Format("{0}_{1}{2}", _baseFilename, _pieceIndex, _extension);
                    if (_mfDestroyed)//Broken Cam Session
                        _eventTimer.Start();
                    else
                        webcam.StartRecording();
                }
                else
                {
                    if (VideoCaptureElement.BridgeMode)
                        VideoCaptureElement.Play();
                    else
                        return false;
                }
                UpdateState(RecordingState.Recording);
                return true;
            }
            return false;
        }

        private void dsVideoRecorder_RecordingStarted(object sender, EventArgs e)
        {
            // In still-image mode the start is announced by the event timer, which keeps it from
            // being raised twice.
            if (!NoCamImageFallbackActive)
                _onRecordingStarted?.Invoke(this, new RecordingEventArgs(RecordingPath, 0));
        }
        private void mfVideoRecorder_RecordingStarted(object sender, RecordingStartedEventArgs e)
        {
            _eventTimer.Start();
        }

        private void eventDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _onRecordingStarted?.Invoke(this, new RecordingEventArgs(RecordingPath, 0));
        }

        private void dsVideoRecorder_RecordingStopped(object sender, EventArgs e)
        {
            HandleRecordingStopped();
        }
        private void mfVideoRecorder_RecordingEnded(object sender, RoutedEventArgs e)
        {
            // PauseRecording also calls webcam.StopRecording, which raises RecordingEnded. This
            // flag keeps a pause from being handled as the end of the recording.
            if (!_pauseTriggered)
                HandleRecordingStopped();
        }

        private void HandleRecordingStopped()
        {
            int duration = 0;
            try
            {
                var file = RecordingPath;
                if (NoCamImageFallbackActive)
                    file = Path.ChangeExtension(file, ".jpg");
                // If the length cannot be read, the event still fires with a duration of 0.
                duration = (int)FFMpegExe.GetMediaLength(file).TotalMilliseconds;
            }
            catch (Exception e)
            {
                LoggerService.Logger.Log(Category.MEDIA, e, "Unable to determine recording length.", true);
            }
            _onRecordingStopped?.Invoke(this, new RecordingEventArgs(RecordingPath, duration));
            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += processRecording;
            // The piece count is _pieceIndex + 1: the first file plus one per resume. For example,
            // two resumes give 3 pieces. The frame workaround flag is only passed on in DirectShow
            // mode.
            backgroundWorker.RunWorkerAsync(new RecordingProcessingArgs<string, string, int, bool, bool, bool>(_baseFilename, _extension, _pieceIndex + 1, NoCamImageFallbackActive, _mediaFoundationUsed, _useFrameWorkaround && !_mediaFoundationUsed));
        }

        private void processRecording(object sender, DoWorkEventArgs e)
        {
            VideoProcessor.ProcessRecording(e.Argument);
            // This is raised on the background worker thread, not on the UI thread.
            _onMp4Processed?.Invoke(this, new EventArgs());

        }

        public void SetContainer(Decorator container)
        {
            // Nothing is done if this control is already the child of the same container.
            if (!(ParentContainer == container && ParentContainer?.Child == this))
            {
                this.BeginInit();
                if (ParentContainer != null)
                {
                    // Clearing the player's source releases its hold on the recording file before
                    // the player is replaced.
                    if (ParentContainer.Child is IVideoPlayer) //dispose of the media from this source so it unloads the AVI / MP4 and won't lock it up
                        ((IVideoPlayer)ParentContainer.Child).SetSource("");//Dispose not working
                    ParentContainer.Child = null;
                }
                ParentContainer = container;
                if (ParentContainer != null)
                    ParentContainer.Child = this;
                this.EndInit();
            }
        }

        public void SetContainerAndMonitor(Decorator container)
        {
            // The state is set first, so a MediaOpened raised during re-parenting starts the frame
            // check.
            UpdateState(RecordingState.Monitoring);
            SetContainer(container);
        }

        //not important which part of the drawingVisual and Host is set to empty,
        //but has to be different for preview mode and this way to avoid flashing
        private void DisableVideoReference()
        {
            if (_canvas != null)
                if (!_mediaFoundationUsed)
                {
                    // The two flags are always opposite, and which one is empty depends on student
                    // mode and where the source is shown.
                    _canvas.MainContainerIsEmpty = _student != _canvas.MainWindowContainsSource;
                    _canvas.OverlayContainerIsEmpty = _student == _canvas.MainWindowContainsSource;
                }
        }

        /// <summary>
        /// Re-enables the video reference if it has been disabled. Generally only required for edge cases e.g.
        /// when launched in preview mode (Preview Mode Toggled from Disabled -> Enabled)
        /// </summary>
        private void EnableVideoReference()
        {
            if (_canvas != null)
                if (!_mediaFoundationUsed)
                {
                    _canvas.MainContainerIsEmpty = false;
                    _canvas.OverlayContainerIsEmpty = false;
                }
        }

        #region vrectrl event handlers
        private void recorderOpened(object sender, RoutedEventArgs e)
        {
            LoggerService.Logger.Log(Category.MEDIA, "Recorder Opened.", Severity.verbose, true);
            if (!NoCamImageFallbackActive)
            {
                // Only a monitoring, non-setup recorder watches for frames. Otherwise the element
                // is treated as the preview and its reference is re-enabled.
                if (_isSetupWindowInstance == false && State == RecordingState.Monitoring)
                {
                    _framelessTicks = 0;
                    _frameTimer.Start();
                }
                else
                {//we consider this the preview control
                    EnableVideoReference();
                }
            }

        }

        private void frameTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The check touches the capture element, so it must run on the UI thread.
            this.Dispatcher.Invoke(CheckVideoFrames);
        }

        private void CheckVideoFrames()
        {
            _framelessTicks++;
            // The frame timer fires every 100 ms, so 20 ticks without a frame size means about two
            // seconds before falling back to the still image.
            if (_framelessTicks >= 20)
            {
                //no frames arrived in time, fall back to the no-camera image
                NoCamImageFallbackActive = true;
                LoggerService.Logger.Log(Category.MEDIA, "Error: Video capturing device or still image error image are missing!", Severity.error, true);
                VideoCaptureElement.Close();
                return;
            }
            // A zero natural size means no frame has arrived yet. Re-arm the one-shot timer and
            // keep counting.
            if (VideoCaptureElement.NaturalVideoHeight == 0 || VideoCaptureElement.NaturalVideoWidth == 0)
                _frameTimer.Start();
            else
                EnableVideoReference();
        }

        private void recorder_CapturingInterrupted(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(ShowCaptureInterruptedMessage);
        }

        private void ShowCaptureInterruptedMessage()
        {
            VideoMessageIndicator.Visibility = Visibility.Visible;
        }

        private void imgCameraError_MouseDown(object sender, MouseButtonEventArgs e)
        {
            VideoMessageIndicator.Visibility = Visibility.Collapsed;
            _onCapturingInterrupted?.Invoke(this, EventArgs.Empty);
        }

        private void recorderFailed(object sender, MediaFailedEventArgs e)
        {
            LoggerService.Logger.Log(Category.MEDIA, "Media has failed. : " + e.Message, Severity.error, true);
            // Failures outside monitoring are only logged.
            if (_state == RecordingState.Monitoring)
            {
                //missing camera error
                if (e.Exception.HResult == -2147023446 || e.Exception.HResult == -2146233088)
                {
                    NoCamImageFallbackActive = true;
                    LoggerService.Logger.Log(Category.MEDIA, $"Webcam no longer available (HRESULT {e.Exception.HResult}.", Severity.error, true);
                    // Close asynchronously on the dispatcher instead of from inside the failure
                    // event.
                    this.Dispatcher.BeginInvoke(new Action(CloseCaptureElement));
                }
            }
        }

        private void CloseCaptureElement()
        {
            VideoCaptureElement.Close();
        }

        private void recorderClosed(object sender, RoutedEventArgs e)
        {
            LoggerService.Logger.Log(Category.MEDIA, "Recorder closed.", Severity.verbose, true);
            VideoMessageIndicator.Visibility = Visibility.Collapsed;
            bool restart = false;
            // Monitor locks are re-entrant, so the UpdateState calls inside this block can take
            // _sync again. BeginMonitoring runs after the lock is released.
            lock (_sync)
            {
                //close from normal monitoring
                if (State == RecordingState.Monitoring)
                {
                    UpdateState(RecordingState.Stopped);
                    restart = true;
                }
                //respond to a stop monitoring call
                else if (State == RecordingState.MonitorStopRequested)
                {
                    _timeoutTimer.Stop();
                    UpdateState(RecordingState.Stopped);
                    // A restart asked for during a pending stop is carried out only once the close
                    // has finished.
                    if (_monitoringStopTriggered)
                    {
                        _monitoringStopTriggered = false;
                        restart = true;
                    }
                }
            }
            if (restart)
                BeginMonitoring();
        }
        #endregion vrectrl event handlers

        #region mediafoundation event handlers 

        private void webcam_Loaded(object sender, RoutedEventArgs e)
        {
            if (_mediaFoundationUsed)
            {
                // The configuration arrived before the control loaded, so open the device that was
                // deferred until now.
                if (_loadPending)
                {
                    LoadMediaFoundation();
                    _loadPending = false;
                }
                webcam.Start();
                _webcamLoaded = true;
            }
        }
        private void webcam_Error(object sender, CameraErrorEventArgs e)
        {
            if (_mediaFoundationUsed)
            {
                // Only the used-in-other-application error marks the session as broken. Any Media
                // Foundation error still switches to the no-camera image.
                _mfDestroyed = e.Error.ErrorState == CameraErrorState.USEDINOTHERAPPLICATION;
                NoCamImageFallbackActive = true;
                LoggerService.Logger.Log(Category.MEDIA, "Webcam Error: " + e.Error.Message, Severity.error, true);
            }
        }
        #endregion mediafoundation event handlers 
    }
}
