/*
 * Runs the ffmpeg executable as a child process and reads its standard error, which is where
 * ffmpeg prints stream information and progress. The private useFFMPEG starts the process,
 * collects each stderr line with a timestamp, raises the static Progress event from any "time="
 * field, and hands back the collected text. Each public method builds an argument string, calls
 * useFFMPEG, and reads its result from that text with regexes or substring checks. getFFmpegPath
 * chooses the executable again on every run. Normalize chains two runs, a volume measurement and
 * then a re-encode to a temp file, and copies the result back over the input.
 */
using System.Text;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Globalization;
using System;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using Lantalix.Util.Logging;

namespace Lantalix.FFMpeg
{
    public class FFMpegExe
    {
        /// <summary>
        /// Used for both the exit wait and the end-of-stderr wait, so one run can block up to twice
        /// this long; 30 * 60000 ms is 30 minutes.
        /// </summary>
        public const int FFMPEG_PROCESS_TIMEOUT_MS = 30 * 60000;
        public delegate void ProgressHandler(int progress);
        /// <summary>
        /// Static, so every subscriber hears progress from every run in the process; the value is
        /// the whole seconds of the last parsed time= field.
        /// </summary>
        public static event ProgressHandler Progress;
        private static bool pathLogged;

        /// <summary>
        /// Returns true only when the process exits within the timeout, stderr reaches its end
        /// within the timeout too, and no line mentions "No space left". The exit code is never
        /// read, so callers must inspect resultLog. resultLog stays empty if starting or waiting
        /// throws.
        /// </summary>
        private static bool useFFMPEG(string arguments, out string resultLog)
        {
            bool result = false;
            resultLog = "";

            using (Process process = new Process())
            {
                bool diskFullError;

                process.StartInfo.CreateNoWindow = true;
                // UseShellExecute must be false for stream redirection to be allowed.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                process.StartInfo.FileName = getFFmpegPath();
                process.StartInfo.Arguments = arguments;
                StringBuilder error = new StringBuilder();

                // Set once the stderr reader delivers its null end marker, so the wait below knows
                // every line has been appended to error.
                using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
                {
                    diskFullError = false;
                    DataReceivedEventHandler errorHandler =
                        (sender, e) => {
                            // A null Data is how Process signals that the stream has closed.
                            if (e.Data == null)
                            {
                                errorWaitHandle.Set();
                            }
                            else
                            {
                                error.AppendFormat("{0} - {1}", DateTime.Now.ToLongTimeString(), e.Data);
                                error.AppendLine();
                                if (e.Data.Contains("No space left"))
                                {
                                    diskFullError = true;
                                }

                                // update progress if found
                                int timeIndex = e.Data.IndexOf("time=");
                                if (timeIndex != -1)
                                {
                                    TimeSpan progress;
                                    // Takes the text between "time=" and the next space:
                                    // "time=00:01:30.50 bitrate=..." gives "00:01:30.50", parsed
                                    // as 90.5 s and reported as 90.
                                    if (TimeSpan.TryParse(e.Data.Substring(timeIndex + 5, e.Data.IndexOf(' ', timeIndex) - timeIndex - 5), out progress))
                                    {
                                        Progress?.Invoke((int) progress.TotalSeconds);
                                    }
                                }
                            }
                       };

                    try
                    {
                        // The handler is attached before Start, and BeginErrorReadLine follows
                        // Start, because asynchronous reading can only begin on a started process.
                        process.ErrorDataReceived += errorHandler;

                        process.Start();

                        process.BeginErrorReadLine();

                        // Short-circuits: if the process does not exit in time, the stderr wait is
                        // skipped and result is false. diskFullError is read only after both
                        // waits, once the handler has seen every line.
                        result = process.WaitForExit(FFMPEG_PROCESS_TIMEOUT_MS) && errorWaitHandle.WaitOne(FFMPEG_PROCESS_TIMEOUT_MS) && !diskFullError;
                        
                        process.ErrorDataReceived -= errorHandler;
                        
                        try
                        {
                            // Reached with a live process only after a timeout; Kill can throw if
                            // the process exits in between, and that is ignored.
                            if (!process.HasExited)
                            {
                                process.Kill();
                            }
                        }
                        catch
                        {
                            // ignore
                        }
                        resultLog = error.ToString();
                    }
                    catch (Exception e)
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, e, "Error running ffmpeg.exe");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An empty outputFile skips the file checks; otherwise the file must exist and be
        /// non-empty. A run is still failed when the log contains one of three ffmpeg error
        /// phrases. The command and log are written as verbose on success and as error on failure.
        /// </summary>
        public static bool ExecuteAndCheckResult( string args, string outputFile)
        {
            string errorReason = "";
            bool result = true;

            if (useFFMPEG(args, out errorReason))
            {
                if (
                    (outputFile.Length > 0 && !File.Exists(outputFile)) ||
                    (outputFile.Length > 0 && new FileInfo(outputFile).Length == 0) ||
                    (errorReason.IndexOf("No such file") >= 0 ||
                    errorReason.IndexOf("Permission denied") >= 0 ||
                    errorReason.IndexOf("Conversion failed!") >= 0)
                )
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            LoggerService.Logger.Log(Category.FFMPEG, $"ffmpeg {args}\r\n{errorReason}", result ? Severity.verbose : Severity.error);
            return result;
        }

        /// <summary>
        /// Retreive media length
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static TimeSpan GetMediaLength(string path)
        {
            TimeSpan length = TimeSpan.Zero;

            // With an input and no output, ffmpeg prints the stream header and stops; useFFMPEG
            // ignores exit codes, so this still counts as success and the header gets parsed.
            if (useFFMPEG(String.Format("-i \"{0}\"", path), out string error))
            {
                Regex regex = new Regex(@"[D|d]uration:.((\d|:|\.)*)");
                Match m = regex.Match(error);

                if (m.Success)
                {
                    // For "Duration: 00:01:30.5," the capture "00:01:30.5" splits into 00, 01, 30
                    // and 5; the fraction is padded to "500", giving 1 min 30.5 s. Any other part
                    // count leaves TimeSpan.Zero.
                    string[] len = m.Groups[1].Value.Split(new Char[] { ':', '.' });

                    if (len.Length == 4)
                    {
                        len[3] = len[3].PadRight(3, '0');
                        length = new TimeSpan(0, Convert.ToInt16(len[0]), Convert.ToInt16(len[1]), Convert.ToInt16(len[2]), Convert.ToInt16(len[3]));
                    }
                }
            }
            return length;
        }

        /// <summary>
        /// Retreive media length from specific audio or video track
        /// </summary>
        /// <param name="path"></param>
        /// <param name="audio"></param>
        /// <returns></returns>
        public static TimeSpan GetMediaLengthOfTrack(string path, bool audio)
        {
            TimeSpan length = TimeSpan.Zero;

            // -map 0:a or 0:v selects only that stream type, and output goes to the null muxer and
            // NUL, the Windows null device. The whole track is decoded, so Progress fires
            // throughout.
            if (useFFMPEG(String.Format("-i \"{0}\" -map 0:{1} -f null NUL", path, audio ? "a" : "v"), out string error))
            {
                // RightToLeft makes the match the last time= in the log, the final position
                // reached, which is taken as the track length.
                Regex regex = new Regex(@" time=.((\d|:|\.)*)", RegexOptions.RightToLeft);

                Match m = regex.Match(error);

                if (m.Success)
                {
                    string[] len = m.Groups[1].Value.Split(new Char[] { ':', '.' });

                    if (len.Length == 4)
                    {
                        len[3] = len[3].PadRight(3, '0');
                        length = new TimeSpan(0, Convert.ToInt16(len[0]), Convert.ToInt16(len[1]), Convert.ToInt16(len[2]), Convert.ToInt16(len[3]));
                    }
                }
            }
            return length;
        }

        /// <summary>
        /// Retreive media dimensions.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static String GetVideoDimensions(string path)
        {
            string output = "";

            if (useFFMPEG(String.Format("-i \"{0}\"", path), out string error))
            {
                // Takes the first WxH pair with 2 to 4 digits per side anywhere in the log, e.g.
                // "1920x1080"; parsing through int drops leading zeros.
                Regex regex = new Regex(@"(\d{2,4})x(\d{2,4})");
                Match m = regex.Match(error);

                if (m.Success)
                {
                    int width = 0;
                    int height = 0;
                    Int32.TryParse(m.Groups[1].Value, out width);
                    Int32.TryParse(m.Groups[2].Value, out height);
                    output = string.Format("{0}x{1}", width, height);
                }
            }
            return output;
        }


        /// <summary>
        /// Retreive pixel format.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static String GetPixelFormat(string path)
        {
            string output = "";

            if (useFFMPEG(String.Format("-i \"{0}\"", path), out string error))
            {
                // The dot cannot cross a line break, so the match lies on one line that has a ",
                // WxH" further on. The capture is the word after the earliest ", " followed by a
                // word character: "Video: h264 (High), yuv420p, 1920x1080, 25 fps" yields yuv420p.
                Regex regex = new Regex(@", \b(\w*)\b.*, \d{2,4}x\d{2,4}");
                Match m = regex.Match(error);

                if (m.Success)
                {
                    output = m.Groups[1].Value;
                }
            }
            return output;
        }

        /// <summary>
        /// Retreive media duration as reported by ffmpeg.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static TimeSpan GetVideoFPS(string path)
        {
            // Parses the Duration header exactly as GetMediaLength does, so the result is a length
            // and not a frame rate.
            TimeSpan length = TimeSpan.Zero;

            if (useFFMPEG(String.Format("-i \"{0}\"", path), out string error))
            {
                Regex regex = new Regex(@"[D|d]uration:.((\d|:|\.)*)");
                Match m = regex.Match(error);

                if (m.Success)
                {
                    string[] len = m.Groups[1].Value.Split(new Char[] { ':', '.' });

                    if (len.Length == 4)
                    {
                        // The fraction is padded to milliseconds, so "05.20" gives 200 ms and not 20 ms.
                        len[3] = len[3].PadRight(3, '0');
                        length = new TimeSpan(0, Convert.ToInt16(len[0]), Convert.ToInt16(len[1]), Convert.ToInt16(len[2]), Convert.ToInt16(len[3]));
                    }
                }
            }
            return length;
        }

        /// <summary>
        /// Returns the linear gain applied to the file, or 1.0 when the file was left unchanged.
        /// </summary>
        public static async Task<double> Normalize(string fileName)
        {
            double gain = 1.0;
            string peakVolume = "";

            // volumedetect measures only the audio, since -vn -sn -dn drop video, subtitle and
            // data streams, and writes to the null muxer, so the only output is the statistics in
            // the log.
            string arg = "-i \"" + fileName + "\" -af \"volumedetect\" -vn -sn -dn -f null NUL";

            if (useFFMPEG(arg, out string error))
            {
                Regex regex = new Regex(@"(\[Parsed_volumedetect_.+max_volume:)(.+)");
                Match m = regex.Match(error);
                if (m.Success)
                {
                    // Strips the minus sign and spaces: "max_volume: -6.0 dB" becomes "6.0dB", the
                    // boost that brings the peak up to 0 dB.
                    peakVolume = m.Groups[2].Value.Trim().Replace("-", "").Replace(" ", "");
                }
                else
                {
                    LoggerService.Logger.Log(Category.FFMPEG, $"ffmpeg {arg}\r\n{error}", Severity.error);
                }
            }

            if (!string.IsNullOrEmpty(peakVolume))
            {
                if (double.TryParse(peakVolume.Replace("dB", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var gainValue))
                {
                    // For 6.0 dB, 10^(6/20) is about 1.995.
                    gain = Math.Pow(10, gainValue / 20);
                }
            }

            // A gain of 1.1 is about 0.83 dB, so a peak closer than that to 0 dB, or an unparsed
            // peak that leaves gain at 1.0, skips re-encoding.
            if (gain < 1.1)
            {
                LoggerService.Logger.Log(Category.FFMPEG, "Detected peak volume : -" + peakVolume + ", normalizing skipped", Severity.verbose);
            }
            else
            {
                LoggerService.Logger.Log(Category.FFMPEG, $"Detected peak volume : -{peakVolume}, gain to be applied : {gain:N2}", Severity.verbose);

                var ext = Path.GetExtension(fileName);
                // Only the trailing extension is cut off.
                var name = fileName.Substring(0, fileName.Length - ext.Length);
                // "C:\music\song.mp3" gives "C:\music\song_temp.mp3", in the same folder.
                var tempFile = name + "_temp" + ext;
                // MP3 files get no codec options, so ffmpeg picks its default for the extension;
                // other files copy the video and re-encode the audio as AAC at 128 kb/s, since the
                // volume filter forces an audio re-encode.
                var codecOptions = ext.Equals(".mp3", StringComparison.OrdinalIgnoreCase) ? "" : "-c:v copy -c:a aac -b:a 128k";

                // peakVolume, such as "6.0dB", goes straight to the volume filter, which accepts a
                // dB suffix; -y overwrites a temp file left by an earlier run.
                arg = "-y -i \"" + fileName + "\" -af \"volume=" + peakVolume + "\" " + codecOptions + " \"" + tempFile + "\"";

                if (useFFMPEG(arg, out error))
                {
                    LoggerService.Logger.Log(Category.FFMPEG, $"ffmpeg {arg}\r\n{error}", Severity.verbose);
                    var trials = 0;
                    var copied = false;
                    // Up to 10 attempts, each after a 500 ms pause, about 5 s in total; copy
                    // errors are swallowed, so a file still held open elsewhere just leads to
                    // another try.
                    while (!copied && trials < 10)
                    {
                        trials++;
                        await Task.Delay(500);
                        try
                        {
                            File.Copy(tempFile, fileName, true);
                            copied = true;
                        }
                        catch
                        {
                        }
                    }

                    if (!copied)
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, "Error copying back normalized file", Severity.error);
                        gain = 1.0;
                    }
                    else
                    {
                        try
                        {
                            // Recomputes the same gain as above, so the returned value matches the
                            // volume written into the file.
                            if (double.TryParse(peakVolume.Replace("dB", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var gainValue))
                            {
                                gain = Math.Pow(10, gainValue / 20);
                            }
                            // Pauses before deleting; a failed delete is only logged and leaves
                            // the returned gain unchanged.
                            await Task.Delay(500);
                            File.Delete(tempFile);
                        }
                        catch (Exception e)
                        {
                            LoggerService.Logger.Log(Category.FFMPEG, e, "Normalize : Error deleting temp file");
                        }
                    }
                }
                else
                {
                    // The file was not changed, so no gain is reported.
                    LoggerService.Logger.Log(Category.FFMPEG, $"ffmpeg {arg}\r\n{error}", Severity.error);
                    gain = 1.0;
                }
            }
            return gain;
        }

        /// <summary>
        /// The ffmpeg subfolder next to the executable takes priority over ffmpeg.exe beside it;
        /// without either, ffmpeg is taken from PATH.
        /// </summary>
        private static string getFFmpegPath()
        {
            // MainModule is the host executable, so both candidate paths sit beside the running
            // program rather than in the working directory.
            string mainPath = Process.GetCurrentProcess().MainModule.FileName;
            string path1 = Path.GetDirectoryName(mainPath) + "\\ffmpeg.exe"; // inno setup install path
            string path2 = Path.GetDirectoryName(mainPath) + "\\ffmpeg\\ffmpeg.exe"; // manual install path {fileName of app}\ffmpeg\ffmpeg.exe
            string path = File.Exists(path2) ? path2 : File.Exists(path1) ? path1 : "ffmpeg";

            // The static flag makes the chosen path get logged once per process, even though it is
            // looked up on every run.
            if (!pathLogged)
            {
                LoggerService.Logger.Log(Category.FFMPEG, "Using " + path, Severity.verbose);
                pathLogged = true;
            }
            return path;
        }
    }
}
