using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using IQMP;
using Lantalix.Media;
using Lantalix.FFMpeg;
using Lantalix.Util;
using Lantalix.Util.Logging;

namespace Lantalix.IQMediaPlayer
{
    public class Exporter
    {
        private EventHandler<string>? statusChanged;
        private const int FrameRate = 30;
        private VideoOverlayPosition videoOverlayPosition;
        private bool showSourceOnMainWindow;

        public event EventHandler<string>? StatusChanged
        {
            add => statusChanged += value;
            remove => statusChanged -= value;
        }

        public VideoOverlayPosition VideoOverlayPosition
        {
            get => videoOverlayPosition;
            set => videoOverlayPosition = value;
        }

        public bool ShowSourceOnMainWindow
        {
            get => showSourceOnMainWindow;
            set => showSourceOnMainWindow = value;
        }

        public bool MergeFiles(string sourceFile, string studentFile, string outputFile, RecordingVersion versionMetaData, RecordingMetadata projectMetaData, bool sourceVideo, bool studentVideo)
        {
            return projectMetaData.TypeOfInterpreting switch
            {
                RecordingMetadata.InterpretingType.Consecutive => MergeWithOverlay(sourceFile, studentFile, outputFile, versionMetaData, projectMetaData, sourceVideo, studentVideo),
                RecordingMetadata.InterpretingType.Simultaneous => MergeWithOverlay(sourceFile, studentFile, outputFile, versionMetaData, projectMetaData, sourceVideo, studentVideo),
                _ => MergeSlices(sourceFile, studentFile, outputFile, versionMetaData, projectMetaData, sourceVideo, studentVideo),
            };
        }

        public bool ExportFile(string file, string outputFile, RecordingVersion versionMetaData, RecordingMetadata projectMetaData, bool video)
        {
            return projectMetaData.TypeOfInterpreting switch
            {
                RecordingMetadata.InterpretingType.Consecutive => ConvertFile(file, outputFile, video),
                RecordingMetadata.InterpretingType.Simultaneous => ConvertFile(file, outputFile, video),
                _ => ExportSlices(file, outputFile, versionMetaData, video),
            };
        }

        public bool ExportSource(string sourceFile, string path, bool video)
        {
            return ConvertFile(sourceFile, path, video);
        }

        public bool MergeAllRecordings(MediaProject project, string path, bool sourceVideo, bool studentVideo)
        {
            bool flag = true;
            List<string> usedFileNames = new();
            // Index 0 is the source recording; every later entry is a student recording merged or
            // exported against it.
            for (int i = 1; i < project.Recordings.Count; i++)
            {
                Recording recording = project.Recordings[i];
                string filePath = GetUniqueFileName(path + FormLoader.ReplacePath(10196) + recording.StudentName + ((sourceVideo || studentVideo) ? FormLoader.ReplacePath(11005) : FormLoader.ReplacePath(10996)), usedFileNames);
                // Failures do not stop the batch; flag only records whether any merge failed.
                flag = ((project.Metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.none) ? (MergeSlices(project.Recordings[0].RecordingFile, recording.RecordingFile, filePath, recording.VersionMetaData, project.Metadata, sourceVideo, studentVideo) && flag) : (MergeWithOverlay(project.Recordings[0].RecordingFile, recording.RecordingFile, filePath, recording.VersionMetaData, project.Metadata, sourceVideo, studentVideo) && flag));
            }
            return flag;
        }

        public bool ExportAllRecordings(MediaProject project, string path, bool studentVideo)
        {
            bool flag = true;
            List<string> usedFileNames = new();
            for (int i = 1; i < project.Recordings.Count; i++)
            {
                Recording recording = project.Recordings[i];
                string text = path + FormLoader.ReplacePath(10196) + recording.StudentName + (studentVideo ? FormLoader.ReplacePath(11005) : FormLoader.ReplacePath(10996));
                text = GetUniqueFileName(text, usedFileNames);
                flag = (project.Metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.none ? (ExportSlices(recording.RecordingFile, text, recording.VersionMetaData, studentVideo) && flag) : (ConvertFile(recording.RecordingFile, text, studentVideo) && flag));
            }
            return flag;
        }

