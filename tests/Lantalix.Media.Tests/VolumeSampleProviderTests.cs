using System;
using NAudio.Wave;
using Xunit;

namespace Lantalix.Media.Tests
{
    public class VolumeSampleProviderTests
    {
        // Three stereo frames of left 0.8 and right 0.2.
        private class StereoSource : ISampleProvider
        {
            private int left = 6;
            public WaveFormat WaveFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(44100, 2);

            public int Read(float[] buffer, int offset, int count)
            {
                int n = Math.Min(count, left);
                for (int i = 0; i < n; i++)
                    buffer[offset + i] = i % 2 == 0 ? 0.8f : 0.2f;
                left -= n;
                return n;
            }
        }

        // Volume 0.5 and balance 0.5 give left 0.25 and right 0.5; a mix is 0.5 * (0.25 * 0.8 + 0.5 * 0.2).
        [Theory]
        [InlineData(VolumeSampleProvider.MixingMode.stereo, 0.2f, 0.1f)]
        [InlineData(VolumeSampleProvider.MixingMode.mixchannels, 0.15f, 0.15f)]
        [InlineData(VolumeSampleProvider.MixingMode.mixtoleft, 0.15f, 0f)]
        [InlineData(VolumeSampleProvider.MixingMode.mixtoright, 0f, 0.15f)]
        public void Read_AppliesModeVolumeAndBalance_AndReturnsSamplesWritten(VolumeSampleProvider.MixingMode mode, float left, float right)
        {
            var provider = new VolumeSampleProvider(new StereoSource()) { Volume = 0.5f, Balance = 0.5f, StereoBehaviour = mode };
            var buffer = new float[10];

            int count = provider.Read(buffer, 2, 8);

            Assert.Equal(6, count);
            for (int i = 2; i < 8; i += 2)
            {
                Assert.Equal(left, buffer[i], 5);
                Assert.Equal(right, buffer[i + 1], 5);
            }
            Assert.Equal(0f, buffer[8]);
        }
    }
}
