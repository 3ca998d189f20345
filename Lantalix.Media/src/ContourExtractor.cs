using System;
using System.Windows.Threading;
using NAudio.Wave;
using System.ComponentModel;
using System.IO;
using Lantalix.Util.Logging;
using Lantalix.Util;
using mediaplayer;

namespace Lantalix.Media
{
    /// <summary>
    /// Runs waveform contour extraction on a BackgroundWorker. Only one extraction runs at a time,
    /// and a new request made while busy replaces the running one.
    /// </summary>
    public class ContourExtractor
    {
        /// <summary>
        /// Delegate used for notifications during the contour extraction.
        /// </summary>
        /// <param name="info">ContourInfo object with the relevant data.</param>
        public delegate void ContourHandler(ContourInfo info);
        /// <summary>
        /// Subscribe to this event to be notified when new data is ready.
        /// While in this event, the destination object can be changed if needed.
        /// </summary>
        public event ContourHandler ExtractionOngoing;
        /// <summary>
        /// This event is raised just after the extraction of the waveform contour is finished.
        /// </summary>
        public event ContourHandler ExtractionFinished;

        BackgroundWorker m_extractor;
        /// <summary>
        /// Path of a request that arrived while the worker was busy. An empty string means nothing
        /// is queued. Together with m_queuedTrackID and m_queuedExtraDelay, it is consumed in
        /// ExtractionCompleted.
        /// </summary>
        string m_queuedPath="";
        int m_queuedTrackID;
        int m_queuedExtraDelay;



        /// <summary>
        /// Specifies which track should be used for the contour extraction.
        /// </summary>
        public enum EnumTrack
        {
            left,
            right,
            stereo
        }
        
