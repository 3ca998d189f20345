/*
 * Gathers static media helpers: reading a MediaElement's playback state through reflection,
 * waiting for a file to become free, formatting milliseconds as minutes and seconds, rewriting a
 * four-character code inside a video file, forcing a registry value to zero, adding an image track
 * to a video with FFmpeg, and naming a Media Foundation video format. The code rewrite runs in
 * order: wait until the file opens for read and write, scan it for every position of the old code,
 * then overwrite each position with the new code. Failures there are logged and reported as false
 * rather than thrown.
 */
using mediaplayer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Controls;
using Lantalix.FFMpeg;
using Lantalix.Util.Logging;
using Telerik.Windows.MediaFoundation;

namespace Lantalix.Media
{
    public static class Utils
    {
        /// <summary>
        /// Each member maps to a fixed four-byte pattern in GetFourCCVector.
        /// </summary>
        public enum FourCC
        {
            IMEC,
            XVID,
        }

        //find out the media state from private fields
        public static System.Windows.Controls.MediaState GetMediaState(System.Windows.Controls.MediaElement myMedia)
        {
            // Both fields are non-public, so this depends on MediaElement's internal layout; if
            // either field is not found, GetField returns null and the following GetValue call
            // throws.
            FieldInfo hlp = typeof(System.Windows.Controls.MediaElement).GetField(OutlineHelper.ReplacePath(5541), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            object helperObject = hlp.GetValue(myMedia);
            FieldInfo stateField = helperObject.GetType().GetField(OutlineHelper.ReplacePath(5556), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return (System.Windows.Controls.MediaState)stateField.GetValue(helperObject);
        }

        /// <summary>
        /// Returns true when an existing file still cannot be opened with the given access after
        /// retrying every 100 ms for about timeout milliseconds; a missing file counts as not
        /// locked. Only IOException counts as a lock, so other open failures propagate to the
        /// caller.
        /// </summary>
        public static bool IsFileLocked(string path, FileAccess fileAccess, int timeout)
        {
            bool locked = false;

            // if file exists
            FileInfo fileInfo = new FileInfo(path);
            if (fileInfo.Exists)
            {
                locked = true;

                FileStream stream = null;
                DateTime timerStart = DateTime.Now;
                double msDiff = 0;

                // With a timeout of 0 or less the loop never runs, so an existing file is reported
                // locked without an attempt to open it.
                while(locked == true && msDiff < timeout)
                {
                    try
                    {
                        // check if exist, open and close stream without confirming it 
                        stream = fileInfo.Open(FileMode.Open, fileAccess);
                        locked = false;
                    }
                    catch (IOException)
                    {
                        // exception is for locked file
                    }
                    finally
                    {
                        if (stream != null)
                        {
                            stream.Close();
                        }
                    }
                      // wait if locked for timeout milliseconds
                      if (locked)
                      {
                          Thread.Sleep(100);
                      }
                      // Elapsed wall-clock time is measured after the sleep, so the whole wait can
                      // overrun timeout by about one 100 ms sleep.
                      msDiff = DateTime.Now.Subtract(timerStart).TotalMilliseconds;
                }
                if (locked)
                {
                    LoggerService.Logger.Log(Category.MEDIA, (OutlineHelper.ReplacePath(5583) + path + OutlineHelper.ReplacePath(5594)), Severity.error);
                }
                else if (msDiff > 2000)
                {
                    LoggerService.Logger.Log(Category.MEDIA, String.Format(OutlineHelper.ReplacePath(5617), path, ((int)msDiff)), Severity.error);
                }
            }
            return locked;
        }

        public static bool IsBetween(int number, int lower, int upper)
        {
            return ((number >= lower) && (number <= upper));
        }

        /// <summary>
        /// value is in milliseconds; e.g. 125500 gives minutes 2 and seconds 125 - 120 = 5, with
        /// the remaining 500 ms dropped.
        /// </summary>
        public static string ToTimeString(int value)
        {
            int minutes = value / 60000;
            int seconds = value / 1000 - minutes * 60;

            return string.Format(OutlineHelper.ReplacePath(3746), minutes, seconds);
        }


        /// <summary>suppress .mp4 file corruption error
        /// </summary>
        /// <param name="path">path to existing file</param>
        /// <param name="oldFourCC">entry in fourcc inside file</param>
        /// <param name="newFourCC">new entry for fourcc</param>
        public static bool ChangeFourCC(string path, FourCC oldFourCC, FourCC newFourCC)
        {
            try
            {
                // Waits up to 2500 ms for read-write access before scanning.
                if (!IsFileLocked(path, FileAccess.ReadWrite, 2500))
                {
                    var oldVector = GetFourCCVector(oldFourCC);
                    List<long> positions = FindFourCCPositions(path, oldVector);
                    var newVector = GetFourCCVector(newFourCC);

                    // Returns true only if at least one occurrence was found and overwritten; a
                    // file without the old code yields false.
                    return WriteFourCC(path, positions, newVector);
                }
                else
                {
                    //file is locked
                    LoggerService.Logger.Log(Category.MEDIA, OutlineHelper.ReplacePath(5678) + path + OutlineHelper.ReplacePath(5733), Severity.error);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.MEDIA, OutlineHelper.ReplacePath(5678) + path + OutlineHelper.ReplacePath(5764) + ex.Message, Severity.error);
                return false;
            }
        }

        static private Byte[] GetFourCCVector(FourCC fourCC)
        {
            Byte[] vec = new Byte[4];
            switch (fourCC)
            {
                case FourCC.IMEC:
                    vec = new Byte[4] { 0x49, 0x4d, 0x45, 0x43 };
                    break;
                case FourCC.XVID:
                    vec = new Byte[4] { 0x58, 0x56, 0x49, 0x44 };
                    break;
            }
            return vec;
        }

        /// <summary>
        /// Returns the start offset of each match in file order; i and counter persist across
        /// reads, which is what lets a match span two blocks.
        /// </summary>
        static private List<long> FindFourCCPositions(string path, Byte[] vecFind)
        {
            List<long> positions = new List<long>();
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                int i = 0;
                long counter = 0;
                byte[] buffer = new byte[512];
                // The file is read in blocks of 512 bytes until its end, and a match may span two
                // blocks.
                for (int bytesRead = fileStream.Read(buffer, 0, buffer.Length); bytesRead > 0; bytesRead = fileStream.Read(buffer, 0, buffer.Length))
                {
                    for (int index = 0; index < bytesRead; index++)
                    {
                        byte currentByte = buffer[index];
                        // A byte equal to the first pattern byte always restarts matching, so it
                        // opens a new candidate even in the middle of a partial match.
                        if (currentByte == vecFind[0])
                        {
                            i = 0;
                        }

                        //match 4 long ASCII postion
                        if (currentByte == vecFind[i])
                        {
                            i++;
                            if (i == vecFind.Length)
                            {
                                // counter is the offset of the current byte, the last of the
                                // match, so the start is counter + 1 - 4; e.g. a match ending at
                                // offset 103 starts at 100.
                                positions.Add((counter + 1) - vecFind.Length);
                                // Resetting after a full match means overlapping occurrences are
                                // not reported.
                                i = 0;
                            }
                        }
                        else
                        {
                            // Any other byte breaks a partial match.
                            i = 0;
                        }
                        counter++;
                    }
                }
                return positions;
            }
        }

        static private bool WriteFourCC(string path, List<long> positions, Byte[] vecSet)
        {
            bool replaced = false;
            // With no positions the file is not opened at all.
            if (positions.Count > 0)
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
                {
                    //set write postion
                    foreach (long position in positions)
                    {
                        // The new bytes overwrite the matched bytes in place, so the file length
                        // stays the same.
                        fileStream.Position = position;
                        //write new pontion
                        foreach (byte currentByte in vecSet)
                        {
                            fileStream.WriteByte(currentByte);
                            replaced = true;
                        }
                    }
                }
            }
            return replaced;
        }