        private string GetUniqueFileName(string fileName, List<string> usedFileNames)
        {
            string text = fileName;
            string text2 = text.Substring(text.LastIndexOf('.'));
            // Appends an increasing number before the extension until the name is unused in this
            // batch. The name must contain a '.', or Substring throws.
            for (int i = 1; usedFileNames.Contains(text); text = string.Format(FormLoader.ReplacePath(12038), fileName.Replace(text2, ""), i++, text2))
            {
            }
            usedFileNames.Add(text);
            return text;
        }

        private bool ConvertFile(string sourceFile, string outputFile, bool video)
        {
            bool flag = true;
            string directoryName = Path.GetDirectoryName(sourceFile) ?? string.Empty;
            int num = 1;
            int num2 = 0;
            string text = FormLoader.ReplacePath(12063);
            string arg = sourceFile;
            string text2 = video ? FormLoader.ReplacePath(12113) : FormLoader.ReplacePath(12106);
            string args = string.Format(text, arg, text2, outputFile);
            ReportStatus(FormLoader.ReplacePath(12138), ++num2, num);
            if (!FFMpegExe.ExecuteAndCheckResult(args, outputFile))
            {
                LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(12167), Severity.error, true);
                flag = false;
            }
            DeleteTemporaryFiles(directoryName);
            return flag;
        }

