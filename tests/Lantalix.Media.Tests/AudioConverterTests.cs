using System;
using System.IO;
using Lantalix.FFMpeg;
using NAudio.Wave;
using Xunit;

namespace Lantalix.Media.Tests
{
    public class AudioConverterTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "converter_" + Guid.NewGuid().ToString("N"));

        public AudioConverterTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ConvertToMp3_WritesPlayableMp3_AndDeletesTheWav()
        {
            // 1.5 s of a 440 Hz tone, 16 bit mono at 22050 Hz, as the recorder writes it.
            string wav = Path.Combine(dir, "rec.wav");
            using (var writer = new WaveFileWriter(wav, new WaveFormat(22050, 16, 1)))
                for (int i = 0; i < 33075; i++)
                    writer.WriteSample((float)Math.Sin(2 * Math.PI * 440 * i / 22050) * 0.5f);

            Assert.True(AudioConverter.ConvertToMp3(wav));

            string mp3 = Path.Combine(dir, "rec.mp3");
            Assert.False(File.Exists(wav));
            Assert.InRange(FFMpegExe.GetMediaLength(mp3).TotalSeconds, 1.4, 1.7);
        }

        [Fact]
        public void ConvertToMp3_ReportsFailureForAMissingWav()
        {
            Assert.False(AudioConverter.ConvertToMp3(Path.Combine(dir, "missing.wav")));
            Assert.False(File.Exists(Path.Combine(dir, "missing.mp3")));
        }
    }
}
