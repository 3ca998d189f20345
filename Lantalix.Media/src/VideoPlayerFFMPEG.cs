/*
 * Wraps an FFME MediaElement behind IVideoPlayer and forwards its opened, ended, failed, size and
 * drop events through private events to subscribers. Sources are opened asynchronously on
 * thread-pool tasks. A Play request made before the media has opened is remembered in
 * mediaReadyToPlay and carried out from the MediaOpened handler. MoveContainer records position
 * and play state, clears the source and reparents the element, then starts a 200 ms timer whose
 * tick reopens CurrentMediafile and restores that state. Volume and Balance keep the caller's
 * values and hand the element a fourth-power curve of them.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Unosquare.FFME;
using Unosquare.FFME.Common;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO;
using System.Reflection;
using Lantalix.ITF;
using System.Runtime.CompilerServices;

namespace Lantalix.Media
{
    // FFmpeg Media Element
    public class VideoPlayerFFMPEG : IVideoPlayer
    {
        /// <summary>
        /// The one element this class drives; it is created in InitializeElement and moved between
        /// containers rather than recreated.
        /// </summary>
        private Unosquare.FFME.MediaElement mediaPlayer;
        /// <summary>
        /// Each Start yields a single reload, because ReloadPlayer stops the timer on its first
        /// tick.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Snapshot written by MoveContainer and read back by ReloadPlayer after the reopen.
        /// </summary>
        private PlayStatus reloadStatus;
        private int reloadPosition;
        /// <summary>
        /// Gates Play: while false, Play only records the request in mediaReadyToPlay. SetSource
        /// clears it and MediaPlayer_MediaOpened sets it.
        /// </summary>
        private volatile bool mediaOpened;
        /// <summary>
        /// Pending-play flag, cleared once the deferred Play has been issued.
        /// </summary>
        private volatile bool mediaReadyToPlay;
        /// <summary>
        /// Holds the value as the caller gave it; the element receives the curved value.
        /// </summary>
        private float volume;
        private float balance;

        public VideoPlayerFFMPEG()
        {
            // FFmpeg binaries are expected in an ffmpeg folder beside this assembly, and the path
            // is set before InitializeElement creates the element.
            Unosquare.FFME.Library.FFmpegDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ffmpeg";
            InitializeElement();
            dispatcherTimer = new DispatcherTimer();
            // The delay between reparenting in MoveContainer and reopening the file in
            // ReloadPlayer.
            dispatcherTimer.Interval = new TimeSpan(0,0,0,0,200);
            dispatcherTimer.Tick += ReloadPlayer;
        }

        /// <summary>
        /// Use for image window.
        /// </summary>
        public event DragEventHandler Drop
        {
            add => DropEvent += value;
            remove => DropEvent -= value;
        }

        private event DragEventHandler DropEvent;

        public event RoutedEventHandler MediaEnded
        {
            add => MediaEndedEvent += value;
            remove => MediaEndedEvent -= value;
        }
        private event RoutedEventHandler MediaEndedEvent;

        public event System.Windows.RoutedEventHandler MediaOpened
        {
            add => MediaOpenedEvent += value;
            remove => MediaOpenedEvent -= value;
        }

        private event RoutedEventHandler MediaOpenedEvent;

        public event SizeChangedEventHandler SizeChanged
        {
            add => SizeChangedEvent += value;
            remove => SizeChangedEvent -= value;
        }
        private event SizeChangedEventHandler SizeChangedEvent;

        public event ExceptionHandler VideoFailed
        {
            add => VideoFailedEvent += value;
            remove => VideoFailedEvent -= value;
        }

        private event ExceptionHandler VideoFailedEvent;

        private string currentmediafile;
        public string CurrentMediafile
        {
            get => currentmediafile;
            private set
            {
                currentmediafile = value;
            }
        }

        private Decorator container;
        public Decorator Container
        {
            get => container;
            private set {
                container = value;
            }
        }

        
        /// <summary>
        /// Each element event is wired to a private handler that re-raises it through this class's
        /// own events.
        /// </summary>
        private void InitializeElement()
        {
            mediaPlayer = new Unosquare.FFME.MediaElement();

            mediaPlayer.ScrubbingEnabled = true;
            mediaPlayer.Volume = 1d;
            mediaPlayer.Balance = 0d;
            mediaPlayer.MediaOpened += new EventHandler<MediaOpenedEventArgs>(MediaPlayer_MediaOpened);
            mediaPlayer.MediaEnded += new EventHandler(MediaPlayer_MediaEnded);
            mediaPlayer.MediaFailed += new EventHandler<MediaFailedEventArgs>(MediaPlayer_MediaFailed);
            mediaPlayer.SizeChanged += new SizeChangedEventHandler(MediaPlayer_SizeChanged);
            mediaPlayer.Drop += new DragEventHandler(MediaPlayer_Drop);
        }

        public void Initialize()
        {
        }

        public void SetLimits(double width, double height)
        {
            // Leaves a 10-unit margin, so 800 by 600 gives limits of 790 by 590. If either size is
            // 10 or less, the limits stay as they were.
            if (width > 10 && height > 10)
            {
                mediaPlayer.MaxWidth = width - 10;
                mediaPlayer.MaxHeight = height - 10;
            }
        }

        private void MediaPlayer_Drop(object sender, DragEventArgs e)
        {
            DropEvent?.Invoke(sender, e);
        }

        private void MediaPlayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SizeChangedEvent?.Invoke(sender, e);
        }

        public void SetContainer(Decorator value)
        {
            // Does nothing when the element is already the child of this container. Otherwise it
            // detaches the element from the old container first, because a WPF element can have
            // only one parent.
            if(Container!=value ||Container?.Child!=mediaPlayer)
            {
                mediaPlayer.BeginInit();
                if (Container != null)
                {
                    if (Container.Child == mediaPlayer)
                    {
                        Container.Child = null;
                    }
                }
                Container = value;
                Container.Child = mediaPlayer;
                mediaPlayer.EndInit();
            }
        }

        public void MoveContainer(Decorator container, PlayStatus status)
        {
            reloadStatus = status;
            // Position has to be read before the source is cleared on the next line.
            reloadPosition = Position;
            // The Source setter opens null on a background task, which unloads the current media.
            Source = null;
            
            SetContainer(container);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Timer callback for MoveContainer: reopens the remembered file once, 200 ms after the
        /// element was reparented, then restores position and play state once it is open.
        /// </summary>
        private async void ReloadPlayer(object sender, EventArgs e)
        {
            dispatcherTimer.Stop();
            // Reopens on the dispatcher and awaits completion, so the seeks below apply to the
            // loaded file. An empty CurrentMediafile opens null.
            await mediaPlayer.Open(string.IsNullOrEmpty(CurrentMediafile) ? null : new Uri(CurrentMediafile));
            Stop();
            Pause();
            // Stop leaves the position at 0, and this seek restores it; a reloadPosition of 5000
            // seeks to 5001 ms.
            Position = reloadPosition + 1;
            if (reloadStatus == PlayStatus.playing)
            {
                Play();
            }
        }

        public void SetSource(string path)
        {
            // Cleared so that a Play called before the new file opens is deferred instead of
            // issued.
            mediaOpened = false;
            CurrentMediafile = path;
            Source =string.IsNullOrEmpty(path)?null: new Uri(path);
        }

        public int Position
        {
            // Milliseconds are truncated to int.
            get => (int)mediaPlayer.Position.TotalMilliseconds;
            set => mediaPlayer.Position = TimeSpan.FromMilliseconds(value);
        }

        public Uri Source
        {
            get => mediaPlayer.Source;
            // Returns before the open completes; completion shows up later as MediaOpened.
            set => Task.Run(async () => {
                await mediaPlayer.Open(value);
            });
        }

        /// <summary>
        /// Unused;
        /// </summary>
        private string renderer;
        public string AudioRenderer
        {
            get => renderer;
            set => renderer = value;
        }

        public float Volume
        {
            get => volume;
            set
            {
                volume = value;
                // A linear input is curved, so 0.5 becomes 0.0625.
                mediaPlayer.Volume = Math.Pow(volume, 4);
            }
        }

        public float Balance
        {
            get => balance;
            set
            {
                balance = value;
                // The even power drops the sign, so it is put back: -0.5 becomes -0.0625 and 0.5
                // becomes 0.0625.
                mediaPlayer.Balance = Math.Pow(balance, 4) * (balance < 0 ? -1 : 1);
            }
        }

        public double ActualHeight => mediaPlayer.ActualHeight;

        public double ActualWidth => mediaPlayer.ActualWidth;

        public bool AllowDrop
        {
            get => mediaPlayer.AllowDrop;
            set => mediaPlayer.AllowDrop = value;
        }

        /// <summary>
        /// Reports 0 when the element has no natural duration.
        /// </summary>
        public int Duration =>(mediaPlayer.NaturalDuration==null)?0:(int)mediaPlayer.NaturalDuration.Value.TotalMilliseconds;

        public string Name
        {
            get => mediaPlayer.Name;
            set => mediaPlayer.Name = value;
        }

        public Point TranslatePoint(Point point, UIElement relativeTo)
        {
            return mediaPlayer.TranslatePoint(point, relativeTo);
        }

        public void Play()
        {
            // Before the media opens, the request is only stored and MediaPlayer_MediaOpened
            // replays it.
            if(mediaOpened)
            {
                Task.Run(async () => {
                    await mediaPlayer.Play();
                });
            }
            else
            {
                mediaReadyToPlay = true;
            }
        }

        public void Pause()
        {
            Task.Run(async () => {
                await mediaPlayer.Pause();
            });
        }

        public void Stop()
        {
            Task.Run(async () => {
                await mediaPlayer.Stop();
            });
            // Runs without waiting for the Stop task.
            Position = 0;
        }

        public void Close()
        {
            Task.Run(async () => {
                await mediaPlayer.Close();
            });
        }

        private void MediaPlayer_MediaOpened(object sender, MediaOpenedEventArgs e)
        {
            // The outward event fires before mediaOpened is set. A subscriber that calls Play here
            // is therefore deferred and then picked up by the check below.
            MediaOpenedEvent?.Invoke(sender, new RoutedEventArgs());
            mediaOpened = true;
            if (mediaReadyToPlay)
            {
                // mediaOpened is now true, so this Play goes straight to the element.
                Play();
                mediaReadyToPlay = false;
            }
        }

        private void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            MediaEndedEvent?.Invoke(sender, new RoutedEventArgs());
        }

        private void MediaPlayer_MediaFailed(object sender, MediaFailedEventArgs e)
        {
            // Only the exception is passed on; the sender and the other event arguments are
            // dropped.
            VideoFailedEvent?.Invoke(e.ErrorException);
        }
    }
}
