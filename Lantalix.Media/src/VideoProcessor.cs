using NAudio.Wave;
using System;
using System.IO;
using System.Text;
using Lantalix.FFMpeg;
using Lantalix.Util.Logging;
using mediaplayer;

namespace Lantalix.Media
{
    public class VideoProcessor
    {
        private const string CaptureNotAvailableFile = "capture_na.jpg";

        public static void ProcessRecording(dynamic processingParams)
        {
            string baseFilename = processingParams.BaseFilename;
            string extension = processingParams.Extension;
            int segmentCount = processingParams.PieceCount;
            bool noCamImageFallback = processingParams.NoCamImageFallback;
            bool postProcessingNeeded = processingParams.MediaFoundationUsed;
            bool merge_Fix_needed = processingParams.FrameWorkaroundNeeded;

            // The directory part keeps its trailing separator (a backslash on Windows), so the file
            // names can be added straight on. If there is no separator, the directory part is empty.
            string dir = baseFilename.Substring(0, baseFilename.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            string videoFileExact = baseFilename.Replace(dir, "");

            // These names are built by plain concatenation from the recording's path without its
            // extension and the extension, as VideoRecorder hands them on. For example, "C:\rec\a"
            // and ".mp4" give "C:\rec\a_.mp4" for the joined output, "C:\rec\a.mp4" for the first
            // segment and "C:\rec\a_1.mp4" for the next. The audio is the WAV file that the audio
            // recorder writes beside the video.
            string finalVideoFileName = baseFilename + "_" + extension;
            string videoFile = baseFilename + extension;
            string audioFile = baseFilename + OutlineHelper.ReplacePath(712);
            string textFile = dir + "munch.txt";
            bool fileResult = false;
            if (noCamImageFallback)
            {
                // Intermediate files are removed only after encoding succeeds, so a failed run
                // leaves its inputs in place.
                if (CreateVideoTrack(audioFile, videoFile))
                {
                    try
                    {
                        DirectoryInfo di = new DirectoryInfo(dir);
                        // The wildcard catches the numbered segments and the joined output, but
                        // not the first segment's name, which holds the result.
                        foreach (FileInfo file in di.EnumerateFiles(videoFileExact + "_*" + extension))
                            file.Delete();
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Logger.Log(Category.MEDIA, ex, "Failed : delete files", true);
                    }
                }
                return;
            }
            // Two or more segments are joined with the FFmpeg concat demuxer. A single segment is
            // only copied to the output name.
            if (segmentCount > 1)
            {
                StringBuilder sb = new StringBuilder();
                // The first segment has no number. The rest are numbered 1 to segmentCount-1, and
                // the list order is the join order.
                sb.AppendLine(@"file '" + videoFile + @"'");
                for (int i = 1; i <= segmentCount - 1; ++i)
                    sb.AppendLine(string.Format(@"file '{0}_{1}{2}'", baseFilename, i, extension));
                File.WriteAllText(textFile, sb.ToString());
                // "-safe 0" lets the list hold absolute paths. "-c copy" joins the streams without
                // re-encoding, and "-y" overwrites an existing output.
                fileResult = FFMpegExe.ExecuteAndCheckResult("-y -f concat -safe 0 -i \""
                    + textFile + "\" -c copy \"" + finalVideoFileName + "\"", finalVideoFileName);
            }
            else
            {
                try
                {
                    // File.Copy without the overwrite flag throws if the joined file already
                    // exists, and that leaves fileResult false.
                    File.Copy(videoFile, finalVideoFileName);
                    fileResult = true;
                }
                catch (Exception ex)
                {
                    LoggerService.Logger.Log(Category.MEDIA, ex, "Failed : copy", true);
                }
            }

            if (fileResult && postProcessingNeeded)
            {
                // This writes the joined video together with the audio track back under the first
                // segment's name, so the segment is replaced. The video is copied; the PCM audio is
                // encoded to the container's audio codec.
                if (FFMpegExe.ExecuteAndCheckResult("-y -i \"" + finalVideoFileName
                    + "\" -i \"" + audioFile + "\" -c:v copy \"" + videoFile + "\"", videoFile))
                {
                    try
                    {
                        DirectoryInfo di = new DirectoryInfo(dir);
                        foreach (FileInfo file in di.EnumerateFiles(videoFileExact + "_*" + extension))
                            file.Delete();
                        new FileInfo(audioFile).Delete();
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Logger.Log(Category.MEDIA, ex, "Failed : delete files", true);
                    }
                }
                else
                {
                    LoggerService.Logger.Log(Category.MEDIA, "Failed : ffmpeg (ポスト処理)", Severity.error, true);
                }
            }
            // This step runs even when the join or mux failed, so it works on whatever file is at
            // videoFile.
            if (merge_Fix_needed)
            {
                if (Utils.ChangeFourCC(videoFile, Utils.FourCC.IMEC, Utils.FourCC.XVID))
                {
                    LoggerService.Logger.Log(Category.MEDIA, "Complement in player : " + videoFile + ".", Severity.error, true);
                }
            }
        }

        public static bool CreateVideoTrack(string wavFile, string targetFile)
        {
            // The encoder executable is looked up relative to the working directory. Without it,
            // or without the input, nothing is encoded.
            if (File.Exists(@"IQPlayerFFmpeg.exe") && File.Exists(wavFile))
            {
                // The input is read as raw A-law audio at 44100 Hz mono. Setting qmin and qmax to
                // 1 forces the highest quantizer quality.
                if (FFMpegExe.ExecuteAndCheckResult("-y -f alaw -ar 44100 -ac 1 -i \"" + wavFile
                    + "\" -qmin 1 -qmax 1 \"" + targetFile + "\"", targetFile))
                {
                    try
                    {
                        new FileInfo(wavFile).Delete();
                        // If the delete fails, the method returns false even though the target was
                        // written.
                        return true;
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Logger.Log(Category.MEDIA, ex, "Failed : delete audio", true);
                    }
                }
            }
            return false;
        }
    }
}
