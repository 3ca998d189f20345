using System;
using System.ComponentModel;
using System.Linq;
using NAudio.Mixer;
using NAudio.Wave;
using Lantalix.Util.Logging;
using mediaplayer;
namespace Lantalix.Media
{
	/// <summary>
	/// Collects absolute sample values and raises MaximumCalculated with the peak once every
	/// NotificationCount samples, then starts a new window.
	/// </summary>
	public class SampleAggregator
	{
		private int notificationCount;
		public int NotificationCount 
		{ 
			get
			{
				return notificationCount;
			}

			// Setting the window size also discards the partial window, so a new count never fires
			// early on old samples.
			set
			{
				notificationCount = value;
				Reset();
			}
		}

		public SampleAggregator()
		{
		}

		void Reset()
		{
			count = 0;
			Maximum = 0;
		}

		public void Add(float value)
		{
			Maximum = Math.Max(Maximum, Math.Abs(value));
			count++;
			if (count >= notificationCount)
			{
				// A count of zero or less never raises the event; the peak keeps growing until a
				// positive count is set.
				if (notificationCount > 0)
				{
					MaximumCalculated?.Invoke(this, Maximum);
					Reset();
				}
			}
		}

		public event EventHandler<float> MaximumCalculated;
		private float Maximum;
		private int count;
	}

	/// <summary>
	/// Captures from a WaveIn device, optionally keeps one stereo channel, writes a WAV file while
	/// recording and converts it to MP3 once stopped.
	/// </summary>
	public class AudioRecorder : IMediaRecorder
	{
		private WaveIn waveIn;
		private WaveFileWriter writer;

		private SampleAggregator sampleAggregator;
		private ContourGenerator _waveformProcessor;

		private UnsignedMixerControl volumeControl;
		private WaveFormat fileWaveFormat;

		private WaveFormat captureWaveFormat;

		private int deviceNumber = -1;
		private bool generateWaveform = false;

		private bool recordPaused = false;
		private bool noConvert = false;
		private bool recordingStartReported = false;

		private int channels = 2;

		public enum ChannelsMode
		{
			Default,
			OnlyLeft,
			OnlyRight,
		};

		public enum RecordingState
		{
			Stopped,
			Monitoring,
			Recording,
			StopRequested,
		};

		private ChannelsMode requiredChannelsMode;

		public event EventHandler<float> OnPeakLevel;
		public event EventHandler<WaveformContour> OnContourChanged;
		public event EventHandler<WaveformContour> OnContourRefreshNeeded;
		public event EventHandler<RecordingEventArgs> RecordingStarted;
		public event EventHandler<RecordingEventArgs> RecordingStopped;
		public event EventHandler Mp3Converted;

		private string recordingPath;

		public string RecordingPath
		{
			get
			{
				return recordingPath;
			}
			set
			{
				recordingPath = value;
			}
		}

		private RecordingState recordState;

		public RecordingState RecordState
		{
			get
			{
				return recordState;
			}
			private set
			{
				recordState = value;
			}
		}

		public ContourGenerator RecordingContour
		{
			get
			{
				return _waveformProcessor;
			}
		}

		/// <summary>
		/// Gets or sets the recording level of the microphone, in percent.
		/// </summary>
		private double microphoneLevel = 100;
		public double MicrophoneLevel
		{
			get
			{
				return microphoneLevel;
			}
			set
			{
				microphoneLevel = value;
				if (volumeControl != null)
				{
					volumeControl.Percent = value;
				}
			}
		}

		/// <summary>
		/// Returns the Recording Time
		/// </summary>
		public TimeSpan RecordedTime
		{
			get
			{
				if (writer != null)
				{
					// Uses the header format, so with one channel kept the bytes per second are
					// half the capture rate and the time stays correct.
					return TimeSpan.FromSeconds((double)writer.Length / writer.WaveFormat.AverageBytesPerSecond);
				}

				return TimeSpan.Zero;
			}
		}
		/// <summary>
		/// Gets or sets the RecordingChannelsMode
		/// </summary>
		public ChannelsMode RecordingChannelsMode
		{
			get
			{
				return requiredChannelsMode;
			}
			set
			{
				requiredChannelsMode = value;
			}
		}
		public AudioRecorder(int audioCaptureDevice, int sampleRate, int bitDepth)
		{
			sampleAggregator = new SampleAggregator();
			sampleAggregator.MaximumCalculated += SampleAggregator_MaximumCalculated;

			recordPaused = false;
			recordingStartReported = false;
		}

