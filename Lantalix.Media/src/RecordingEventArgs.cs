using System;

namespace Lantalix.Media
{
    public class RecordingEventArgs : EventArgs
    {
        /// <summary>
        /// StartTime is not set here and keeps its default of 0 until assigned.
        /// </summary>
        public RecordingEventArgs(string fileName, int duration) 
        {
            FileName = fileName;
            Duration = duration;
        }
        public string FileName { get; set; }

        /// <summary>
        /// Duration of the recording in the unit of AudioCollection.TimeStep
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// START time of the recording in the unit of AudioCollection.TimeStep
        /// </summary>
        public int StartTime { get; set; }

    }
}
