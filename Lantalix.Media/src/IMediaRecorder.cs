/*
 * Declares a recorder contract whose start, pause, continue and stop calls each return a bool,
 * plus two RecordingEventArgs events and monitoring calls.
 */
using System;

namespace Lantalix.Media
{
    public interface IMediaRecorder
    {
        event EventHandler<RecordingEventArgs> RecordingStarted;
        event EventHandler<RecordingEventArgs> RecordingStopped;
        string RecordingPath { get; set; }
        bool StartRecording();
        bool PauseRecording();
        bool ContinueRecording();
        bool StopRecording();
        void BeginMonitoring();
        void StopMonitoring();
    }
}
