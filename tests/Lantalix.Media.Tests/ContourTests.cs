using System;
using System.Collections.Generic;
using System.IO;
using Lantalix.Util;
using Xunit;

namespace Lantalix.Media.Tests
{
    public class ContourTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "contour_" + Guid.NewGuid().ToString("N"));

        public ContourTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Generator_BuildsColumnPeaks_AndSidecarRoundTripsWithGain()
        {
            // 1600 samples over 800 columns: two samples per column, here 0.3 and -0.1, then 0.6 and -0.4.
            var generator = new ContourGenerator(1600);
            bool added, refresh, anyRefresh = false;
            for (int i = 0; i < 1600; i++)
            {
                float value = i < 800 ? (i % 2 == 0 ? 0.3f : -0.1f) : (i % 2 == 0 ? 0.6f : -0.4f);
                generator.AddSample(value, out added, out refresh);
                anyRefresh |= refresh;
            }
            Assert.True(anyRefresh);
            Assert.Equal(0.3f, generator.Contour.MaxValues[0]);
            Assert.Equal(-0.1f, generator.Contour.MinValues[0]);
            Assert.Equal(0.6f, generator.Contour.MaxValues[799]);

            string media = Path.Combine(dir, "rec.mp3");
            Assert.True(generator.Save(media, true));
            Assert.False(generator.Save(media, true));
            string sidecar = Path.Combine(dir, "rec" + mediaplayer.OutlineHelper.ReplacePath(1429));
            var loaded = AudioMetadata.Load(sidecar);
            Assert.Equal(0.3f, loaded.LeftContour[0]);
            Assert.Equal(0.6f, loaded.LeftContour[799]);
            Assert.Equal(new int[800], loaded.RightIntContour);

            AudioMetadata.ApplyGain(sidecar, 2, 1);
            loaded = AudioMetadata.Load(sidecar);
            Assert.Equal(600, loaded.LeftIntContour[0]);
            Assert.Equal(1000, loaded.LeftIntContour[799]);
        }

        [Fact]
        public void InsertSilence_PutsSilenceAtItsTime_AndKeepsTheWidth()
        {
            var contour = new WaveformContour(new float[] { 1, 1, 1, 1, 1, 1, 1, 1 });

            // 1000 ms of silence at the start of a 2000 ms timeline: the first half becomes silent.
            contour.InsertSilence(0, 1000, 2000);

            Assert.Equal(new float[] { 0, 0, 0, 0, 1, 1, 1, 1 }, contour.MaxValues);
            Assert.Equal(new float[] { 0, 0, 0, 0, -1, -1, -1, -1 }, contour.MinValues);
        }

        [Fact]
        public void InsertSilence_OverTheWholeTimeline_LeavesOnlySilence()
        {
            var contour = new WaveformContour(new float[] { 1, 1, 1, 1 });

            contour.InsertSilence(0, 2000, 2000);

            Assert.Equal(new float[4], contour.MaxValues);
            Assert.Equal(new float[4], contour.MinValues);
        }
    }
}