        /// <summary>
        /// Progress and completion handlers are raised through the BackgroundWorker, so they run on
        /// the thread that called RunWorkerAsync when that thread has a synchronization context,
        /// such as the UI thread.
        /// </summary>
        public ContourExtractor()
        {
            // initialize background worker 
            m_extractor = new BackgroundWorker();
            m_extractor.WorkerReportsProgress = true;
            m_extractor.WorkerSupportsCancellation = true;
            m_extractor.DoWork += new DoWorkEventHandler(ExtractContour);
            m_extractor.ProgressChanged += new ProgressChangedEventHandler(ReportProgress);
            m_extractor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExtractionCompleted);
        }
        /// <summary>
        /// Abort the extraction task.
        /// The extraction finished event is still raised, without contours.
        /// </summary>
        public void Abort()
        {
            // A request queued while busy is dropped too, so nothing starts after the abort.
            m_queuedPath = "";
            if (m_extractor.IsBusy)
                m_extractor.CancelAsync();
        }
        /// <summary>
        /// Indicates whether the extractor object is busy or not(extracting a waveform)
        /// </summary>
        public bool IsBusy
        {
            get { return m_extractor.IsBusy; }
        }
        /// <summary>
        /// Starts the extraction of the waveform contour.
        /// When an extraction is running, it is cancelled and restarted with the new file.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="track"></param>
        /// <param name="extraDelay">Number of ms that should be added before the start of the contour</param>
        public void RunAsync(string path, EnumTrack track, int extraDelay = 0) 
        {
            // A BackgroundWorker cannot be started twice. The new request is stored and the
            // running one is cancelled, and ExtractionCompleted then starts the stored request.
            // Several calls before completion keep only the last one.
            if (m_extractor.IsBusy)
            {
                m_queuedPath = path; 
                m_queuedTrackID = (int)track;
                m_queuedExtraDelay = extraDelay;

                m_extractor.CancelAsync(); // if we are busy, we restart the work
                return; 
            }
            m_extractor.RunWorkerAsync(new ContourInfo(path, track, extraDelay));
        }
        /// <summary>
        /// This method works in a separate thread to avoid locking of the user interface.
        /// This method is also capable of canceling its work.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ExtractContour(object sender, DoWorkEventArgs e)
        {
            // get the info from the argument
            ContourInfo info = (ContourInfo)e.Argument;
            // The result is set before any work, so ExtractionFinished always receives this info
            // object, even after cancellation or an exception.
            e.Result = info;

            // define some objects to read the audio and create contours
            WaveStream reader = null;
            BackgroundWorker worker = sender as BackgroundWorker;
            DateTime lastTimeReport = DateTime.Now;

            // start the extraction
            try
            {
                // initialize the audio reader
                reader = new MediaFoundationReader(info.Path);

                // only continue when the reader is ready
                if (reader != null)
                {
                    LoggerService.Logger.Log(Category.MEDIA, "Extracting contour...", Severity.verbose);
                    int extractedSamples = 0;

                    // get some metadata, needed to interpret the samples
                    bool mono = reader.WaveFormat.Channels == 1;
                    // The sample count is per channel and includes the leading pause. For example,
                    // 10 s at 44100 Hz with ExtraDelay 500 gives 441000 + 22050 = 463050.
                    int totalSampleCount = (int)Math.Round(reader.TotalTime.TotalSeconds * reader.WaveFormat.SampleRate);
                    int extraPauseSampleCount = (int)(Math.Round(info.ExtraDelay / 1000.0 * reader.WaveFormat.SampleRate));
                    totalSampleCount += extraPauseSampleCount;
                    // initialize contour generators for left and right channel (used for stereo also)
                    ContourGenerator left = new ContourGenerator(totalSampleCount);
                    ContourGenerator right = new ContourGenerator(totalSampleCount);

                    // add the extra pause before the start
                    info.LeftContour = left.Contour;
                    info.RightContour = right.Contour;
                    // The pause is fed to the generators as a buffer of zeros, one per sample of
                    // every channel, so the contour starts with silence.
                    if (extraPauseSampleCount > 0)
                    {
                        extractedSamples += extraPauseSampleCount * reader.WaveFormat.BlockAlign;
                        short[] emptyShortBuffer = new short[extraPauseSampleCount * reader.WaveFormat.Channels];
                        SamplesPostProcess(left, right, info.Track, mono, emptyShortBuffer.Length, emptyShortBuffer);
                    }
                    // load the raw pcm data in blocks of four seconds
                    Byte[] block = new byte[reader.WaveFormat.AverageBytesPerSecond * 4];
                    // The WaveBuffer shares the byte array, so ShortBuffer reads each block as
                    // 16-bit samples without copying.
                    WaveBuffer waveBuffer = new WaveBuffer(block);
                    waveBuffer.ByteBufferCount = block.Length;
                    while (!worker.CancellationPending)
                    {
                        // quit the loop when all audio has been processed
                        int readCount = reader.Read(block, 0, block.Length);
                        if (readCount == 0)
                            break;
                        extractedSamples += readCount;

                        // two bytes per 16 bit sample
                        int sampleCount = readCount / 2;

                        
                        // update the contours
                        if (SamplesPostProcess(left, right, info.Track, mono, sampleCount, waveBuffer.ShortBuffer))
                        {
                            // a new thumbnail value is available
                            // inform the user interface about the progress, by raising an event
                            // but don't do it too often, only every second
                            TimeSpan processingTime = DateTime.Now.Subtract(lastTimeReport);
                            // Throttles UI notifications to at most about one per second, whatever
                            // the block rate.
                            if (processingTime.TotalSeconds > 1)
                            {
                                // extractedSamples counts bytes; BlockAlign is the bytes of one sample of all channels.
                                worker.ReportProgress((int)(100L * extractedSamples / ((long)totalSampleCount * reader.WaveFormat.BlockAlign)), info);
                                lastTimeReport = DateTime.Now;
                            }
                        }
                    }
                    reader.Close();
                    // stop extraction when the task should be stopped(and destroy the data collected)
                    if (worker.CancellationPending)
                    {
                        info.LeftContour = null;
                        info.RightContour = null;
                        LoggerService.Logger.Log(Category.MEDIA, $"Contour extracting is stopped", Severity.verbose);
                    }
                    else
                    {
                        // SaveContour runs inside the try. An exception from it, such as a path
                        // without a '.', is logged here and the contours are cleared.
                        SaveContour(info);
                        LoggerService.Logger.Log(Category.MEDIA, $"Contour extracted", Severity.verbose);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.MEDIA, ex, $"ContourExtractor engine failed to run for file = {info.Path}", true);
                info.LeftContour = null;
                info.RightContour = null;
            }
            finally
            {
                if (reader != null)
                    reader.Dispose();
            }

        }

        /// <summary>
        /// Calculates a new maximum (or minimum) for the left and right channel.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="track"></param>
        /// <param name="mono"></param>
        /// <param name="sampleCount"></param>
        /// <param name="samples"></param>
        /// <returns></returns>
        bool SamplesPostProcess(ContourGenerator left, ContourGenerator right, 
            EnumTrack track, bool mono, int sampleCount, short[] samples)
        {
            bool newSample = false;
            bool discarded;
            for (int i = 0; i < sampleCount - 1; i += 2)
            {
                switch (track)
                {
                    case EnumTrack.left:
                        if (mono) // divide by 32768 to convert to the range -1..1
                        {
                            bool first, second;
                            left.AddSample(samples[i] / 32768f, out discarded, out first);
                            left.AddSample(samples[i + 1] / 32768f, out discarded, out second);
                            newSample = newSample | first | second;
                        }
                        else // divide the sum of both channels by 65536 to convert to the range -1..1
                        {
                            bool added;
                            // The average of both channels: the sum of two shorts divided by 65536
                            // stays within -1..1. For example, 32767 + 32767 gives about 0.99997.
                            left.AddSample((samples[i] + samples[i + 1]) / 65536f, out discarded, out added);
                            newSample |= added;
                        }
                        break;

                    case EnumTrack.right:
                        if (mono)
                        {
                            bool first, second;
                            right.AddSample(samples[i] / 32768f, out discarded, out first);
                            right.AddSample(samples[i + 1] / 32768f, out discarded, out second);
                            newSample = newSample | first | second;
                        }
                        else
                        {
                            bool added;
                            right.AddSample((samples[i] + samples[i + 1]) / 65536f, out discarded, out added);
                            newSample |= added;
                        }
                        break;

                    case EnumTrack.stereo:
                        if (mono)
                        {
                            bool leftFirst, rightFirst, leftSecond, rightSecond;
                            left.AddSample(samples[i] / 32768f, out discarded, out leftFirst);
                            // A mono source is copied to both contours, so stereo display shows
                            // the same outline twice.
                            right.AddSample(samples[i] / 32768f, out discarded, out rightFirst);

                            left.AddSample(samples[i + 1] / 32768f, out discarded, out leftSecond);
                            right.AddSample(samples[i + 1] / 32768f, out discarded, out rightSecond);
                            newSample = newSample | leftFirst | leftSecond | rightFirst | rightSecond;
                        }
                        else
                        {
                            bool leftAdded, rightAdded;
                            // Interleaved stereo: index i is left and i + 1 is right.
                            left.AddSample(samples[i] / 32768f, out discarded, out leftAdded);
                            right.AddSample(samples[i + 1] / 32768f, out discarded, out rightAdded);
                            newSample = newSample | leftAdded | rightAdded;
                        }
                        break;
                }
        }
            return newSample;
        
        }

        /// <summary>
        /// Used during the background operation to inform the user interface about a new progress level.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ReportProgress(object sender, ProgressChangedEventArgs e)
        {
            ContourInfo info = e.UserState as ContourInfo;
            if (info != null)
            {
                var handler = ExtractionOngoing;
                if (handler != null)
                    handler(info);
            }
        }

        /// <summary>
        /// Used to inform the user interface that the background operation has ended.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ExtractionCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A queued request is started before the cancelled one is reported. By this point the
            // worker is no longer busy, so RunWorkerAsync is allowed here.
            if(!(String.IsNullOrEmpty(m_queuedPath)))
            {
                m_extractor.RunWorkerAsync(new ContourInfo(m_queuedPath,(EnumTrack)m_queuedTrackID, m_queuedExtraDelay));
            }

            // work is complete or it has been canceld
            ContourInfo info = e.Result as ContourInfo;
            if (info != null)
            {
                var handler = ExtractionFinished;
                if (handler != null)
                    handler(info);
            }

            // Clearing here means a queued request starts only once.
            m_queuedPath = "";
        }

