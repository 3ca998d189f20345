using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lantalix.Media;
using Xunit;

namespace Lantalix.Common.Tests
{
    public class RecordingMetadataTests : IDisposable
    {
        private readonly string dir = (Path.GetTempPath() + "metadata_" + Guid.NewGuid().ToString("N")).Replace('/', '\\');

        public RecordingMetadataTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MetadataRoundTrip()
        {
            var meta = new RecordingMetadata { FileName = "talk.mp4", MediaType = RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio, TypeOfInterpreting = RecordingMetadata.InterpretingType.Consecutive };
            meta.AddMarkerAt(5000, RecordingMetadata.MarkerType.feedback, 2).Comment = "pace";
            meta.AddSegmentAt(3000);
            meta.AddSegmentAt(3050);
            meta.VersionList.Add("talk-v1.wav");
            meta.Save(dir);

            var loaded = RecordingMetadata.Load(dir);
            Assert.Equal(RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio, loaded.MediaType);
            Assert.Equal(RecordingMetadata.InterpretingType.Consecutive, loaded.TypeOfInterpreting);
            var marker = Assert.Single(loaded.MarkerList);
            Assert.Equal((5000, 2, RecordingMetadata.MarkerType.feedback, "pace"), (marker.Position, marker.StudentPosition, marker.Type, marker.Comment));
            Assert.Equal(3000, Assert.Single(loaded.SegmentList).Position);
            Assert.Equal(new[] { "talk-v1.wav" }, loaded.VersionList);
        }

        [Fact]
        public void VersionRoundTrip()
        {
            var recording = dir + @"\talk-v1.wav";
            var version = new RecordingVersion("talk-v1.wav", true) { Slices = new List<RecordingSlice> { new RecordingSlice(0, 1500), new RecordingSlice(4000, 500) } };
            version.MarkerList.Add(new Marker(1200, 1, RecordingMetadata.MarkerType.attentionpoint));
            version.SegmentList.Add(new Segment(800));
            version.Save(recording);

            var loaded = RecordingVersion.Load(recording);
            Assert.True(loaded.Chosen);
            Assert.Equal(2000, loaded.GetTotalDuration());
            Assert.Equal(1200, Assert.Single(loaded.MarkerList).Position);
            Assert.Equal(800, Assert.Single(loaded.SegmentList).Position);
        }
    }
}
