/*
 * Wraps a WPF MediaElement as an IVideoPlayer and IMediaPlayer, with positions and durations in
 * whole milliseconds. SetSource records the file path so that MoveContainer can clear the source,
 * re-parent the element into another Decorator and, after a 200 ms timer, reload the same file,
 * seek back and resume if it was playing. Initialize plays and stops with sound muted, and a
 * 2-second timer unmutes it. Media failures reach VideoFailed subscribers as the exception alone.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using Lantalix.ITF;

namespace Lantalix.Media
{
    public class VideoPlayerWPF : MediaElement, IVideoPlayer, IMediaPlayer
    {
        /// <summary>
        /// Fires once, 200 ms after MoveContainer, to reload the source; its tick stops it first so
        /// it never repeats.
        /// </summary>
        private DispatcherTimer delayTimer;
        private DispatcherTimer initializeTimer;
        /// <summary>
        /// Play state and millisecond position saved by MoveContainer for delayTimer_Tick to
        /// restore.
        /// </summary>
        private PlayStatus pendingStatus;
        private int pendingPosition;
        /// <summary>
        /// Linear volume as callers set it; the value sent to the base element is cubed.
        /// </summary>
        private float volume;
        private float balance;
        private ExceptionHandler videoFailed;
        private string currentMediafile;
        private Decorator container;
        private string audioRenderer;

        public VideoPlayerWPF()
        {
            // Manual makes playback wait for explicit Play calls; scrubbing lets a seek while
            // paused show the new frame.
            base.LoadedBehavior = MediaState.Manual;
            base.ScrubbingEnabled = true;
            // These go through this class's setters, so the base volume starts at 1 cubed, which
            // is 1.
            Volume = 1f; Balance = 0f;
            this.delayTimer = new DispatcherTimer();
            this.delayTimer.Interval=(TimeSpan.FromMilliseconds(200)); delayTimer.Tick+=(new EventHandler(this.delayTimer_Tick));
            this.initializeTimer = new DispatcherTimer();
            this.initializeTimer.Interval=(TimeSpan.FromSeconds(2)); initializeTimer.Tick+=(new EventHandler(this.initializeTimer_Tick));
            MediaFailed += mediaFailed;
        }

        public event ExceptionHandler VideoFailed
        {
            add
            {
                // Lock-free subscribe: if another thread changed the field between the read and
                // CompareExchange, the loop retries with the newer delegate.
                ExceptionHandler current = this.videoFailed;
                ExceptionHandler previous;
                do
                {
                    previous = current;
                    ExceptionHandler combined = (ExceptionHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.videoFailed, combined, previous);
                } while ((object)current != (object)previous);
            }
            remove
            {
                ExceptionHandler current = this.videoFailed;
                ExceptionHandler previous;
                do
                {
                    previous = current;
                    ExceptionHandler reduced = (ExceptionHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this.videoFailed, reduced, previous);
                } while ((object)current != (object)previous);
            }
        }

        public string CurrentMediafile
        {
            get
            {
                return this.currentMediafile;
            }
            private set
            {
                this.currentMediafile = value;
            }
        }
       
        public Decorator Container
        {
            get
            {
                return this.container;
            }
            private set
            {
                this.container = value;
            }
        }

        private void mediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            // With no subscribers the failure is dropped.
            videoFailed?.Invoke(e.ErrorException);
        }

        public void SetContainer(Decorator value)
        {
            // Acts when the target differs or this element is not currently the target's child;
            // value must be non-null, since its Child is set.
            if ((this.Container != value) || (this.Container?.Child != this))
            {
                BeginInit();
                if (this.Container != null)
                {
                    // The old child may be this element or another player; its source is cleared
                    // before it is detached.
                    if (this.Container.Child is VideoPlayerWPF)
                    {
                        ((VideoPlayerWPF)this.Container.Child).Source = null;
                    }
                    this.Container.Child = null;
                }
                this.Container = value;
                this.Container.Child = this;
                EndInit();
            }
        }

        /// <summary>
        /// Callers should have used SetSource first, because the reload uses CurrentMediafile.
        /// </summary>
        public void MoveContainer(Decorator container, PlayStatus status)
        {
            this.pendingStatus = status;
            // Read before Source is cleared so the pending position reflects the playback point
            // before the move.
            this.pendingPosition = this.Position;
            Source = null;
            this.SetContainer(container);
            this.delayTimer.Start();
        }

        private void delayTimer_Tick(object sender, EventArgs e)
        {
            this.delayTimer.Stop();
            // Stop then Pause leave the reloaded media paused, so the seek below shows a frame. A
            // position saved as 5000 seeks to 5001.
            Source = String.IsNullOrEmpty(this.CurrentMediafile) ? null : (new Uri(CurrentMediafile));
            Stop();
            Pause();
            Position =(this.pendingPosition + 1);
            if (this.pendingStatus == PlayStatus.playing) Play(); 
        }

        public void SetSource(string path)
        {
            this.CurrentMediafile = path;
            Source = (string.IsNullOrEmpty(path) ? null : (new Uri(path)));
        }

        public int Position
        {
            // Fractions of a millisecond are truncated, so 1234.9 ms reads as 1234.
            get { return (int)base.Position.TotalMilliseconds; }
            set { base.Position = TimeSpan.FromMilliseconds((double)value); }
        }

        public int Duration
        {
            // Returns 0 while the media has no known length, such as before it opens.
            get { return (this.NaturalDuration.HasTimeSpan ? ((int)this.NaturalDuration.TimeSpan.TotalMilliseconds) : 0); }
        }

        public float Volume
        {
            get { return this.volume; }
            // Cubic curve: a volume of 0.5 gives the base element 0.125, while the getter still
            // returns 0.5.
            set { this.volume = value; base.Volume=(Math.Pow(this.volume, 3.0)); }
        }

        public float Balance
        {
            get { return this.balance; }
            set { this.balance = value; base.Balance=((double)value); }
        }

        public string AudioRenderer
        {
            get { return this.audioRenderer; }
            set { this.audioRenderer = value; }
        }

        public void Play()
        {
            // Unmutes because Initialize may have left the element muted.
            IsMuted = false;
            base.Play();
        }

        public void Initialize()
        {
            IsMuted = true;
            base.Play();
            Stop();
            // A call while the timer is running leaves its countdown as it is.
            if (!this.initializeTimer.IsEnabled) this.initializeTimer.Start();
        }

        private void initializeTimer_Tick(object sender, EventArgs e)
        {
            this.initializeTimer.Stop();
            // Two seconds after Initialize, sound returns even if Play was never called.
            IsMuted = false;
        }

        /// <summary>
        /// Interface events are forwarded to the element's own routed events.
        /// </summary>
        event System.Windows.RoutedEventHandler IVideoPlayer.MediaOpened
        {
            add { MediaOpened += value; }
            remove { MediaOpened -= value; }
        }

        event System.Windows.RoutedEventHandler IVideoPlayer.MediaEnded
        {
            add { MediaEnded += value; }
            remove { MediaEnded -= value; }
        }

        event System.Windows.SizeChangedEventHandler IVideoPlayer.SizeChanged
        {
            add { base.SizeChanged += value; }
            remove { base.SizeChanged -= value; }
        }

        event System.Windows.DragEventHandler IVideoPlayer.Drop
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

        System.Windows.Point IVideoPlayer.TranslatePoint(System.Windows.Point point, System.Windows.UIElement relativeTo)
        {
            return TranslatePoint(point, relativeTo);
        }

        void IVideoPlayer.Close()
        {
            Close();
        }

        void IMediaPlayer.Pause()
        {
            Pause();
        }

        void IMediaPlayer.Stop()
        {
            Stop();
        }

        void IMediaPlayer.Close()
        {
            Close();
        }
    }

}