        /// <summary>
        /// informatie
        /// </summary>
        public class ContourInfo
        {
            private string m_path;
            private EnumTrack m_track;
            private int m_extraDelay;
            private WaveformContour m_leftContour;
            private WaveformContour m_rightContour;
            public ContourInfo(string path, EnumTrack track, int extraDelay)
            {
                Track = track;
                Path = path;
                ExtraDelay = extraDelay;
            }
             
            public string Path 
            {
                get { return m_path; }
                private set { m_path = value; }
            }
            public EnumTrack Track
            {
                get { return m_track; }
                private set { m_track = value; }
            }
            public int ExtraDelay
            {
                get { return m_extraDelay; }
                private set { m_extraDelay = value; }
            }
            /// <summary>
            /// The final contour for the left side.
            /// </summary>
            public WaveformContour LeftContour
            {
                get { return m_leftContour; }
                set { m_leftContour = value; }
            }
            /// <summary>
            /// The final contour for the right side.
            /// </summary>
            public WaveformContour RightContour
            {
                get { return m_rightContour; }
                set { m_rightContour = value; }
                        
            }
        }

        /// <summary>
        /// Saves the extracted contours next to the audio file, unless that file already exists.
        /// </summary>
        /// <param name="info"></param>
        private void SaveContour(ContourInfo info)
        {
            // The file extension is cut at the last '.'. For example, "rec.wav" becomes "rec." +
            // OutlineHelper.ContourExtension. A path without a '.' makes Substring throw.
            var finalName = info.Path.Substring(0, info.Path.LastIndexOf('.')) + "." + OutlineHelper.ContourExtension;

            // An existing outline file is never overwritten.
            if (!File.Exists(finalName))
            {
                try
                {
                    AudioMetadata saver = new AudioMetadata();
                    switch (info.Track)
                    {
                        case EnumTrack.left:
                            saver.LeftContour = info.LeftContour.MaxValues;
                            // The channel that was not extracted is saved as 800 zeros.
                            saver.RightIntContour = new int[ContourGenerator.PIXELCOUNT];
                            break;
                        case EnumTrack.right:
                            saver.LeftIntContour = new int[ContourGenerator.PIXELCOUNT];
                            saver.RightContour = info.RightContour.MaxValues;
                            break;
                        case EnumTrack.stereo:
                            saver.LeftContour = info.LeftContour.MaxValues;
                            saver.RightContour = info.RightContour.MaxValues;
                            break;
                    }

                    saver.Save(finalName);
                }
                catch { }
            }
        }
    }
}
