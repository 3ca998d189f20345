using System;
using System.IO;
using Lantalix.FFMpeg;
using mediaplayer;
using Xunit;

namespace Lantalix.Media.Tests
{
    public class VideoProcessorTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "processor_" + Guid.NewGuid().ToString("N"));

        public VideoProcessorTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private void Make(string file, string input, string codec)
        {
            Assert.True(FFMpegExe.ExecuteAndCheckResult($"-y -f lavfi -i {input} {codec} \"{file}\"", file));
        }

        [Fact]
        public void ProcessRecording_JoinsPiecesAndMuxesTheAudio()
        {
            // A Media Foundation recording paused twice: the first piece under the recording's
            // name, the next ones as VideoRecorder.ContinueRecording names them.
            string recordingPath = Path.Combine(dir, "rec.mp4");
            string baseName = Path.Combine(dir, "rec");
            const string video = "-pix_fmt yuv420p -c:v mpeg4";
            Make(recordingPath, "testsrc=size=160x120:rate=10:duration=1", video);
            Make(String.Format("{0}_{1}{2}", baseName, 1, ".mp4"), "testsrc=size=160x120:rate=10:duration=1", video);
            Make(String.Format("{0}_{1}{2}", baseName, 2, ".mp4"), "testsrc=size=160x120:rate=10:duration=0.5", video);
            // The audio beside it, where MediaPlayer3 and AudioRecorder put it.
            string audioPath = recordingPath.Replace(".mp4", OutlineHelper.ReplacePath(721)).Replace(OutlineHelper.ReplacePath(721), OutlineHelper.ReplacePath(712));
            Make(audioPath, "sine=duration=2", "-f wav -c:a pcm_s16le");

            VideoProcessor.ProcessRecording(new RecordingProcessingArgs<string, string, int, bool, bool, bool>(baseName, ".mp4", 3, false, true, false));

            Assert.InRange(FFMpegExe.GetMediaLengthOfTrack(recordingPath, false).TotalSeconds, 2.4, 2.6);
            Assert.InRange(FFMpegExe.GetMediaLengthOfTrack(recordingPath, true).TotalSeconds, 1.9, 2.1);
            // The pieces, the joined copy and the audio are removed; the result stays.
            Assert.Equal(new[] { recordingPath }, Directory.GetFiles(dir, "*.mp4"));
            Assert.False(File.Exists(audioPath));
        }
    }
}