		/// <summary>
		/// Initializes this class.
		/// </summary>
		/// <param name="audioCaptureDevice">Identification number of the audio device to initialize</param>
		/// <param name="sampleRate">Sample rate</param>
		/// <param name="bitDepth">Bith depth</param>
		public void Initialize(int audioCaptureDevice, int sampleRate, int bitDepth)
		{
			volumeControl = null;
			channels = 2;
			// An out-of-range device number keeps the two-channel default; BeginMonitoring only
			// refuses -1.
			if (audioCaptureDevice >= 0)
			{
				if (audioCaptureDevice < WaveIn.DeviceCount)
				{
					channels = WaveIn.GetCapabilities(audioCaptureDevice).Channels;
				}
			}
			captureWaveFormat = new WaveFormat(sampleRate, bitDepth, channels);
			fileWaveFormat = new WaveFormat(sampleRate, bitDepth, channels);

			deviceNumber = audioCaptureDevice;
		}
		
		/// <summary>
		/// Configures the recorder
		/// </summary>
		/// <param name="config">The parameters to use</param>
		public void Configure(MediaConfig config)
		{
			Initialize(config.AudioCaptureDevices.IndexOf(config.AudioCaptureDeviceName), config.AudioSampleRate, config.AudioBitDepth);
			//Volume
			this.MicrophoneLevel = config.RecordingLevel;
			// Always forces right-only capture, overriding whatever mode was set before.
			this.RecordingChannelsMode = ChannelsMode.OnlyRight;

		}
		/// <summary>
		/// Starts the waveform process
		/// </summary>
		public void StartWaveformGeneration(int length, int startTime, bool insert)
		{
			if (length > 0)
			{
				// A sample count per channel, not bytes: 2000 ms at 44100
				// Hz gives 88200.
				long lengthSamples = ((long)length * captureWaveFormat.SampleRate / 1000L);
				long startSample = ((long)startTime * captureWaveFormat.SampleRate / 1000L);
				_waveformProcessor = new ContourGenerator(lengthSamples, startSample) { InsertSamples = insert};
				generateWaveform = true;
			}
		}

		/// <summary>
		/// Stops the waveform process
		/// </summary>
		public void StopWaveformGeneration()
		{
			generateWaveform = false;
		}

		public void PauseWaveformGeneration()
		{
			generateWaveform = false;
		}

		public void ContinueWaveformGeneration(int length, int startTime)
		{
			if (_waveformProcessor != null)
			{
				long lengthSamples = ((long)length * captureWaveFormat.SampleRate) / 1000L;
				long startSample = ((long)startTime * captureWaveFormat.SampleRate) / 1000L;
				_waveformProcessor.UpdateCurrentPosition(lengthSamples, startSample); 
			}
			generateWaveform = true;
		}

		public void UpdateWaveformGeneration(bool insert)
		{
			// Throws if no contour was started with StartWaveformGeneration.
			_waveformProcessor.InsertSamples = insert;
		}

		/// <summary>
		/// Starts monitoring the microphone
		/// </summary>
		public void BeginMonitoring()
		{
			// The file holds two channels only when nothing is dropped and the device is stereo;
			// otherwise the data handler packs one channel, so the header must say mono.
			int headerChannels = requiredChannelsMode == ChannelsMode.Default && channels == 2 ? 2 : 1;
			fileWaveFormat = new WaveFormat(captureWaveFormat.SampleRate, captureWaveFormat.BitsPerSample, headerChannels);

			//See if we have any devices
			if (deviceNumber == -1)
			{
				// -1 is what Configure gets when the configured device name is not in the list.
				LoggerService.Logger.Log(Category.MEDIA, OutlineHelper.ReplacePath(941), Severity.verbose, true);
				return;
			}

			// Don't start if already monitoring or recording
			if (RecordState != RecordingState.Stopped)
			{
				LoggerService.Logger.Log(Category.MEDIA, string.Format(OutlineHelper.ReplacePath(1000), RecordState), Severity.verbose, true);
				return;
			}

			try
			{
				// Releases the device left open by the last recording's stop.
				StopMonitoring();
				//New settings
				waveIn = new WaveIn();
				waveIn.DeviceNumber = deviceNumber;
				waveIn.DataAvailable += new EventHandler<WaveInEventArgs>(waveIn_DataAvailable);
				waveIn.RecordingStopped += new EventHandler<StoppedEventArgs>(waveIn_RecordingStopped);

				waveIn.WaveFormat = captureWaveFormat;
				waveIn.StartRecording();

				//Aspect the volume level of the microphone
				SetVolumeDevice();
				RecordState = RecordingState.Monitoring;
				// Peak events fire four times a second per channel, e.g. 11025 samples at 44100
				// Hz; with stereo samples interleaved they arrive twice as often.
				sampleAggregator.NotificationCount = captureWaveFormat.SampleRate / 4;
			}
			catch (Exception e)
			{
				LoggerService.Logger.Log(Category.MEDIA, e, OutlineHelper.ReplacePath(1132), true);
			}
		}

