using NAudio.Utils;
using NAudio.Wave;
using System;
using mediaplayer;


namespace Lantalix.Media
{
	/// <summary>
	/// Simple Volume Sample Provider
	/// Allows you to change volume
	/// Assumes stereo reading
	/// </summary>
	public class VolumeSampleProvider : ISampleProvider
	{
		#region Variable

		private readonly ISampleProvider sourceProvider;
		private float volume;
		/// <summary>
		/// 0 means center - it means, the power is half per channel
		/// -1 full left
		/// 1 full right;
		/// </summary>
		private float balance;

		private float leftVolume;
		private float rightVolume;
		private MixingMode mixingMode;
		private float[] sourceBuffer;

		public enum MixingMode
		{
			stereo,
			mixchannels,
			mixtoleft,
			mixtoright
		}

		#endregion
		/// <summary>
		/// Initializes a new instance of VolumeSampleProvider
		/// </summary>
		/// <param name="src">Source Sample Provider, must be IEEE float</param>
		public VolumeSampleProvider(ISampleProvider src)
		{
			this.sourceProvider = src;
			this.volume = 1;
			this.leftVolume = 1;
			this.rightVolume = 1;
		}
		/// <summary>
		/// WaveFormat
		/// </summary>
		public WaveFormat WaveFormat
		{
			get { return this.sourceProvider.WaveFormat; }
		}

		public MixingMode StereoBehaviour
		{
			get { return this.mixingMode; }
			set { this.mixingMode = value; }
		}

		/// <summary>
		/// Balance
		/// 0 means center - it means, the power is half per channel
		/// -1 full left
		/// 1 full right
		/// </summary>
		public float Balance
		{
			get { return this.balance; }
			set
			{

				if (value < -1 || value > 1)
				{
					throw new ArgumentOutOfRangeException(OutlineHelper.ReplacePath(1276), OutlineHelper.ReplacePath(1287));
				}
				this.balance = value;
				this.RecalculateEffectiveVolumes();
			}
		}
		
		/// <summary>
		/// Volume
		/// Range 0.0..1.0
		/// </summary>
		public float Volume
		{
			get { return this.volume; }
			set
			{
				if (value < 0 || value > 1)
				{
					throw new ArgumentOutOfRangeException(OutlineHelper.ReplacePath(1276), OutlineHelper.ReplacePath(1360));
				}
				this.volume = value;
				this.RecalculateEffectiveVolumes();
			}
		}

		/// <summary>
		/// This recalculates the final left and right channel volumes
		/// based on the balance and volume settings.
		/// </summary>
		private void RecalculateEffectiveVolumes()
		{
			// Balance only attenuates the opposite side: 0.5 gives left 0.5*volume and right full
			// volume, so the centre keeps both channels at full volume.
			this.leftVolume = this.volume * (this.balance <= 0 ? 1.0f : 1.0f - this.balance);		// if the balance is negative, we know, it should be played from left to right channels also
			this.rightVolume = this.volume * (this.balance >= 0 ? 1.0f : 1.0f + this.balance);
		}

		/// <summary>
		/// Read fromsource
		/// </summary>
		public int Read(float[] buffer, int offset, int count)
		{
			this.sourceBuffer = BufferHelpers.Ensure(this.sourceBuffer, count);
			int samplesRead = this.sourceProvider.Read(this.sourceBuffer, 0, count);

			int outIndex = offset;
			// Works on stereo pairs; an odd trailing sample is dropped.
			for (int n = 0; n < samplesRead - 1; n += 2)
			{
				if (this.StereoBehaviour == MixingMode.stereo)
				{
					buffer[outIndex++] = this.leftVolume * this.sourceBuffer[n + 0];
					buffer[outIndex++] = this.rightVolume * this.sourceBuffer[n + 1];
				}
				else
				{
					// Averaging the two weighted channels keeps the mix within the range of a
					// single channel.
					float value = 0.5f * this.leftVolume * this.sourceBuffer[n + 0] + 0.5f * this.rightVolume * this.sourceBuffer[n + 1];

					switch (this.StereoBehaviour)
					{
						case MixingMode.mixchannels:
							buffer[outIndex++] = value;
							buffer[outIndex++] = value;
							break;
						case MixingMode.mixtoleft:
							buffer[outIndex++] = value;
							buffer[outIndex++] = 0;
							break;
						case MixingMode.mixtoright:
							buffer[outIndex++] = 0;
							buffer[outIndex++] = value;
							break;
					}
				}


			}
			// Reports the number of samples written to buffer.
			return outIndex - offset;
		}
	}
}
