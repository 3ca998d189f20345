// Stand-in for NAudio.Lame's LameMP3FileWriter: a stream that takes PCM or IEEE float samples in
// the given WaveFormat and writes them as an MP3 file. The encoding is done by ffmpeg (libmp3lame)
// found on PATH, which reads the samples from its standard input.
using System;
using System.Diagnostics;
using System.IO;
using NAudio.Wave;

namespace NAudio.Lame
{
    public class LameMP3FileWriter : Stream
    {
        private Process ffmpeg;
        private Stream input;

        public LameMP3FileWriter(string outFileName, WaveFormat format, int bitRate)
        {
            string sampleFormat = format.Encoding == WaveFormatEncoding.IeeeFloat ? "f32le"
                : format.BitsPerSample == 8 ? "u8" : "s" + format.BitsPerSample + "le";
            var info = new ProcessStartInfo("ffmpeg", string.Format(
                "-y -loglevel error -f {0} -ar {1} -ac {2} -i - -c:a libmp3lame -b:a {3}k \"{4}\"",
                sampleFormat, format.SampleRate, format.Channels, bitRate, outFileName))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
            };
            ffmpeg = Process.Start(info);
            input = ffmpeg.StandardInput.BaseStream;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            input.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (ffmpeg != null)
            {
                var process = ffmpeg;
                ffmpeg = null;
                input.Close();
                process.WaitForExit();
                int exitCode = process.ExitCode;
                process.Dispose();
                if (exitCode != 0)
                    throw new IOException("ffmpeg could not write the MP3 file (exit code " + exitCode + ")");
            }
            base.Dispose(disposing);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { input.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