		/// <summary>
		/// Stops monitoring the microphones
		/// </summary>
		public void StopMonitoring()
		{
			if (waveIn != null)
			{
				waveIn.DataAvailable -= waveIn_DataAvailable;
				waveIn.RecordingStopped -= waveIn_RecordingStopped;
				waveIn.Dispose();
				waveIn = null;
				// With the stop handler detached, a recording still running is closed here so its
				// header is written.
				writer?.Dispose();
				// State only resets when a device was open; with no device it keeps its current
				// value.
				RecordState = RecordingState.Stopped;
			}
		}

		/// <summary>
		/// Starts recording. Monitoring has to be started before - otherwise does nothing.
		/// </summary>
		/// <returns>true if succeeded</returns>
		public bool StartRecording()
		{
			recordPaused = false;
			recordingStartReported = false;
			// Flags are cleared first so a refused start still leaves pause off.
			if (RecordState != RecordingState.Monitoring)
			{
				return false;
			}

			var wavPath = RecordingPath.Replace(OutlineHelper.ReplacePath(721), OutlineHelper.ReplacePath(712));

			writer = new WaveFileWriter(wavPath, fileWaveFormat);
			RecordState = RecordingState.Recording;
			return true;
		}

		/// <summary>
		/// Initiates recording to b stopped. Usage - after StopRecording, you have to wait for the event to be sure that no more data occurs.
		/// </summary>
		/// <returns>true if succeeded</returns>
		public bool StopRecordingForVideo()
		{
			noConvert = true;
			return RequestStop();
		}
		/// <summary>
		/// Initiates recording to b stopped. Usage - after StopRecording, you have to wait for the event to be sure that no more data occurs.
		/// </summary>
		/// <returns>true if succeeded</returns>
		public bool StopRecording()
		{
			noConvert = false;
			return RequestStop();
		}

		private bool RequestStop()
		{
			recordPaused = false;
			if (RecordState == RecordingState.Recording)
			{
				RecordState = RecordingState.StopRequested;
				// Stopping is asynchronous: the writer is closed only in waveIn_RecordingStopped,
				// and buffers still arriving are written while in StopRequested.
				waveIn.StopRecording();
				return true;
			}
			return false;
		}

		public bool PauseRecording()
		{
			recordPaused = true;
			// Clearing the flag makes the next written buffer raise RecordingStarted again after a
			// resume.
			recordingStartReported = false;
			return false;
		}

		public bool ContinueRecording()
		{
			recordPaused = false;
			recordingStartReported = false;
			return false;
		}

		private void waveIn_RecordingStopped(object sender, StoppedEventArgs e)
		{
			RecordState = RecordingState.Stopped;

			// Length and name are read before Close because the writer can no longer report them
			// afterwards.
			var duration = (int)(writer?.TotalTime.TotalMilliseconds ?? 0);
			var lastFileName = writer?.Filename ?? "";
			writer?.Close();
			writer?.Dispose();
			
			// Video recordings skip both the stop event and the MP3 conversion.
			if (!noConvert)
			{
				RecordingStopped?.Invoke(this, new RecordingEventArgs(RecordingPath, duration));
				var converter = new BackgroundWorker();
				converter.DoWork += Converter_DoWork;
				converter.RunWorkerAsync(lastFileName);
			}
		}

		private void Converter_DoWork(object sender, DoWorkEventArgs e)
		{
			AudioConverter.ConvertToMp3((string)e.Argument);
			// Raised on the worker thread, not the thread that stopped recording.
			Mp3Converted?.Invoke(this, EventArgs.Empty);
		}

