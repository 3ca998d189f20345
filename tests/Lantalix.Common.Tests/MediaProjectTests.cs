using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lantalix.Media;
using Xunit;

namespace Lantalix.Common.Tests
{
    public class MediaProjectTests : IDisposable
    {
        // backslash paths, as the program builds them (MONO_IOMAP=all maps them)
        private readonly string dir = (Path.GetTempPath() + "project_" + Guid.NewGuid().ToString("N")).Replace('/', '\\');

        public MediaProjectTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Touch(string path)
        {
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 0, 255 });
            return path;
        }

        [Fact]
        public void CreateAddChooseSaveLoadRemove()
        {
            var source = Touch(dir + @"\talk.wav");
            var project = new MediaProject("tester") { VersionName = "Version {0}" };
            Assert.True(project.CreateNew(source, dir + @"\work\", false, false, false, "talk"));
            Assert.Equal(RecordingMetadata.RecordingMediaType.SourceAudioStudentAudio, project.Metadata.MediaType);

            project.AddRecordedVersion(Touch(project.FileLocation + @"\talk-v1.wav"), 1, new List<RecordingSlice> { new RecordingSlice(0, 1000) });
            project.AddRecordedVersion(Touch(project.FileLocation + @"\talk-v2.wav"), 2, new List<RecordingSlice> { new RecordingSlice(0, 2000) });
            project.ChooseRecordedVersion(1);
            Assert.True(project.Save(dir + @"\talk.iqmp", out string err), err);
            // a failed save over it (a recording still open) keeps the saved file
            using (new FileStream(project.FileLocation + @"\talk.wav", FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.False(project.Save(dir + @"\talk.iqmp", out err));

            Directory.CreateDirectory(dir + @"\work2");
            var loaded = new MediaProject("tester") { VersionName = "Version {0}" };
            Assert.True(loaded.Load(dir + @"\talk.iqmp", dir + @"\work2\"));
            Assert.Equal(new[] { "talk-v1.wav", "talk-v2.wav" }, loaded.Metadata.VersionList);
            Assert.Equal(new[] { "talk.wav", "talk-v1.wav", "talk-v2.wav" }, loaded.Recordings.Select(r => Path.GetFileName(r.RecordingFile)));
            Assert.Equal(1, loaded.GetChosenOrLastVersion().Position);
            Assert.Equal(1000, loaded.GetChosenOrLastVersion().VersionMetaData.GetTotalDuration());

            Assert.True(loaded.RemoveRecordedVersion(1));
            Assert.Equal(new[] { "talk-v2.wav" }, loaded.Metadata.VersionList);
            Assert.Equal(1, loaded.Recordings[1].Position);
            Assert.Equal("Version 1", loaded.Recordings[1].StudentName);
        }

        [Fact]
        public void ProjectWithoutSourceSavesAndLoads()
        {
            var project = new MediaProject("tester");
            Assert.True(project.CreateNew(dir + @"\none.wav", dir + @"\work\", false, false, false, "blank"));
            Assert.True(project.Save(dir + @"\blank.iqmp", out string err), err);
            Assert.True(new MediaProject("tester").Load(dir + @"\blank.iqmp", dir + @"\"));
        }

        [Fact]
        public void UpdatePositionKeepsAFolderItCannotRename()
        {
            var file = Touch(Directory.CreateDirectory(dir + @"\_03 - Anna").FullName + @"\talk.wav");
            new Recording { Position = 203, StudentName = "Anna", RecordingFile = file }.UpdatePosition(2);
            Assert.True(File.Exists(file));
        }
    }
}