        private bool ExportSlices(string sourceFile, string outputFile, RecordingVersion versionMetaData, bool video)
        {
            string directoryName = Path.GetDirectoryName(sourceFile) ?? string.Empty;
            int num = 1;
            int num2 = 0;
            // Audio-only output or fewer than two slices needs no cutting and is converted whole.
            if (versionMetaData.Slices.Count < 2 || !video)
            {
                string args = string.Format(FormLoader.ReplacePath(12063), sourceFile, video ? FormLoader.ReplacePath(12113) : FormLoader.ReplacePath(12106), outputFile);
                ReportStatus(FormLoader.ReplacePath(12138), ++num2, num);
                if (!FFMpegExe.ExecuteAndCheckResult(args, outputFile))
                {
                    LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(12246), Severity.error, true);
                    DeleteTemporaryFiles(directoryName);
                    return false;
                }
            }
            else
            {
                ReportStatus(FormLoader.ReplacePath(12337), ++num2, num);
                StringBuilder stringBuilder = new();
                int playedTime = 0;
                // Each slice becomes a time range laid end to end on the recording's own timeline,
                // e.g. durations 3000 and 2000 ms give 0–3 s and 3–5 s.
                for (int i = 0; i < versionMetaData.Slices.Count; i++)
                {
                    stringBuilder.Append(string.Format(FormLoader.ReplacePath(12382),
                        FormLoader.ReplacePath(12682) + (i + 1),
                        string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), playedTime / 1000f),
                        string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), (playedTime + versionMetaData.Slices[i].Duration) / 1000f)));
                    playedTime += versionMetaData.Slices[i].Duration;
                }
                // Removes the trailing separator left after the last range.
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                string text = video ? Path.ChangeExtension(outputFile, FormLoader.ReplacePath(12714)) : outputFile;
                if (!FFMpegExe.ExecuteAndCheckResult(string.Format(FormLoader.ReplacePath(12721), sourceFile, stringBuilder.ToString(), video ? FormLoader.ReplacePath(12810) : string.Empty, text), text))
                {
                    LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(12883), Severity.error, true);
                    DeleteTemporaryFiles(directoryName);
                    return false;
                }
                if (Path.GetExtension(text).ToLower().Equals(FormLoader.ReplacePath(12978)))
                {
                    if (File.Exists(outputFile))
                    {
                        File.Delete(outputFile);
                    }
                    File.Move(text, outputFile);
                }
            }
            DeleteTemporaryFiles(directoryName);
            return true;
        }

        private bool MergeWithOverlay(string sourceFile, string studentFile, string outputFile, RecordingVersion versionMetaData, RecordingMetadata projectMetaData, bool sourceVideo, bool studentVideo)
        {
            int num = 3;
            int num2 = 0;
            // The first slice's start time, in milliseconds, is the student's delay against the
            // source; 0 when there are no slices.
            int num3 = ((versionMetaData.Slices.Count <= 0) ? 0 : versionMetaData.Slices[0].StartTime);
            string text = "";
            string directoryName = Path.GetDirectoryName(studentFile) ?? string.Empty;
            string text2 = "";
            if (sourceVideo && !studentVideo)
                text2 = sourceFile;
            else if (studentVideo)
            {
                num += sourceVideo ? 1 : 0;
                text2 = studentFile;
                // A delayed student video is prefixed with a blank clip of that delay so its
                // picture lines up with the source.
                if (num3 > 0)
                {
                    num += 3;
                    text2 = Path.Combine(Path.GetDirectoryName(studentFile) ?? String.Empty, Path.GetFileNameWithoutExtension(studentFile) + FormLoader.ReplacePath(12987));
                    string mediaFilePath = Path.Combine(Path.GetDirectoryName(studentFile) ?? String.Empty, Path.GetFileNameWithoutExtension(studentFile) + FormLoader.ReplacePath(13004));
                    text = string.Format(FormLoader.ReplacePath(13043), studentFile, FrameRate, mediaFilePath);
                    ReportStatus(FormLoader.ReplacePath(13193), ++num2, num);
                    if (!FFMpegExe.ExecuteAndCheckResult(text, mediaFilePath))
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(13254), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    string videoDimensions = FFMpegExe.GetVideoDimensions(mediaFilePath);
                    string pixelFormat = FFMpegExe.GetPixelFormat(mediaFilePath);
                    // A blank clip cannot be generated without both frame size and pixel format,
                    // so missing probe data aborts the merge.
                    if (videoDimensions.Length == 0 || pixelFormat.Length == 0)
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(13365), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    string blankFilePath = Path.GetDirectoryName(studentFile) + FormLoader.ReplacePath(13488);
                    ReportStatus(FormLoader.ReplacePath(13517), ++num2, num);
                    if (!CreateBlankVideo(blankFilePath, num3, videoDimensions, pixelFormat))
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(13594), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    text = string.Format(FormLoader.ReplacePath(13685), blankFilePath, mediaFilePath, Path.ChangeExtension(text2, FormLoader.ReplacePath(12714)));
                    ReportStatus(FormLoader.ReplacePath(13762), ++num2, num);
                    if (!FFMpegExe.ExecuteAndCheckResult(text, Path.ChangeExtension(text2, FormLoader.ReplacePath(12714))))
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(13851), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    File.Move(Path.ChangeExtension(text2, FormLoader.ReplacePath(12714)), text2);
                }
                if (sourceVideo)
                {
                    int widthResize = 640;
                    // The overlay width is taken from whichever video fills the main window; 640
                    // is kept when no width can be read.
                    string videoDimensions2 = FFMpegExe.GetVideoDimensions(ShowSourceOnMainWindow ? sourceFile : text2);
                    if (videoDimensions2.IndexOf('x') > 0)
                    {
                        widthResize = Convert.ToInt16(videoDimensions2.Substring(0, videoDimensions2.IndexOf('x')));
                    }
                    string text4 = Path.Combine(Path.GetDirectoryName(studentFile) ?? String.Empty, Path.GetFileNameWithoutExtension(studentFile) + FormLoader.ReplacePath(13976));
                    if (VideoOverlayPosition == VideoOverlayPosition.sidebyside)
                    {
                        text = string.Format(FormLoader.ReplacePath(14007), new object[5]
                        {
                            sourceFile,
                            text2,
                            widthResize,
                            string.Format(FormLoader.ReplacePath(14363), widthResize),
                            text4
                        });
                        ReportStatus(FormLoader.ReplacePath(14382), ++num2, num);
                    }
                    else
                    {
                        string format = FormLoader.ReplacePath(14493);
                        object[] obj = new object[7]
                        {
                            ShowSourceOnMainWindow ? sourceFile : text2,
                            ShowSourceOnMainWindow ? text2 : sourceFile,
                            string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(14757), widthResize / 3f),
                            string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(14770), widthResize / 3f),
                            null,
                            null,
                            null
                        };
                        // Bottom positions pick one vertical anchor and left positions one
                        // horizontal anchor; the other values cover top and right.
                        obj[4] = (VideoOverlayPosition == VideoOverlayPosition.bottomleft || VideoOverlayPosition == VideoOverlayPosition.bottomright) ? FormLoader.ReplacePath(14834) : FormLoader.ReplacePath(14795);
                        obj[5] = ((VideoOverlayPosition != VideoOverlayPosition.bottomleft && VideoOverlayPosition != VideoOverlayPosition.topleft) ? FormLoader.ReplacePath(14839) : FormLoader.ReplacePath(14834));
                        obj[6] = text4;
                        text = string.Format(format, obj);
                        ReportStatus(FormLoader.ReplacePath(14878), ++num2, num);
                    }
                    if (!FFMpegExe.ExecuteAndCheckResult(text, text4))
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(14971), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    // The overlaid result takes the padded-student name so the final step reads it
                    // from the same path in every branch.
                    text2 = Path.Combine(Path.GetDirectoryName(studentFile) ?? String.Empty, Path.GetFileNameWithoutExtension(studentFile) + FormLoader.ReplacePath(12987));
                    if (File.Exists(text2))
                    {
                        File.Delete(text2);
                    }
                    File.Move(text4, text2);
                }
            }
            string text5 = Path.GetDirectoryName(studentFile) + FormLoader.ReplacePath(10196) + Path.GetFileNameWithoutExtension(studentFile) + FormLoader.ReplacePath(15074);
            text = string.Format(FormLoader.ReplacePath(15091), studentFile, text5);
            ReportStatus(FormLoader.ReplacePath(15138), ++num2, num);
            if (!FFMpegExe.ExecuteAndCheckResult(text, text5))
            {
                LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(15193), Severity.error, true);
                DeleteTemporaryFiles(directoryName);
                return false;
            }
            string text6 = Path.GetDirectoryName(sourceFile) + FormLoader.ReplacePath(10196) + Path.GetFileNameWithoutExtension(sourceFile) + FormLoader.ReplacePath(15074);
            text = string.Format(FormLoader.ReplacePath(15091), sourceFile, text6);
            ReportStatus(FormLoader.ReplacePath(15316), ++num2, num);
            if (!FFMpegExe.ExecuteAndCheckResult(text, text6))
            {
                LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(15193), Severity.error, true);
                DeleteTemporaryFiles(directoryName);
                return false;
            }
            TimeSpan mediaLength = FFMpegExe.GetMediaLength(text6);
            TimeSpan t = FFMpegExe.GetMediaLength(text5) + TimeSpan.FromMilliseconds(num3);
            // Tells which input is longer once the student delay is added, e.g. source 60 s versus
            // student 50 s plus 5 s delay gives true; the two flag slots below are filled in
            // opposite ways from it.
            bool flag = mediaLength > t;
            string text7 = Path.GetExtension(text2).ToLower().Equals(FormLoader.ReplacePath(12978)) ? Path.ChangeExtension(outputFile, FormLoader.ReplacePath(12714)) : outputFile;
            text = string.Format(FormLoader.ReplacePath(15369), new object[8]
            {
                text6,
                text5,
                (text2.Length != 0) ? (FormLoader.ReplacePath(15649) + text2 + FormLoader.ReplacePath(15658)) : "",
                num3,
                flag ? FormLoader.ReplacePath(15661) : "",
                flag ? "" : FormLoader.ReplacePath(15661),
                (text2.Length != 0) ? FormLoader.ReplacePath(15672) : "",
                text7
            });
            ReportStatus(FormLoader.ReplacePath(15711), ++num2, num);
            if (!FFMpegExe.ExecuteAndCheckResult(text, text7))
            {
                LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(15748), Severity.error, true);
                DeleteTemporaryFiles(directoryName);
                return false;
            }
            // Output written under the intermediate extension is moved onto the requested name,
            // replacing any existing file because File.Move does not overwrite.
            if (Path.GetExtension(text7).ToLower().Equals(FormLoader.ReplacePath(12978)))
            {
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
                File.Move(text7, outputFile);
            }
            ReportStatus(FormLoader.ReplacePath(15827), ++num2, num);
            DeleteTemporaryFiles(directoryName);
            return true;
        }

        private bool MergeSlices(string sourceFile, string studentFile, string outputFile, RecordingVersion versionMetaData, RecordingMetadata projectMetaData, bool sourceVideo, bool studentVideo)
        {
            string directoryName = Path.GetDirectoryName(studentFile) ?? String.Empty;
            if (versionMetaData.Slices.Count > 0)
            {
                List<string> sourceSegments = new();
                List<string> list = new();
                int playedTime = 0;
                int sourcePosition = 0;
                // The shortest of the audio and video tracks is used so that cuts never run past
                // the end of either stream.
                TimeSpan val = GetShortestTrackLength(studentFile);
                double num3 = val.TotalMilliseconds;
                val = GetShortestTrackLength(sourceFile);
                double sourceLength = val.TotalMilliseconds;
                string sourceDimensions = string.Empty;
                string studentDimensions = string.Empty;
                bool audioOnly = !sourceVideo && !studentVideo;
                int num2 = 0;
                // Base step count: two fixed steps, a source and student cut per slice, and the
                // final join; the video branches below add their own steps so the progress total
                // matches the calls to ReportStatus.
                int num7 = 2 + versionMetaData.Slices.Count * 2 + 1;
                if (!audioOnly)
                {
                    num7++;
                    if (!sourceVideo || !studentVideo)
                    {
                        num7 += 2;
                    }
                    ReportStatus(FormLoader.ReplacePath(15886), ++num2, num7);
                    GetVideoDimensions(sourceFile, studentFile, sourceVideo && studentVideo, out sourceDimensions, out studentDimensions);
                    // When only one side has video, the other side is given a blank video track of
                    // its own length so both sides can be joined as video segments of equal shape.
                    if (!sourceVideo || !studentVideo)
                    {
                        string text = sourceVideo ? studentFile : sourceFile;
                        // The blank track takes the dimensions of the side that does have video,
                        // so every segment in the join shares one frame size.
                        string mediaFilePath = (sourceVideo ? sourceDimensions : studentDimensions);
                        val = FFMpegExe.GetMediaLength(text);
                        double num8 = val.TotalMilliseconds;
                        string pixelFormat = FFMpegExe.GetPixelFormat(sourceVideo ? sourceFile : studentFile);
                        string text2 = Path.GetDirectoryName(studentFile) + FormLoader.ReplacePath(10196) + Path.GetFileNameWithoutExtension(text) + FormLoader.ReplacePath(15939);
                        string text3 = Path.GetDirectoryName(studentFile) + FormLoader.ReplacePath(10196) + Path.GetFileNameWithoutExtension(text) + FormLoader.ReplacePath(15968);
                        ReportStatus(FormLoader.ReplacePath(16001), ++num2, num7);
                        if (CreateBlankVideo(text2, (int)num8, mediaFilePath, pixelFormat))
                        {
                            string text4 = string.Format(FormLoader.ReplacePath(16046), text, text2, text3);
                            ReportStatus(FormLoader.ReplacePath(16200), ++num2, num7);
                            if (!FFMpegExe.ExecuteAndCheckResult(text4, text3))
                            {
                                LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(16261), Severity.error, true);
                                DeleteTemporaryFiles(directoryName);
                                return false;
                            }
                            // The padded file replaces whichever side lacked video, along with its
                            // dimensions, for all later cuts.
                            if (sourceVideo)
                            {
                                studentFile = text3;
                                studentDimensions = mediaFilePath;
                            }
                            else
                            {
                                sourceFile = text3;
                                sourceDimensions = mediaFilePath;
                            }
                        }
                        else
                        {
                            LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(13594), Severity.error, true);
                            DeleteTemporaryFiles(directoryName);
                            return false;
                        }
                    }
                }
                // The trailing source segment exists only when the last slice's start lies more
                // than one second from the source's end; otherwise the final source cut would be
                // empty or near-empty.
                bool flag = Math.Abs(versionMetaData.Slices[versionMetaData.Slices.Count - 1].StartTime - sourceLength) > 1000.0;
                int num9 = versionMetaData.Slices.Count + (flag ? 1 : 0);
                for (int i = 0; i < num9; i++)
                {
                    // Only the extra trailing iteration lacks a matching slice, so it produces a
                    // source segment with no student segment after it.
                    bool flag2 = flag && i == num9 - 1;
                    RecordingSlice? recordingSlice = i < versionMetaData.Slices.Count ? versionMetaData.Slices[i] : null;
                    string text5 = string.Format(FormLoader.ReplacePath(16372), Path.GetDirectoryName(sourceFile), Path.GetFileNameWithoutExtension(sourceFile), i, audioOnly ? FormLoader.ReplacePath(11014) : FormLoader.ReplacePath(12714));
                    sourceSegments.Add(text5);
                    string text6 = string.Format(FormLoader.ReplacePath(16372), Path.GetDirectoryName(studentFile), Path.GetFileNameWithoutExtension(studentFile), i, audioOnly ? FormLoader.ReplacePath(11014) : FormLoader.ReplacePath(12714));
                    if (!flag2)
                    {
                        list.Add(text6);
                    }
                    // Each source cut runs from the previous slice start to this slice start; the
                    // trailing cut omits the duration so it runs to the end of the source.
                    // Example: slices starting at 5000 and 12000 ms give source cuts 0–5 s and
                    // 5–12 s.
                    string text7 = string.Format(FormLoader.ReplacePath(16421), new object[5] { sourceFile, string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), sourcePosition / 1000f), flag2 ? "" : string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(16595), (recordingSlice.StartTime - sourcePosition) / 1000f), audioOnly ? "" : string.Format(FormLoader.ReplacePath(16620), FrameRate), text5 });
                    ReportStatus(FormLoader.ReplacePath(16725) + (i + 1), ++num2, num7);
                    if (!FFMpegExe.ExecuteAndCheckResult(text7, text5))
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(16768), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    if (recordingSlice != null)
                    {
                        // The last student segment takes everything left of the shortest student
                        // track rather than the recorded slice duration, so trailing student
                        // material beyond the slice is kept.
                        string text8 = string.Format(FormLoader.ReplacePath(16887), new object[5] { studentFile, string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), playedTime / 1000f), (i == versionMetaData.Slices.Count - 1) ? string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), (float)(num3 - playedTime) / 1000f) : string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), recordingSlice.Duration / 1000f), audioOnly ? "" : string.Format(FormLoader.ReplacePath(17067), FrameRate, studentDimensions), text6 });
                        ReportStatus(FormLoader.ReplacePath(17199) + (i + 1), ++num2, num7);
                        if (!FFMpegExe.ExecuteAndCheckResult(text8, text6))
                        {
                            LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(17244), Severity.error, true);
                            DeleteTemporaryFiles(directoryName);
                            return false;
                        }
                        // playedTime advances through the student recording by slice durations,
                        // while sourcePosition jumps to the slice's start time in the source; the
                        // two timelines are tracked separately.
                        playedTime += recordingSlice.Duration;
                        sourcePosition = recordingSlice.StartTime;
                    }
                }
                string text9 = Path.GetExtension(outputFile).ToLower().Equals(FormLoader.ReplacePath(11005)) ? Path.ChangeExtension(outputFile, FormLoader.ReplacePath(12714)) : outputFile;
                StringBuilder stringBuilder = new();
                // Segments interleave source then student for each index, so the joined list
                // alternates S0|T0|S1|T1…; a trailing source segment without a student partner
                // simply ends the list.
                for (int j = 0; j < sourceSegments.Count; j++)
                {
                    stringBuilder.Append(sourceSegments[j]);
                    stringBuilder.Append('|');
                    if (j < list.Count)
                    {
                        stringBuilder.Append(list[j]);
                        stringBuilder.Append('|');
                    }
                }
                // Drops the final '|' separator appended after the last entry.
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                string text10 = string.Format(FormLoader.ReplacePath(17365), stringBuilder.ToString(), audioOnly ? "" : FormLoader.ReplacePath(12113), text9);
                ReportStatus(FormLoader.ReplacePath(17422), ++num2, num7);
                if (!FFMpegExe.ExecuteAndCheckResult(text10, text9))
                {
                    LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(17501), Severity.error, true);
                    DeleteTemporaryFiles(directoryName);
                    return false;
                }
                if (Path.GetExtension(text9).ToLower().Equals(FormLoader.ReplacePath(12978)))
                {
                    if (File.Exists(outputFile))
                    {
                        File.Delete(outputFile);
                    }
                    File.Move(text9, outputFile);
                }
                ReportStatus(FormLoader.ReplacePath(15827), ++num2, num7);
                DeleteTemporaryFiles(directoryName);
                return true;
            }
            // With no slices there is nothing to alternate, so the merge fails.
            return false;
        }

        /// <summary>
        /// Rejects empty paths, formats or dimensions and non-positive durations before running
        /// FFmpeg; duration is in milliseconds.
        /// </summary>
        private bool CreateBlankVideo(string filePath, int duration, string dimensions, string pixelFormat, bool withAudio = false)
        {
            if (filePath.Length == 0 || duration <= 0 || dimensions.Length == 0 || pixelFormat.Length == 0)
            {
                return false;
            }
            // Callers may pass dimensions in either "WxH" or "W:H" form; they are normalised to
            // "WxH" here.
            dimensions = dimensions.Replace(':', 'x');
            string arg = string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), duration / 1000f);
            string args = string.Format(FormLoader.ReplacePath(17746), new object[6]
            {
                arg,
                dimensions,
                withAudio ? string.Format(FormLoader.ReplacePath(17970), arg) : "",
                pixelFormat,
                FrameRate,
                filePath
            });
            return FFMpegExe.ExecuteAndCheckResult(args, filePath);
        }

        private TimeSpan GetShortestTrackLength(string file)
        {
            TimeSpan mediaLengthOfTrack = FFMpegExe.GetMediaLengthOfTrack(file, true);
            TimeSpan mediaLengthOfTrack2 = FFMpegExe.GetMediaLengthOfTrack(file, false);
            // A zero length means that track is absent, so the other track's length is used; if
            // both are zero, zero is returned.
            if (mediaLengthOfTrack == TimeSpan.Zero)
            {
                return mediaLengthOfTrack2;
            }
            if (mediaLengthOfTrack2 == TimeSpan.Zero)
            {
                return mediaLengthOfTrack;
            }
            if (!(mediaLengthOfTrack < mediaLengthOfTrack2))
            {
                return mediaLengthOfTrack2;
            }
            return mediaLengthOfTrack;
        }

        private void GetVideoDimensions(string sourceFile, string studentFile, bool sameSize, out string sourceDimensions, out string studentDimensions)
        {
            // Dimensions are returned in "W:H" form; an empty string means no video stream was
            // found.
            sourceDimensions = FFMpegExe.GetVideoDimensions(sourceFile).Replace('x', ':');
            studentDimensions = FFMpegExe.GetVideoDimensions(studentFile).Replace('x', ':');
            // When both sides have video, the student is scaled to the source size so the segments
            // can be joined.
            if (sourceDimensions.Length > 0 && studentDimensions.Length > 0 && sameSize)
            {
                studentDimensions = string.Format(FormLoader.ReplacePath(18106), sourceDimensions);
            }
        }

        private void DeleteTemporaryFiles(string directory)
        {
            if (Directory.Exists(directory))
            {
                DirectoryInfo directoryInfo = new(directory);
                foreach (FileInfo item in directoryInfo.EnumerateFiles(FormLoader.ReplacePath(18244)))
                {
                    // A file still in use stays behind; cleanup must not turn a finished export
                    // into a failure.
                    try
                    {
                        item.Delete();
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void ReportStatus(string message, int step, int totalSteps)
        {
            statusChanged?.Invoke(this, string.Format(FormLoader.ReplacePath(18259), step, totalSteps, message));
        }
    }
}
