// Stand-in for Unosquare FFME (Library, MediaElement and its event args): only the members that
// part 004 calls. Plain, as it is a video renderer: it opens nothing and shows nothing.
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using Unosquare.FFME.Common;

namespace Unosquare.FFME.Common
{
    public class MediaOpenedEventArgs : EventArgs
    {
    }

    public class MediaFailedEventArgs : EventArgs
    {
        public Exception ErrorException { get; set; }
    }
}

namespace Unosquare.FFME
{
    public static class Library
    {
        public static string FFmpegDirectory { get; set; }
    }

    public class MediaElement : UserControl
    {
        public event EventHandler<MediaOpenedEventArgs> MediaOpened;
        public event EventHandler MediaEnded;
        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public bool ScrubbingEnabled { get; set; }
        public double Volume { get; set; }
        public double Balance { get; set; }
        public TimeSpan Position { get; set; }
        public TimeSpan? NaturalDuration { get; private set; }
        public Uri Source { get; private set; }

        public Task<bool> Open(Uri uri)
        {
            return Task.FromResult(false);
        }

        public Task<bool> Play() { return Task.FromResult(false); }
        public Task<bool> Pause() { return Task.FromResult(false); }
        public Task<bool> Stop() { return Task.FromResult(false); }
        public Task<bool> Close() { return Task.FromResult(false); }
    }
}
