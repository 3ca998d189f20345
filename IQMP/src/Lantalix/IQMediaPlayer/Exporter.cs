/*
 * Builds FFmpeg command lines that either export one interpreting recording or merge a student
 * recording with its source recording, and runs each command through FFMpegExe, returning false at
 * the first command that fails. The public entry points choose a strategy from the project's
 * interpreting type. One strategy keeps both files whole: ConvertFile for export, and
 * MergeWithOverlay for merging, which delays the student track by the first slice's start time.
 * The other cuts along the recording's slices: ExportSlices passes slice time ranges to one
 * command, and MergeSlices cuts source and student pieces and joins them alternately. Intermediate
 * files are written next to the inputs, and DeleteTemporaryFiles removes the matching ones once a
 * run ends, whether it succeeded or failed. Progress is raised as step-of-total strings through
 * StatusChanged.
 */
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
    /// <summary>
    /// Holds no state between runs apart from the event subscribers and the two layout settings,
    /// which MergeWithOverlay reads while it builds the picture.
    /// </summary>
    public class Exporter
    {
        /// <summary>
        /// Backing delegate for StatusChanged; ReportStatus invokes it with a formatted progress
        /// string and does nothing when no handler is attached.
        /// </summary>
        private EventHandler<string>? statusChanged;
        /// <summary>
        /// Fixed output frame rate, passed to the re-encode, blank-video and cut commands so that
        /// pieces concatenated later share one rate.
        /// </summary>
        private const int FrameRate = 30;
        /// <summary>
        /// Chooses between a side-by-side layout and a picture-in-picture corner when both source
        /// and student video are composed.
        /// </summary>
        private VideoOverlayPosition videoOverlayPosition;
        /// <summary>
        /// When true, the source fills the main picture and the student video is the inset; when
        /// false, the two roles are swapped. It also decides which file's width sets the layout
        /// size.
        /// </summary>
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

        /// <summary>
        /// Consecutive and Simultaneous projects keep the files whole and merge them with an
        /// offset; every other interpreting type goes through the slice-based merge.
        /// </summary>
        public bool MergeFiles(string sourceFile, string studentFile, string outputFile, RecordingVersion versionMetaData, RecordingMetadata projectMetaData, bool sourceVideo, bool studentVideo)
        {
            return projectMetaData.TypeOfInterpreting switch
            {
                RecordingMetadata.InterpretingType.Consecutive => MergeWithOverlay(sourceFile, studentFile, outputFile, versionMetaData, projectMetaData, sourceVideo, studentVideo),
                RecordingMetadata.InterpretingType.Simultaneous => MergeWithOverlay(sourceFile, studentFile, outputFile, versionMetaData, projectMetaData, sourceVideo, studentVideo),
                _ => MergeSlices(sourceFile, studentFile, outputFile, versionMetaData, projectMetaData, sourceVideo, studentVideo),
            };
        }

        /// <summary>
        /// Mirrors MergeFiles: whole-file types are only re-encoded, and every other type uses the
        /// recording's slices.
        /// </summary>
        public bool ExportFile(string file, string outputFile, RecordingVersion versionMetaData, RecordingMetadata projectMetaData, bool video)
        {
            return projectMetaData.TypeOfInterpreting switch
            {
                RecordingMetadata.InterpretingType.Consecutive => ConvertFile(file, outputFile, video),
                RecordingMetadata.InterpretingType.Simultaneous => ConvertFile(file, outputFile, video),
                _ => ExportSlices(file, outputFile, versionMetaData, video),
            };
        }

        /// <summary>
        /// Always a plain conversion, because the source recording has no slices of its own to
        /// apply.
        /// </summary>
        public bool ExportSource(string sourceFile, string path, bool video)
        {
            return ConvertFile(sourceFile, path, video);
        }

        /// <summary>
        /// Recordings[0] is the source, so the loop starts at index 1 and merges each student
        /// recording against it. It returns true only if every merge succeeded.
        /// </summary>
        public bool MergeAllRecordings(MediaProject project, string path, bool sourceVideo, bool studentVideo)
        {
            bool success = true;
            // Shared across the loop so two students with the same name do not overwrite each
            // other's output; see GetUniqueFileName.
            List<string> usedFileNames = new();
            for (int i = 1; i < project.Recordings.Count; i++)
            {
                Recording recording = project.Recordings[i];
                // The name is the target folder, a separator, the student name and an extension
                // chosen by whether any video is requested.
                string filePath = GetUniqueFileName(path + FormLoader.ReplacePath(10196) + recording.StudentName + ((sourceVideo || studentVideo) ? FormLoader.ReplacePath(11005) : FormLoader.ReplacePath(10996)), usedFileNames);
                // Failures do not stop the batch; success only records whether any merge failed.
                success = ((project.Metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.none) ? (MergeSlices(project.Recordings[0].RecordingFile, recording.RecordingFile, filePath, recording.VersionMetaData, project.Metadata, sourceVideo, studentVideo) && success) : (MergeWithOverlay(project.Recordings[0].RecordingFile, recording.RecordingFile, filePath, recording.VersionMetaData, project.Metadata, sourceVideo, studentVideo) && success));
            }
            return success;
        }

        /// <summary>
        /// Exports every student recording, skipping index 0 as MergeAllRecordings does, and
        /// reports whether all exports succeeded.
        /// </summary>
        public bool ExportAllRecordings(MediaProject project, string path, bool studentVideo)
        {
            bool success = true;
            List<string> usedFileNames = new();
            for (int i = 1; i < project.Recordings.Count; i++)
            {
                Recording recording = project.Recordings[i];
                string filePath = path + FormLoader.ReplacePath(10196) + recording.StudentName + (studentVideo ? FormLoader.ReplacePath(11005) : FormLoader.ReplacePath(10996));
                filePath = GetUniqueFileName(filePath, usedFileNames);
                // The export call sits to the left of && success, so it still runs for later
                // recordings after an earlier one has failed. Only the none type uses slices here;
                // every other type is converted whole.
                success = (project.Metadata.TypeOfInterpreting == RecordingMetadata.InterpretingType.none ? (ExportSlices(recording.RecordingFile, filePath, recording.VersionMetaData, studentVideo) && success) : (ConvertFile(recording.RecordingFile, filePath, studentVideo) && success));
            }
            return success;
        }

        /// <summary>
        /// Returns fileName if it is not yet in usedFileNames, and otherwise the first numbered
        /// variant that is free. The result is recorded in the list, so a later call with the same
        /// name moves on to the next number. fileName must contain a '.', because the extension is
        /// taken from its last one.
        /// </summary>
        private string GetUniqueFileName(string fileName, List<string> usedFileNames)
        {
            string uniqueName = fileName;
            string extension = uniqueName.Substring(uniqueName.LastIndexOf('.'));
            // Each pass rebuilds the name from the base name without its extension, the counter
            // and the extension, so numbers do not pile up. For example, if "x.ext" and the
            // variant built with 1 are both taken, the variant with 2 is returned.
            for (int i = 1; usedFileNames.Contains(uniqueName); uniqueName = string.Format(FormLoader.ReplacePath(12038), fileName.Replace(extension, ""), i++, extension))
            {
            }
            usedFileNames.Add(uniqueName);
            return uniqueName;
        }

        /// <summary>
        /// Re-encodes a whole file in a single FFmpeg pass; the video flag selects which option
        /// string goes into the command.
        /// </summary>
        private bool ConvertFile(string sourceFile, string outputFile, bool video)
        {
            bool success = true;
            string directoryName = Path.GetDirectoryName(sourceFile) ?? string.Empty;
            int totalSteps = 1;
            int step = 0;
            string format = FormLoader.ReplacePath(12063);
            string options = video ? FormLoader.ReplacePath(12113) : FormLoader.ReplacePath(12106);
            // The format's slots are the input file, the option string and the output path, in
            // that order.
            string args = string.Format(format, sourceFile, options, outputFile);
            ReportStatus(FormLoader.ReplacePath(12138), ++step, totalSteps);
            if (!FFMpegExe.ExecuteAndCheckResult(args, outputFile))
            {
                LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(12167), Severity.error, true);
                success = false;
            }
            // Cleanup runs on both outcomes and targets the source file's directory.
            DeleteTemporaryFiles(directoryName);
            return success;
        }

        /// <summary>
        /// Exports a recording along its slices. With fewer than two slices, or for audio-only
        /// output, the file is converted whole, as ConvertFile does. Otherwise one command receives
        /// every slice's time range and writes to a temporary path that is then renamed to
        /// outputFile.
        /// </summary>
        private bool ExportSlices(string sourceFile, string outputFile, RecordingVersion versionMetaData, bool video)
        {
            string directoryName = Path.GetDirectoryName(sourceFile) ?? string.Empty;
            int totalSteps = 1;
            int step = 0;
            // The else branch is reached only when video is true, so the video-only choices inside
            // it always take their video side.
            if (versionMetaData.Slices.Count < 2 || !video)
            {
                string args = string.Format(FormLoader.ReplacePath(12063), sourceFile, video ? FormLoader.ReplacePath(12113) : FormLoader.ReplacePath(12106), outputFile);
                ReportStatus(FormLoader.ReplacePath(12138), ++step, totalSteps);
                if (!FFMpegExe.ExecuteAndCheckResult(args, outputFile))
                {
                    LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(12246), Severity.error, true);
                    DeleteTemporaryFiles(directoryName);
                    return false;
                }
            }
            else
            {
                ReportStatus(FormLoader.ReplacePath(12337), ++step, totalSteps);
                StringBuilder stringBuilder = new();
                int playedTime = 0;
                // Slice ranges are laid end to end on the exported timeline, using durations only
                // and not StartTime. For example, durations 2000 and 3000 ms give 0 to 2 and 2 to
                // 5 seconds.
                for (int i = 0; i < versionMetaData.Slices.Count; i++)
                {
                    stringBuilder.Append(string.Format(FormLoader.ReplacePath(12382),
                        FormLoader.ReplacePath(12682) + (i + 1),
                        string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), playedTime / 1000f),
                        string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), (playedTime + versionMetaData.Slices[i].Duration) / 1000f)));
                    playedTime += versionMetaData.Slices[i].Duration;
                }
                // Trims the last character of the joined ranges, so the final slice's entry does
                // not end with a trailing character.
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                string targetFile = video ? Path.ChangeExtension(outputFile, FormLoader.ReplacePath(12714)) : outputFile;
                if (!FFMpegExe.ExecuteAndCheckResult(string.Format(FormLoader.ReplacePath(12721), sourceFile, stringBuilder.ToString(), video ? FormLoader.ReplacePath(12810) : string.Empty, targetFile), targetFile))
                {
                    LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(12883), Severity.error, true);
                    DeleteTemporaryFiles(directoryName);
                    return false;
                }
                // If the temporary target's extension matches this value, the result is moved onto
                // outputFile, and any existing file there is deleted first because File.Move does
                // not overwrite.
                if (Path.GetExtension(targetFile).ToLower().Equals(FormLoader.ReplacePath(12978)))
                {
                    if (File.Exists(outputFile))
                    {
                        File.Delete(outputFile);
                    }
                    File.Move(targetFile, outputFile);
                }
            }
            DeleteTemporaryFiles(directoryName);
            return true;
        }

        /// <summary>
        /// Merges the student recording with the source, shifting the student by the first slice's
        /// start time. When video is requested, it first prepares a picture track: the source
        /// video, the student video (with blank frames in front when it is delayed), or both
        /// composed into one frame. Both audio files are then prepared and combined with the
        /// picture in a final command. totalSteps starts at 3, grows by 3 for the delay padding and
        /// by 1 when both videos are composed.
        /// </summary>
        private bool MergeWithOverlay(string sourceFile, string studentFile, string outputFile, RecordingVersion versionMetaData, RecordingMetadata projectMetaData, bool sourceVideo, bool studentVideo)
        {
            int totalSteps = 3;
            int step = 0;
            // The delay is in milliseconds; with no slices the student starts together with the
            // source.
            int studentDelay = ((versionMetaData.Slices.Count <= 0) ? 0 : versionMetaData.Slices[0].StartTime);
            string args = "";
            string directoryName = Path.GetDirectoryName(studentFile) ?? string.Empty;
            string videoFile = "";
            // Only the source has video, so its file is used as the picture as it is and no video
            // preparation runs.
            if (sourceVideo && !studentVideo)
                videoFile = sourceFile;
            else if (studentVideo)
            {
                totalSteps += sourceVideo ? 1 : 0;
                videoFile = studentFile;
                // A delayed student video needs blank frames in front so that its picture stays in
                // sync with its audio once the audio is offset.
                if (studentDelay > 0)
                {
                    totalSteps += 3;
                    videoFile = Path.Combine(Path.GetDirectoryName(studentFile) ?? String.Empty, Path.GetFileNameWithoutExtension(studentFile) + FormLoader.ReplacePath(12987));
                    string mediaFilePath = Path.Combine(Path.GetDirectoryName(studentFile) ?? String.Empty, Path.GetFileNameWithoutExtension(studentFile) + FormLoader.ReplacePath(13004));
                    // First the student video is re-encoded at FrameRate into an intermediate
                    // file, so the blank clip created next can match its rate.
                    args = string.Format(FormLoader.ReplacePath(13043), studentFile, FrameRate, mediaFilePath);
                    ReportStatus(FormLoader.ReplacePath(13193), ++step, totalSteps);
                    if (!FFMpegExe.ExecuteAndCheckResult(args, mediaFilePath))
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(13254), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    string videoDimensions = FFMpegExe.GetVideoDimensions(mediaFilePath);
                    string pixelFormat = FFMpegExe.GetPixelFormat(mediaFilePath);
                    // Without a size and pixel format the blank clip cannot be made to match, so
                    // the merge stops here.
                    if (videoDimensions.Length == 0 || pixelFormat.Length == 0)
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(13365), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    string blankFilePath = Path.GetDirectoryName(studentFile) + FormLoader.ReplacePath(13488);
                    ReportStatus(FormLoader.ReplacePath(13517), ++step, totalSteps);
                    // The blank clip lasts exactly studentDelay milliseconds and copies the
                    // student video's size and pixel format.
                    if (!CreateBlankVideo(blankFilePath, studentDelay, videoDimensions, pixelFormat))
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(13594), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    // Concatenates the blank clip and the re-encoded student video into a path
                    // with the alternative extension, which is then renamed to videoFile.
                    args = string.Format(FormLoader.ReplacePath(13685), blankFilePath, mediaFilePath, Path.ChangeExtension(videoFile, FormLoader.ReplacePath(12714)));
                    ReportStatus(FormLoader.ReplacePath(13762), ++step, totalSteps);
                    if (!FFMpegExe.ExecuteAndCheckResult(args, Path.ChangeExtension(videoFile, FormLoader.ReplacePath(12714))))
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(13851), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    File.Move(Path.ChangeExtension(videoFile, FormLoader.ReplacePath(12714)), videoFile);
                }
                if (sourceVideo)
                {
                    // 640 is the fallback width, used when probing the main video returns no "WxH"
                    // value.
                    int widthResize = 640;
                    string mainVideoDimensions = FFMpegExe.GetVideoDimensions(ShowSourceOnMainWindow ? sourceFile : videoFile);
                    if (mainVideoDimensions.IndexOf('x') > 0)
                    {
                        // Takes the digits before the 'x' of the main video's "WxH" string.
                        // Convert.ToInt16 throws for widths above 32767.
                        widthResize = Convert.ToInt16(mainVideoDimensions.Substring(0, mainVideoDimensions.IndexOf('x')));
                    }
                    string overlayFile = Path.Combine(Path.GetDirectoryName(studentFile) ?? String.Empty, Path.GetFileNameWithoutExtension(studentFile) + FormLoader.ReplacePath(13976));
                    // In the side-by-side layout the source is always the first input, whatever
                    // ShowSourceOnMainWindow says.
                    if (VideoOverlayPosition == VideoOverlayPosition.sidebyside)
                    {
                        args = string.Format(FormLoader.ReplacePath(14007), new object[5]
                        {
                            sourceFile,
                            videoFile,
                            widthResize,
                            string.Format(FormLoader.ReplacePath(14363), widthResize),
                            overlayFile
                        });
                        ReportStatus(FormLoader.ReplacePath(14382), ++step, totalSteps);
                    }
                    else
                    {
                        // Picture-in-picture: the main and inset inputs follow
                        // ShowSourceOnMainWindow, and the inset size is a third of the main width.
                        // For example, a width of 1280 gives 426.666..., written with invariant
                        // formatting.
                        string format = FormLoader.ReplacePath(14493);
                        object[] values = new object[7]
                        {
                            ShowSourceOnMainWindow ? sourceFile : videoFile,
                            ShowSourceOnMainWindow ? videoFile : sourceFile,
                            string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(14757), widthResize / 3f),
                            string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(14770), widthResize / 3f),
                            null,
                            null,
                            null
                        };
                        // values[4] picks one vertical expression for the two bottom corners and
                        // another for the top ones; values[5] picks one horizontal expression for
                        // the two left corners and another for the right ones.
                        values[4] = (VideoOverlayPosition == VideoOverlayPosition.bottomleft || VideoOverlayPosition == VideoOverlayPosition.bottomright) ? FormLoader.ReplacePath(14834) : FormLoader.ReplacePath(14795);
                        values[5] = ((VideoOverlayPosition != VideoOverlayPosition.bottomleft && VideoOverlayPosition != VideoOverlayPosition.topleft) ? FormLoader.ReplacePath(14839) : FormLoader.ReplacePath(14834));
                        values[6] = overlayFile;
                        args = string.Format(format, values);
                        ReportStatus(FormLoader.ReplacePath(14878), ++step, totalSteps);
                    }
                    if (!FFMpegExe.ExecuteAndCheckResult(args, overlayFile))
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(14971), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    // The composed picture replaces the padded-student name, with any earlier file
                    // there deleted first, so the final command always reads the picture from one
                    // known path.
                    videoFile = Path.Combine(Path.GetDirectoryName(studentFile) ?? String.Empty, Path.GetFileNameWithoutExtension(studentFile) + FormLoader.ReplacePath(12987));
                    if (File.Exists(videoFile))
                    {
                        File.Delete(videoFile);
                    }
                    File.Move(overlayFile, videoFile);
                }
            }
            // Each audio source is run through the same preparation format into a sibling file.
            // The student goes first, so its failure is reported before any work is done on the
            // source.
            string preparedStudentFile = Path.GetDirectoryName(studentFile) + FormLoader.ReplacePath(10196) + Path.GetFileNameWithoutExtension(studentFile) + FormLoader.ReplacePath(15074);
            args = string.Format(FormLoader.ReplacePath(15091), studentFile, preparedStudentFile);
            ReportStatus(FormLoader.ReplacePath(15138), ++step, totalSteps);
            if (!FFMpegExe.ExecuteAndCheckResult(args, preparedStudentFile))
            {
                LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(15193), Severity.error, true);
                DeleteTemporaryFiles(directoryName);
                return false;
            }
            string preparedSourceFile = Path.GetDirectoryName(sourceFile) + FormLoader.ReplacePath(10196) + Path.GetFileNameWithoutExtension(sourceFile) + FormLoader.ReplacePath(15074);
            args = string.Format(FormLoader.ReplacePath(15091), sourceFile, preparedSourceFile);
            ReportStatus(FormLoader.ReplacePath(15316), ++step, totalSteps);
            if (!FFMpegExe.ExecuteAndCheckResult(args, preparedSourceFile))
            {
                LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(15193), Severity.error, true);
                DeleteTemporaryFiles(directoryName);
                return false;
            }
            // Lengths are taken from the prepared files, and the student side includes the delay.
            // For example, a 60 s source against a 55 s student with a 3000 ms delay gives 58 s,
            // so sourceIsLonger is true and the extra option goes into slot 4 instead of slot 5.
            TimeSpan sourceLength = FFMpegExe.GetMediaLength(preparedSourceFile);
            TimeSpan delayedStudentLength = FFMpegExe.GetMediaLength(preparedStudentFile) + TimeSpan.FromMilliseconds(studentDelay);
            bool sourceIsLonger = sourceLength > delayedStudentLength;
            // With no picture, videoFile is empty, its extension is empty and outputFile is
            // written directly; the picture argument and the video option are also left out below.
            string targetFile = Path.GetExtension(videoFile).ToLower().Equals(FormLoader.ReplacePath(12978)) ? Path.ChangeExtension(outputFile, FormLoader.ReplacePath(12714)) : outputFile;
            args = string.Format(FormLoader.ReplacePath(15369), new object[8]
            {
                preparedSourceFile,
                preparedStudentFile,
                (videoFile.Length != 0) ? (FormLoader.ReplacePath(15649) + videoFile + FormLoader.ReplacePath(15658)) : "",
                studentDelay,
                sourceIsLonger ? FormLoader.ReplacePath(15661) : "",
                sourceIsLonger ? "" : FormLoader.ReplacePath(15661),
                (videoFile.Length != 0) ? FormLoader.ReplacePath(15672) : "",
                targetFile
            });
            ReportStatus(FormLoader.ReplacePath(15711), ++step, totalSteps);
            if (!FFMpegExe.ExecuteAndCheckResult(args, targetFile))
            {
                LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(15748), Severity.error, true);
                DeleteTemporaryFiles(directoryName);
                return false;
            }
            if (Path.GetExtension(targetFile).ToLower().Equals(FormLoader.ReplacePath(12978)))
            {
                if (File.Exists(outputFile))
                {
                    File.Delete(outputFile);
                }
                File.Move(targetFile, outputFile);
            }
            ReportStatus(FormLoader.ReplacePath(15827), ++step, totalSteps);
            DeleteTemporaryFiles(directoryName);
            return true;
        }

        /// <summary>
        /// Merges along the slices: alternating pieces of source and student are cut and then
        /// joined in one command. It returns false without running anything when there are no
        /// slices. When only one side has video, the audio-only side is first padded with a blank
        /// picture, so both sides have the same kind of streams for the join.
        /// </summary>
        private bool MergeSlices(string sourceFile, string studentFile, string outputFile, RecordingVersion versionMetaData, RecordingMetadata projectMetaData, bool sourceVideo, bool studentVideo)
        {
            string directoryName = Path.GetDirectoryName(studentFile) ?? String.Empty;
            if (versionMetaData.Slices.Count > 0)
            {
                List<string> sourceSegments = new();
                List<string> studentSegments = new();
                int playedTime = 0;
                int sourcePosition = 0;
                // The shortest-track length is used, so a cut never asks for more than both
                // streams of a file contain.
                TimeSpan length = GetShortestTrackLength(studentFile);
                double studentLength = length.TotalMilliseconds;
                length = GetShortestTrackLength(sourceFile);
                double sourceLength = length.TotalMilliseconds;
                string sourceDimensions = string.Empty;
                string studentDimensions = string.Empty;
                bool audioOnly = !sourceVideo && !studentVideo;
                int step = 0;
                // Counts two setup steps, a source cut and a student cut per slice, and the join.
                // Video adds one probe step, plus two more when only one side has video.
                int totalSteps = 2 + versionMetaData.Slices.Count * 2 + 1;
                if (!audioOnly)
                {
                    totalSteps++;
                    if (!sourceVideo || !studentVideo)
                    {
                        totalSteps += 2;
                    }
                    ReportStatus(FormLoader.ReplacePath(15886), ++step, totalSteps);
                    // When both sides have video, the student's dimensions are replaced by a
                    // string built from the source's, so the student pieces are scaled to match.
                    GetVideoDimensions(sourceFile, studentFile, sourceVideo && studentVideo, out sourceDimensions, out studentDimensions);
                    if (!sourceVideo || !studentVideo)
                    {
                        // The blank clip runs for the audio-only file's full length and takes its
                        // size and pixel format from the video side.
                        string audioSideFile = sourceVideo ? studentFile : sourceFile;
                        string blankDimensions = (sourceVideo ? sourceDimensions : studentDimensions);
                        length = FFMpegExe.GetMediaLength(audioSideFile);
                        double audioSideLength = length.TotalMilliseconds;
                        string pixelFormat = FFMpegExe.GetPixelFormat(sourceVideo ? sourceFile : studentFile);
                        string blankFile = Path.GetDirectoryName(studentFile) + FormLoader.ReplacePath(10196) + Path.GetFileNameWithoutExtension(audioSideFile) + FormLoader.ReplacePath(15939);
                        string paddedFile = Path.GetDirectoryName(studentFile) + FormLoader.ReplacePath(10196) + Path.GetFileNameWithoutExtension(audioSideFile) + FormLoader.ReplacePath(15968);
                        ReportStatus(FormLoader.ReplacePath(16001), ++step, totalSteps);
                        if (CreateBlankVideo(blankFile, (int)audioSideLength, blankDimensions, pixelFormat))
                        {
                            string padArgs = string.Format(FormLoader.ReplacePath(16046), audioSideFile, blankFile, paddedFile);
                            ReportStatus(FormLoader.ReplacePath(16200), ++step, totalSteps);
                            if (!FFMpegExe.ExecuteAndCheckResult(padArgs, paddedFile))
                            {
                                LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(16261), Severity.error, true);
                                DeleteTemporaryFiles(directoryName);
                                return false;
                            }
                            // From here on the padded file stands in for the audio-only side, with
                            // the video side's dimensions, so the cut loop treats both sides as
                            // video.
                            if (sourceVideo)
                            {
                                studentFile = paddedFile;
                                studentDimensions = blankDimensions;
                            }
                            else
                            {
                                sourceFile = paddedFile;
                                sourceDimensions = blankDimensions;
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
                // If the last slice starts more than one second away from the source's end, an
                // extra source-only segment runs from that start to the end. For example, a 120000
                // ms source whose last slice starts at 100000 ms turns 5 slices into 6 segments.
                bool hasTrailingSegment = Math.Abs(versionMetaData.Slices[versionMetaData.Slices.Count - 1].StartTime - sourceLength) > 1000.0;
                int segmentCount = versionMetaData.Slices.Count + (hasTrailingSegment ? 1 : 0);
                for (int i = 0; i < segmentCount; i++)
                {
                    bool isTrailingSegment = hasTrailingSegment && i == segmentCount - 1;
                    // Null only for the trailing segment; recordingSlice is dereferenced below
                    // only on paths where it is set.
                    RecordingSlice? recordingSlice = i < versionMetaData.Slices.Count ? versionMetaData.Slices[i] : null;
                    string sourceSegment = string.Format(FormLoader.ReplacePath(16372), Path.GetDirectoryName(sourceFile), Path.GetFileNameWithoutExtension(sourceFile), i, audioOnly ? FormLoader.ReplacePath(11014) : FormLoader.ReplacePath(12714));
                    sourceSegments.Add(sourceSegment);
                    string studentSegment = string.Format(FormLoader.ReplacePath(16372), Path.GetDirectoryName(studentFile), Path.GetFileNameWithoutExtension(studentFile), i, audioOnly ? FormLoader.ReplacePath(11014) : FormLoader.ReplacePath(12714));
                    // The trailing segment has no student counterpart, so its student name is
                    // built but never added to the join list.
                    if (!isTrailingSegment)
                    {
                        studentSegments.Add(studentSegment);
                    }
                    // The source piece runs from where the last slice started up to this slice's
                    // start; the trailing piece gets no duration and runs to the end of the file.
                    string sourceCutArgs = string.Format(FormLoader.ReplacePath(16421), new object[5] { sourceFile, string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), sourcePosition / 1000f), isTrailingSegment ? "" : string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(16595), (recordingSlice.StartTime - sourcePosition) / 1000f), audioOnly ? "" : string.Format(FormLoader.ReplacePath(16620), FrameRate), sourceSegment });
                    ReportStatus(FormLoader.ReplacePath(16725) + (i + 1), ++step, totalSteps);
                    if (!FFMpegExe.ExecuteAndCheckResult(sourceCutArgs, sourceSegment))
                    {
                        LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(16768), Severity.error, true);
                        DeleteTemporaryFiles(directoryName);
                        return false;
                    }
                    if (recordingSlice != null)
                    {
                        // The student piece starts at the total duration of earlier slices and
                        // lasts this slice's Duration. The last slice instead takes everything
                        // left in the student file. For example, slices (start 10000, duration
                        // 4000) and (start 25000, duration 6000) give source 0–10 s with student
                        // 0–4 s, then source 10–25 s with student from 4 s to the end.
                        string studentCutArgs = string.Format(FormLoader.ReplacePath(16887), new object[5] { studentFile, string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), playedTime / 1000f), (i == versionMetaData.Slices.Count - 1) ? string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), (float)(studentLength - playedTime) / 1000f) : string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), recordingSlice.Duration / 1000f), audioOnly ? "" : string.Format(FormLoader.ReplacePath(17067), FrameRate, studentDimensions), studentSegment });
                        ReportStatus(FormLoader.ReplacePath(17199) + (i + 1), ++step, totalSteps);
                        if (!FFMpegExe.ExecuteAndCheckResult(studentCutArgs, studentSegment))
                        {
                            LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(17244), Severity.error, true);
                            DeleteTemporaryFiles(directoryName);
                            return false;
                        }
                        playedTime += recordingSlice.Duration;
                        // The source resumes at the slice's start time and does not advance by the
                        // student duration, so the source timeline and the student timeline are
                        // tracked separately.
                        sourcePosition = recordingSlice.StartTime;
                    }
                }
                string targetFile = Path.GetExtension(outputFile).ToLower().Equals(FormLoader.ReplacePath(11005)) ? Path.ChangeExtension(outputFile, FormLoader.ReplacePath(12714)) : outputFile;
                StringBuilder stringBuilder = new();
                // Interleaves the pieces as source, student, source, student and so on, ending
                // with the trailing source piece when there is one; the final '|' is trimmed
                // afterwards.
                for (int j = 0; j < sourceSegments.Count; j++)
                {
                    stringBuilder.Append(sourceSegments[j]);
                    stringBuilder.Append('|');
                    if (j < studentSegments.Count)
                    {
                        stringBuilder.Append(studentSegments[j]);
                        stringBuilder.Append('|');
                    }
                }
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
                string joinArgs = string.Format(FormLoader.ReplacePath(17365), stringBuilder.ToString(), audioOnly ? "" : FormLoader.ReplacePath(12113), targetFile);
                ReportStatus(FormLoader.ReplacePath(17422), ++step, totalSteps);
                if (!FFMpegExe.ExecuteAndCheckResult(joinArgs, targetFile))
                {
                    LoggerService.Logger.Log(Category.FFMPEG, FormLoader.ReplacePath(17501), Severity.error, true);
                    DeleteTemporaryFiles(directoryName);
                    return false;
                }
                if (Path.GetExtension(targetFile).ToLower().Equals(FormLoader.ReplacePath(12978)))
                {
                    if (File.Exists(outputFile))
                    {
                        File.Delete(outputFile);
                    }
                    File.Move(targetFile, outputFile);
                }
                ReportStatus(FormLoader.ReplacePath(15827), ++step, totalSteps);
                DeleteTemporaryFiles(directoryName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renders a blank clip of duration milliseconds, or returns false without running FFmpeg
        /// when any input is empty or the duration is not positive. Dimensions may use ':' or 'x'
        /// and are normalised to 'x'. Neither call in this class sets withAudio.
        /// </summary>
        private bool CreateBlankVideo(string filePath, int duration, string dimensions, string pixelFormat, bool withAudio = false)
        {
            if (filePath.Length == 0 || duration <= 0 || dimensions.Length == 0 || pixelFormat.Length == 0)
            {
                return false;
            }
            dimensions = dimensions.Replace(':', 'x');
            // Converts milliseconds to seconds with invariant formatting; for example, 2500
            // becomes 2.5.
            string seconds = string.Format(CultureInfo.InvariantCulture, FormLoader.ReplacePath(12695), duration / 1000f);
            string args = string.Format(FormLoader.ReplacePath(17746), new object[6]
            {
                seconds,
                dimensions,
                withAudio ? string.Format(FormLoader.ReplacePath(17970), seconds) : "",
                pixelFormat,
                FrameRate,
                filePath
            });
            return FFMpegExe.ExecuteAndCheckResult(args, filePath);
        }

        /// <summary>
        /// A zero length is taken to mean the track is missing, so the other track's length is
        /// returned; when both tracks exist the shorter one wins. For example, 61.2 s of audio and
        /// 61.0 s of video give 61.0 s, and a file with neither track gives zero.
        /// </summary>
        private TimeSpan GetShortestTrackLength(string file)
        {
            TimeSpan audioLength = FFMpegExe.GetMediaLengthOfTrack(file, true);
            TimeSpan videoLength = FFMpegExe.GetMediaLengthOfTrack(file, false);
            if (audioLength == TimeSpan.Zero)
            {
                return videoLength;
            }
            if (videoLength == TimeSpan.Zero)
            {
                return audioLength;
            }
            if (audioLength >= videoLength)
            {
                return videoLength;
            }
            return audioLength;
        }

        /// <summary>
        /// Returns both sizes in "W:H" form, or empty strings when probing fails. The student size
        /// is replaced only when both probes succeeded and sameSize is set.
        /// </summary>
        private void GetVideoDimensions(string sourceFile, string studentFile, bool sameSize, out string sourceDimensions, out string studentDimensions)
        {
            sourceDimensions = FFMpegExe.GetVideoDimensions(sourceFile).Replace('x', ':');
            studentDimensions = FFMpegExe.GetVideoDimensions(studentFile).Replace('x', ':');
            if (sourceDimensions.Length > 0 && studentDimensions.Length > 0 && sameSize)
            {
                studentDimensions = string.Format(FormLoader.ReplacePath(18106), sourceDimensions);
            }
        }

        /// <summary>
        /// Deletes the files in directory that match the pattern and ignores any file that cannot
        /// be deleted, so cleanup never turns a finished export into a failure. A missing or empty
        /// directory path does nothing.
        /// </summary>
        private void DeleteTemporaryFiles(string directory)
        {
            if (Directory.Exists(directory))
            {
                DirectoryInfo directoryInfo = new(directory);
                foreach (FileInfo item in directoryInfo.EnumerateFiles(FormLoader.ReplacePath(18244)))
                {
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

        /// <summary>
        /// Combines the step, the total and the message into one string and raises StatusChanged
        /// synchronously on the calling thread.
        /// </summary>
        private void ReportStatus(string message, int step, int totalSteps)
        {
            statusChanged?.Invoke(this, string.Format(FormLoader.ReplacePath(18259), step, totalSteps, message));
        }
    }
}
