/*
 * Declares the shared playback contract: transport calls, a source path, integer position and
 * duration, float volume and balance, and a ShortcutKey enum.
 */
namespace Lantalix.Media
{
    public enum ShortcutKey { PlayPause, Record, Stop, NextMarker, PreviousMarker, Enter }

    public interface IMediaPlayer
    {
        void Play();
        void Pause();
        void Stop();
        void Close();
        void SetSource(string path);
        int Position { get; set; }
        int Duration { get; }
        string CurrentMediafile { get; }
        float Volume { get; set; }
        float Balance { get; set; }
    }
}
