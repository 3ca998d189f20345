/*
 * A WPF video element built on WPFMediaKit's MediaUriElement that serves as both IVideoPlayer and
 * IMediaPlayer, mostly by forwarding to the base element. Position and duration come from the
 * base's media values divided by 10000, which turns 100-nanosecond units into milliseconds. Moving
 * the player to another Decorator reattaches it, and a 250 ms timer then reloads the remembered
 * file, seeks back and resumes playback if asked. Volume and balance keep the caller's linear
 * values while the base gets curved ones. Media failures are passed on through VideoFailed with
 * their exception.
 */
using Lantalix.ITF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace Lantalix.Media
{
    public class VideoPlayerDS : MediaUriElement, IVideoPlayer, IMediaPlayer
    {
        private ExceptionHandler _videoFailedEvent;
        private DispatcherTimer _delayTimer;
        private int _posForReplay;
        private PlayStatus _nextAction;
        private float _volume;
        private float _balance;
        private string _mediaFile;

        public VideoPlayerDS() : base()
        {
            // Manual means playback starts only through explicit Play calls.
            LoadedBehavior = MediaState.Manual;
            Loop = false;
            Volume = 1;
            Balance = 0;
            _delayTimer = new DispatcherTimer();
            _delayTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            _delayTimer.Tick += new EventHandler(delayTimer_Tick);
            this.MediaFailed += mediaFailed;
        }
        public event ExceptionHandler VideoFailed
        {
            add { _videoFailedEvent += value; }
            remove { _videoFailedEvent -= value; }
        }

        public string CurrentMediafile { get { return _mediaFile; } private set { _mediaFile = value; } }
        public Decorator Container { get; private set; }
        public void SetContainer(Decorator value)
        {
            // Reattaches when the container differs, or when it is the same one but no longer
            // holds this element.
            if (Container != value || Container?.Child != this)
            {
                BeginInit();
                if (Container != null)
                {
                    // When the old child is this player, its own source is cleared too, which is
                    // why MoveContainer reloads it on the timer.
                    if (Container.Child is VideoPlayerDS)
                        ((VideoPlayerDS)Container.Child).Source = null;
                    Container.Child = null;
                }

                Container = value;
                // The value must not be null, or this line throws.
                Container.Child = this;
                EndInit();
            }
        }
        public void MoveContainer(Decorator container, PlayStatus status)
        {
            // Status and position are saved before SetContainer clears the source.
            _nextAction = status;
            _posForReplay = Position;
            SetContainer(container);
            // The reload runs on the first tick, one 250 ms interval after the move.
            _delayTimer.Start();
        }
        private void delayTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick run once per move.
            _delayTimer.Stop();
            Source = string.IsNullOrEmpty(CurrentMediafile) ? null : new Uri(CurrentMediafile);
            Stop();
            Pause();
            // A saved position of 5000 ms seeks to 5001 ms, which is 50,010,000 in base units.
            Position = _posForReplay + 1;
            if (_nextAction == PlayStatus.playing) Play();
        }
        public void SetSource(string path)
        {
            CurrentMediafile = path;
            Source = string.IsNullOrEmpty(path) ? null : new Uri(path);
        }
        public int Position
        {
            // A base position of 12,345,678 gives 1234 ms.
            get { return (int)(this.MediaPosition / 10000); }
            set { this.MediaPosition = (long)(10000L * value); }
        }
        public int Duration
        {
            get { return (int)(this.MediaDuration / 10000L); }
        }
        public float Volume
        {
            get { return _volume; }
            set
            {
                // The linear value 0 gives log10(1)/4 = 0, 1 gives log10(10000)/4 = 1, and 0.5
                // gives log10(5000.5)/4, about 0.925.
                _volume = value;
                // 対数曲線に基づき音量とスライダー値を紐付け
                base.Volume = (Math.Log10(_volume * 9999d + 1) / 4);
            }
        }
        public float Balance
        {
            get { return _balance; }
            set
            {
                // The even power drops the sign, so it is put back: -0.5 gives -0.0625 and 0.5
                // gives 0.0625.
                _balance = value;
                // 四乗曲線に基づきバランスとスライダー値を紐付け
                base.Balance = Math.Pow(_balance, 4) * (_balance < 0 ? -1 : 1);
            }
        }
        private void mediaFailed(object sender, MediaFailedEventArgs e)
        {
            // With no subscribers, nothing is raised.
            _videoFailedEvent?.Invoke(e.Exception);
        }
        public void Initialize()
        {
            Play();
            Stop();
        }
        /// <summary>
        /// These explicit interface members forward to the base element, so handlers attach to the
        /// WPF element itself.
        /// </summary>
        event RoutedEventHandler IVideoPlayer.MediaOpened
        {
            add { base.MediaOpened += value; }
            remove { base.MediaOpened -= value; }
        }
        event RoutedEventHandler IVideoPlayer.MediaEnded
        {
            add { base.MediaEnded += value; }
            remove { base.MediaEnded -= value; }
        }
        event SizeChangedEventHandler IVideoPlayer.SizeChanged
        {
            add { base.SizeChanged += value; }
            remove { base.SizeChanged -= value; }
        }
        event DragEventHandler IVideoPlayer.Drop
        {
            add { base.Drop += value; }
            remove { base.Drop -= value; }
        }
        double IVideoPlayer.ActualWidth
        {
            get { return base.ActualWidth; }
        }
        double IVideoPlayer.ActualHeight
        {
            get { return base.ActualHeight; }
        }
        bool IVideoPlayer.AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = value; }
        }
        string IVideoPlayer.AudioRenderer
        {
            get { return base.AudioRenderer; }
            set { base.AudioRenderer = value; }
        }
        Point IVideoPlayer.TranslatePoint(Point point, UIElement relativeTo)
        {
            return base.TranslatePoint(point, relativeTo);
        }
    }
}
