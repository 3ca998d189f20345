using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System;
using Lantalix.Util.Logging;

namespace Lantalix.Media
{
    public class AudioPlayer : IMediaPlayer
    {
        private WaveStream reader;

        public event EventHandler Stopped;

        private WaveOut waveOut;

        public int PlaybackDeviceNumber { get; set; }

        public string CurrentMediafile { get; private set; }

        public VolumeSampleProvider.MixingMode StereoBehaviour { get; set; }


        private VolumeSampleProvider mixingSampleProvider;

        private volatile bool usable = false;

        public AudioPlayer()
        {
            PlaybackDeviceNumber = -1;
            volume = 1;
            balance = 0;
        }

        public void Dispose()
        {
            clearObjects();
        }

        public void SetSource(string path)
        {
            try
            {
                clearObjects();

                if (!string.IsNullOrEmpty(path))
                {
                    initializeObjects(path);

                    CurrentMediafile = path;

                    Stop();
                }
            }
            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.MEDIA, ex, "Could not set audio source: " + path);
            }
        }

        void initializeObjects(string path)
        {
            var extension = path.Substring(path.LastIndexOf("."));

            if (extension.ToLower() == ".mp3")
            {
                reader = new Mp3FileReader(path);
            }
            else
            {
                if (extension.ToLower() == ".wma")
                {
                    reader = new MediaFoundationReader(path);
                }
                else
                {
                    reader = new WaveFileReader(path);
                }
            }
            waveOut = new WaveOut();

            if (PlaybackDeviceNumber > -1)
            {
                waveOut.DeviceNumber = PlaybackDeviceNumber;
            }

            if (reader.WaveFormat.Channels == 1)
            {
                var stereo = new NAudio.Wave.SampleProviders.MonoToStereoSampleProvider(reader.ToSampleProvider());
                mixingSampleProvider = new VolumeSampleProvider(stereo);
            }
            else
            {
                mixingSampleProvider = new VolumeSampleProvider(reader.ToSampleProvider());
            }

            mixingSampleProvider.Volume = (float)Math.Pow(volume, 3);
            mixingSampleProvider.Balance = balance;
            mixingSampleProvider.StereoBehaviour = this.StereoBehaviour;
            waveOut.Init(mixingSampleProvider);
            waveOut.PlaybackStopped += WaveOut_PlaybackStopped;
            if (reader != null)
            {
                reader.Position = 0;
            }
            usable = true;
        }

        void clearObjects()
        {
            usable = false;

            if (waveOut != null)
            {
                try
                {
                    waveOut.Dispose();
                }
                catch { }
            }
            waveOut = null;

            if (reader != null)
            {
                try
                {
                    reader.Dispose();
                }
                catch { }
            }
            reader = null;
        }


        public void Play()
        {
            if (usable)
            {
                if (waveOut.PlaybackState != PlaybackState.Playing)
                {
                    waveOut.Play();
                }
            }
        }

        private void WaveOut_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            Stopped?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
            if (usable)
            {
                try
                {
                    waveOut.Pause();
                }
                catch
                {
                }
            }
        }

        public void Stop()
        {
            if (usable)
            {
                try
                {
                    waveOut.Stop();
                    reader.Position = 0;
                }
                catch
                {
                }
            }
        }

        public void Close()
        {
            if (usable)
            {
                Stop();
                try
                {
                    reader.Close();
                }
                catch { }
            }
        }

        public int Position
        {

            get
            {
                try
                {
                    if (reader != null)
                    {
                        if (reader.WaveFormat?.AverageBytesPerSecond > 0)
                        {
                            return (int)Math.Round((double)reader.Position / (double)reader.WaveFormat.AverageBytesPerSecond * 1000);
                        }
                    }
                }
                catch { }
                return 0;
            }
            set
            {
                try
                {
                    if (reader != null)
                    {
                        if (reader.WaveFormat?.AverageBytesPerSecond > 0)
                        {
                            long position = (long)Math.Round(value / 1000.0 * reader.WaveFormat.AverageBytesPerSecond);
                            position -= (position % reader.WaveFormat.BlockAlign);
                            reader.Position = position;
                        }
                    }
                }
                catch { }
            }
        }

        public int Duration
        {
            get
            {
                if (reader == null)
                {
                    return 0;
                }
                return (int)reader.TotalTime.TotalMilliseconds;
            }
        }

        private float volume;
        private float balance;

        public float Volume
        {
            get
            {
                return volume;
            }
            set
            {
                volume = value;
                if (mixingSampleProvider != null)
                {
                    mixingSampleProvider.Volume = (float)Math.Pow(volume, 3);
                }

            }
        }

        public float Balance
        {
            get
            {
                return balance;
            }
            set
            {
                balance = value;
                if (mixingSampleProvider != null)
                {
                    mixingSampleProvider.Balance = balance;
                }
            }
        }
    }
}
