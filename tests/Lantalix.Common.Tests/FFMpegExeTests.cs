using System;
using System.IO;
using System.Threading.Tasks;
using Lantalix.FFMpeg;
using Xunit;

namespace Lantalix.Common.Tests
{
    public class FFMpegExeTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ffmpegexe_" + Guid.NewGuid().ToString("N"));

        public FFMpegExeTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // 2 s of 160x120 video and a 1.5 s audio track
        private string MakeVideo()
        {
            var file = Path.Combine(dir, "clip.mp4");
            Assert.True(FFMpegExe.ExecuteAndCheckResult($"-y -f lavfi -i testsrc=size=160x120:rate=10:duration=2 -f lavfi -i sine=duration=1.5 -pix_fmt yuv420p -c:v mpeg4 -c:a aac \"{file}\"", file));
            return file;
        }

        [Fact]
        public void ExecuteAndCheckResult_FailsWhenFfmpegFails()
        {
            var output = Path.Combine(dir, "out.wav");
            Assert.False(FFMpegExe.ExecuteAndCheckResult($"-y -i \"{Path.Combine(dir, "missing.wav")}\" \"{output}\"", output));
        }

        [Fact]
        public void GetMediaLength_ReadsContainerDuration()
        {
            var length = FFMpegExe.GetMediaLength(MakeVideo());
            Assert.InRange(length.TotalSeconds, 1.9, 2.1);
        }

        [Fact]
        public void GetMediaLengthOfTrack_ReadsAudioTrack()
        {
            var length = FFMpegExe.GetMediaLengthOfTrack(MakeVideo(), true);
            Assert.InRange(length.TotalSeconds, 1.4, 1.6);
        }

        [Fact]
        public void GetVideoDimensionsAndPixelFormat()
        {
            var file = MakeVideo();
            Assert.Equal("160x120", FFMpegExe.GetVideoDimensions(file));
            Assert.Equal("yuv420p", FFMpegExe.GetPixelFormat(file));
        }

        [Fact]
        public async Task Normalize_RaisesQuietFileOnce()
        {
            // lavfi's sine peaks at -18 dB
            var file = Path.Combine(dir, "quiet.wav");
            Assert.True(FFMpegExe.ExecuteAndCheckResult($"-y -f lavfi -i sine=duration=1 \"{file}\"", file));
            Assert.True(await FFMpegExe.Normalize(file) > 1.1);
            // now near full scale: a second pass has nothing left to raise and leaves the file alone
            var normalized = File.ReadAllBytes(file);
            Assert.True(await FFMpegExe.Normalize(file) < 1.1);
            Assert.Equal(normalized, File.ReadAllBytes(file));
        }
    }
}