		private void SetVolumeDevice()
		{
			try
			{
				int waveInDeviceNum = waveIn.DeviceNumber;

				// There are more devices on windows Vista and Win7 - but we don' have to handle them - On these operating systems
				// it is a user problem to associate the REC line with the microphone...

				if (Environment.OSVersion.Version.Major >= 6)// Vista and over
				{
					var dataMixer = waveIn.GetMixerLine();
					foreach (var ctrl in dataMixer.Controls)
					{
						if (ctrl.ControlType == MixerControlType.Volume)
						{
							volumeControl = ctrl as UnsignedMixerControl;
							// Reapplies the stored level to the control just found.
							MicrophoneLevel = microphoneLevel;
							break;
						}
					}
				}
				else
				{
					var mixer = new NAudio.Mixer.Mixer(waveInDeviceNum);

					foreach (var dest in mixer.Destinations.Where(n => n.ComponentType == MixerLineComponentType.DestinationWaveIn))
					{
						foreach (var source in dest.Sources.Where(n => n.ComponentType == MixerLineComponentType.SourceMicrophone))
						{
							foreach (var dataControl in source.Controls.Where(n => n.ControlType == MixerControlType.Volume))
							{
								volumeControl = dataControl as UnsignedMixerControl;
								MicrophoneLevel = microphoneLevel;
								// Leaves only the innermost loop; later microphone sources can
								// still replace the control.
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				LoggerService.Logger.Log(Category.MEDIA, ex, OutlineHelper.ReplacePath(1203), true);
			}
		}

		void SampleAggregator_MaximumCalculated(object sender, float e)
		{
			if (OnPeakLevel != null)
			{
				OnPeakLevel(this, e);
			}
		}

		

		void waveIn_DataAvailable(object sender, WaveInEventArgs e)
		{
			var buffer = e.Buffer;
			var bytesRecorded = e.BytesRecorded;

			if (channels == 2)
			{
				if (requiredChannelsMode != ChannelsMode.Default)
				{
					// Assumes 16-bit frames of 4 bytes. Packs the chosen channel's 2 bytes into
					// the front half in place; the write index never passes the read index, so
					// unread data is not overwritten.
					for (var index = 0; index < bytesRecorded - 3; index += 4)
					{
						buffer[index / 2] = requiredChannelsMode == ChannelsMode.OnlyLeft ? buffer[index] : buffer[index + 2];
						buffer[index / 2 + 1] = requiredChannelsMode == ChannelsMode.OnlyLeft ? buffer[index + 1] : buffer[index + 3];
					}
					bytesRecorded = bytesRecorded / 2;
				}
			}

			if (!recordPaused)
			{
				if (RecordState == RecordingState.Recording || RecordState == RecordingState.StopRequested)
				{
					if (!recordingStartReported)
					{
						recordingStartReported = true;
						if (RecordState == RecordingState.Recording)
						{
							RecordingStarted?.Invoke(this, new RecordingEventArgs(RecordingPath, 0));
						}
					}

					if (bytesRecorded > 0)
					{
						writer?.Write(buffer, 0, bytesRecorded);
					}
					else if (RecordState == RecordingState.Recording)
					{
						// An empty buffer ends the recording; one after a stop request leaves that
						// request's no-convert flag alone.
						StopRecording();
					}
				}
			}

			// Peak and waveform treat every 2 bytes as one 16-bit sample, after the channel
			// packing above, so they reflect what is written to the file.
			for (var index = 0; index < bytesRecorded; index += 2)
			{
				var intValue = (short)((buffer[index + 1] << 8) |
								 buffer[index + 0]);
				// Dividing by 32768 maps -32768..32767 into -1.0..just under 1.0.
				var sample = (float)intValue / 32768f;
				sampleAggregator.Add(sample);

				if (generateWaveform && _waveformProcessor != null)
				{
					bool newContour;
					bool requiresRefresh;

					_waveformProcessor.AddSample(sample, out newContour, out requiresRefresh);

					if (newContour)
					{ 
						OnContourChanged?.Invoke(this, _waveformProcessor.Contour); 
					}

					if (requiresRefresh)
					{ 
						OnContourRefreshNeeded?.Invoke(this, _waveformProcessor.Contour); 
					}
				}
			}
		}
	}
}