        /// <summary>
        /// Opens or creates two nested keys below a writable subkey of the current user's hive and
        /// makes sure a named DWORD value there is 0. A missing value is treated as 1, so it gets
        /// written as 0; a value of 0 or below is left alone. Any failure, such as a missing top
        /// key or a non-integer value, is logged instead of thrown.
        /// </summary>
        public static void checkXvidRegistrySetting()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(OutlineHelper.ReplacePath(5769), true))
                {
                    Microsoft.Win32.RegistryKey software = hkcu.OpenSubKey(OutlineHelper.ReplacePath(5786), true);
                    if (software == null)
                    {
                        software = hkcu.CreateSubKey(OutlineHelper.ReplacePath(5786));
                    }
                    Microsoft.Win32.RegistryKey xvid = software.OpenSubKey(OutlineHelper.ReplacePath(5793), true);
                    if (xvid == null)
                    {
                        xvid = software.CreateSubKey(OutlineHelper.ReplacePath(5793));
                    }
                    int enabled = 1;
                    if (xvid.GetValue(OutlineHelper.ReplacePath(5802)) != null)
                    {
                        enabled = (int)xvid.GetValue(OutlineHelper.ReplacePath(5802));
                    }
                    if (enabled > 0)
                    {
                        xvid.SetValue(OutlineHelper.ReplacePath(5802), 0, Microsoft.Win32.RegistryValueKind.DWord);
                        LoggerService.Logger.Log(Category.MEDIA, OutlineHelper.ReplacePath(5831), Severity.error);
                    }
                    // These two keys are closed only on the success path; the outer key is closed
                    // by the using block.
                    xvid.Close();
                    software.Close();
                }
            }
            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.MEDIA, ex, OutlineHelper.ReplacePath(5969), Severity.error);
            }
        }

        /// <summary>
        /// Returns false without running FFmpeg unless both files exist.
        /// </summary>
        public static bool addNoCamImageVideoTrack(string imageFile, string videoFile)
        {
            if (File.Exists(imageFile) && File.Exists(videoFile))
            {
                // The suffix goes in before the extension at the end; the folder is left as it is.
                var outputVideoFile = Path.ChangeExtension(videoFile, null) + OutlineHelper.ReplacePath(6088) + Path.GetExtension(videoFile);
                // ExecuteAndCheckResult receives the argument string and the expected output path;
                // the original is replaced only when it reports success.
                if (FFMpegExe.ExecuteAndCheckResult(String.Format(OutlineHelper.ReplacePath(6097), imageFile, videoFile, outputVideoFile), outputVideoFile))
                {
                    // File.Move throws if the destination exists, so the original is deleted
                    // before the new file takes its name.
                    File.Delete(videoFile);
                    File.Move(outputVideoFile, videoFile);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Extension method building a display string from the frame width, height, frame rate and
        /// subtype name.
        /// </summary>
        public static string FriendlyName(this MediaFoundationVideoFormatInfo info)
        {
            return string.Format(OutlineHelper.ReplacePath(6261), info.FrameSizeWidth, info.FrameSizeHeight, info.FrameRate, info.SubTypeDisplayName);
        }
    }
}
