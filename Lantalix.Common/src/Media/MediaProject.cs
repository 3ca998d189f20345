/*
 * MediaProject keeps an editable project in a working folder made from a packed project file, and
 * writes it back. Load turns the project file into a temporary zip, unzips it into the working
 * folder, reads its RecordingMetadata and fills Recordings: the source recording first, then
 * versions. CreateNew builds a new working folder from a source media file instead. Versions can
 * then be added, removed, renumbered and chosen. Save writes all metadata, zips the folder and
 * encodes the zip to the target, and Close deletes the working folder. Each Recording holds one
 * file, its position and display name, and stores its Chosen flag in its version metadata.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using iqmp_common;
using Lantalix.Common;
using Lantalix.ITF;
using Lantalix.Util.Logging;

namespace Lantalix.Media
{
	public class MediaProject
	{

		/// <summary>
		/// The user id is written as ModifiedBy on new project metadata and on each version added
		/// later; a null metadata argument is replaced by a default instance.
		/// </summary>
		public MediaProject(string user, string fileLocation = null, RecordingMetadata metadata = null)
		{
			UserID = user;
			Recordings = new List<Recording>();
			Metadata = metadata ?? new RecordingMetadata();
			FileLocation = fileLocation;
		}

		private string UserID { get; }
		public string Name { get; set; }
		public string FileLocation { get; private set; }
		/// <summary>
		/// Set only after a successful Load or Save.
		/// </summary>
		public string ProjectFilePath { get; set; }
		public RecordingMetadata Metadata { get;private set; }
		public List<Recording> Recordings { get; private set; }
		public string SourceName { get; set; }
		public string VersionName { get; set; }

		/// <summary>
		/// Old metadata and recordings are cleared first, so a failed load leaves Metadata null and
		/// Recordings empty.
		/// </summary>
		public bool Load(string projFile, string workingDir)
        {
			Metadata = null;
			Recordings.Clear();

			bool success = ExtractProject(workingDir, projFile);
			if (success)
			{
				ProjectFilePath = projFile;				
				Metadata = RecordingMetadata.Load(FileLocation);
				var file = FileLocation + "\\" + Metadata.FileName;
				if (File.Exists(file))
				{
					Recordings.Add(new Recording() { RecordingFile = file, StudentName = SourceName });
				}
				else if (!string.IsNullOrEmpty(Metadata.FileName))
                {
					// A project whose source media file is missing counts as a failed load, and it
					// triggers Close, which deletes the working folder. A project made without a
					// source file names none and loads.
					success = false;
                }
			}
			if (success)
			{
				// Versions are looked up only when the project names a source file, and how they
				// are found depends on the project type.
				if (!string.IsNullOrEmpty(Metadata.FileName))
				{
					switch (Metadata.TypeOfProject)
					{
						case RecordingMetadata.ProjectType.iQ:
							LoadInterpreterVersions();
							break;
						case RecordingMetadata.ProjectType.iQMP:
							LoadRecordedVersions();
							break;
					}
				}
			}
			else
			{
				Close();
			}

			return success;
		}

		/// <summary>
		/// Position is i + 1 whether or not earlier files exist, so a missing version file leaves a
		/// gap and Position no longer matches the list index.
		/// </summary>
		private void LoadRecordedVersions()
		{
			for (int i = 0; i < Metadata.VersionList.Count; ++i)
			{
				var file = Path.Combine(FileLocation, Metadata.VersionList[i]);
				if (File.Exists(file))
				{
					Recordings.Add(new Recording()
					{
						RecordingFile = file,
						Position = i + 1,
						StudentName = string.Format(VersionName ?? VectorEditor.ReplacePath(1482), i + 1),
						VersionMetaData = RecordingVersion.Load(file)
					});
				}
			}
		}

		/// <summary>
		/// Only the file name goes into VersionList, since LoadRecordedVersions joins it to
		/// FileLocation again. Nothing is written to disk until Save.
		/// </summary>
		public Recording AddRecordedVersion(string path, int position, List<RecordingSlice> slices)
		{
			var file = Path.GetFileName(path);

			var recording = new Recording()
			{
				RecordingFile = path,
				StudentName = string.Format(VersionName ?? VectorEditor.ReplacePath(1482), position),
				Position = position,
				VersionMetaData = new RecordingVersion(file, false)
				{
					Slices = slices,
					ModifiedBy = UserID,
				}
			};

			Recordings.Add(recording);
			Metadata.VersionList.Add(file);

			return recording;
		}

		/// <summary>
		/// Index 0 is the source recording and cannot be removed. Recordings index n maps to
		/// VersionList index n - 1. For example, with source, v1, v2 and v3, removing index 2 drops
		/// VersionList entry 1, renumbers v3 to position 2, deletes markers at position 2 and moves
		/// markers at 3 to 2.
		/// </summary>
		public bool RemoveRecordedVersion(int index)
		{
			if (index > 0 && index < Recordings.Count)
			{
				var path = Recordings[index].RecordingFile;
				Recordings.RemoveAt(index);
				Metadata.VersionList.RemoveAt(index - 1);

				for (int i = index; i < Recordings.Count; ++i)
				{
					Recordings[i].Position--;
					Recordings[i].StudentName = string.Format(VersionName ?? VectorEditor.ReplacePath(1482), Recordings[i].Position);
				}

				// The matches are copied to a list first because removing items from MarkerList
				// while enumerating the Where query over it would throw.
				var markers = new List<Marker>(Metadata.MarkerList.Where(i => i.StudentPosition == index));
				foreach (var marker in markers)
				{
					Metadata.MarkerList.Remove(marker);
				}
				foreach (Marker marker in Metadata.MarkerList.Where(i => i.StudentPosition > index))
				{
					--marker.StudentPosition;
				}

				try
				{
					// For "C:\w\P\v3.mp4" the folder is "C:\w\P\" and the base name "v3", so every
					// file named "v3.*" there is deleted. A name without a dot makes Substring
					// throw, which is only logged, and the method still returns true.
					var directory = path.Substring(0, path.LastIndexOf('\\') + 1);
					var baseName = path.Replace(directory, "");
					baseName = baseName.Substring(0, baseName.IndexOf('.'));
					DirectoryInfo di = new DirectoryInfo(directory);
					foreach (var file in di.EnumerateFiles(baseName + ".*"))
					{
						file.Delete();
					}
				}
				catch (Exception ex)
				{
					LoggerService.Logger.Log(Category.BM, ex, "Could not selectively delete files in version directory", true);
				}

				return true;
			}
			else
			{
				return false;
			}
		}	

		/// <summary>
		/// The match is by Position, not list index. Only a recording with version metadata can be
		/// chosen, and setting Chosen on every recording clears the others.
		/// </summary>
		public void ChooseRecordedVersion(int index)
		{
			var chosen = Recordings.Where(i => i.Position == index).FirstOrDefault();
			if (chosen != null)
			{
				if (chosen.VersionMetaData != null)
				{
					foreach (var r in this.Recordings)
					{
						r.Chosen = r == chosen;
					}
				}
			}
		}

		public Recording GetChosenRecordedVersion()
		{
			return Recordings.Where(i => i.Chosen).FirstOrDefault();
		}

		/// <summary>
		/// With nothing chosen, the last recording is returned; that is the source recording when
		/// there are no versions, and null when the list is empty.
		/// </summary>
		public Recording GetChosenOrLastVersion()
		{
			Recording recording = GetChosenRecordedVersion();
			if (recording == null)
			{
				if(Recordings.Count > 0)
                {
					recording = Recordings[Recordings.Count - 1];
				}
			}

			return recording;
		}

		/// <summary>
		/// Subfolders are scanned three times: for StudentFileName in "NN - Name" folders, then for
		/// the .wav and .avi names in "_NN - Name" folders. For example, "student.mp4" also gives
		/// "student.wav" and "student.avi".
		/// </summary>
		private void LoadInterpreterVersions()
        { 
			DirectoryInfo di = new DirectoryInfo(FileLocation);
			var matchingName = Metadata.StudentFileName;

			AddVersionsFromDirectories(di, matchingName, false);
			matchingName = matchingName.Substring(0, matchingName.LastIndexOf('.')) + ".wav";
			AddVersionsFromDirectories(di, matchingName, true);
			matchingName = matchingName.Substring(0, matchingName.LastIndexOf('.')) + ".avi";
			AddVersionsFromDirectories(di, matchingName, true);

			// Deep versions carry 200 added to their position, so after sorting they come after
			// the plain ones.
			Recordings.Sort((x, y) => x.Position.CompareTo(y.Position));
		}

		private void AddVersionsFromDirectories(DirectoryInfo di, string matchingName, bool deep)
        {
			// A folder qualifies only if it directly contains a file with exactly matchingName.
			foreach (var version in di.GetDirectories().Where(i => i.GetFiles().Select(f => f.Name).Contains(matchingName)).ToList())
			{
				// The name must split into exactly two parts on " - ", so a name that itself
				// contains " - " is skipped. For example, "03 - Student" gives position 3, and
				// "_03 - Student" in a deep pass gives 203.
				var split = version.Name.Split(new string[] { " - " }, StringSplitOptions.None);
				if (split.Length == 2)
				{
					if (TryParsePosition(split[0], deep, out int position))
					{
						var studentName = split[1].Trim();

						var recording = new Recording()
						{
							Position = position + (deep ? 200 : 0),
							StudentName = studentName,
							RecordingFile = version.FullName + "\\" + matchingName,
						};
						recording.VersionMetaData = RecordingVersion.Load(recording.RecordingFile);
						Recordings.Add(recording);
					}
				}
			}
		}

		/// <summary>
		/// Deep folder numbers must start with "_", which is removed before parsing; any other text
		/// fails and position stays 0.
		/// </summary>
		private bool TryParsePosition(string value, bool deep, out int position)
        {
			position = 0;
			if (deep)
            {
				if (value.StartsWith("_")) 
					return int.TryParse(value.Substring(1), out position);
				else
					return false;
            }
			else
				return int.TryParse(value, out position);
		}

		/// <summary>
		/// Returns true only when the unzip succeeded. The temporary zip is deleted afterwards in
		/// every case where the project file exists.
		/// </summary>
		private bool ExtractProject(string dir, string project)
        {
			bool success = false;
			try
			{
				FileInfo fi = new FileInfo(project);
				if (fi.Exists)
				{
					// For example, "Lesson.iqp" gives Name "Lesson", and FileLocation is
					// workingDir plus "Lesson" with no separator added, so workingDir must end
					// with one.
					Name = fi.Name.Replace(fi.Extension, "");
					FileLocation = dir + Name;
					DirectoryInfo di = new DirectoryInfo(FileLocation);
                    if (di.Exists)
                    {
						// An old working folder of the same name is removed so that extracting
						// does not mix old files with new.
						di.Delete(true);
					}
					var path = FileLocation + ".zip";
					if(File.Exists(path))
					{
						try
						{ 
							File.Delete(path);
						}
						catch { }
					}
					// The project file is converted by EncodeBinary into the .zip that is
					// extracted next.
					if(GlobalExtensions.EncodeBinary(project, path))
                    {
						try
						{
							ZipFile.ExtractToDirectory(path, FileLocation);
							success = true;
						}
						catch (Exception ex)
						{
							LoggerService.Logger.Log(Category.BM, ex, "Unzipping Project File", true);
						}
					}
					try
					{
						File.Delete(path);
					}
					catch { }
				}
			}
			catch (Exception e)
			{
				LoggerService.Logger.Log(Category.CONFIG, e, "Project Extraction Failed for " + project, true);
			}
			return success;
		}

		/// <summary>
		/// The source recording is added without checking the disk, because InitializeProject has
		/// just copied the file into the folder.
		/// </summary>
		public bool CreateNew(string sourceFile, string workingDir, bool doConsec, bool useWebcams, bool pauseOnSegments, string name)
        {
			Metadata = null;
			Recordings.Clear();

			bool success = InitializeProject(sourceFile, workingDir, doConsec, useWebcams, pauseOnSegments, name);
			if (success)
			{
				if (!string.IsNullOrWhiteSpace(Metadata.FileName))
				{
					Recordings.Add(new Recording() { RecordingFile = FileLocation + "\\" + Metadata.FileName, StudentName = SourceName});
				}
			}
			else
            {
				Close();
            }
			return success;
		}

		/// <summary>
		/// A blank project name falls back to the source file name only when the source exists;
		/// otherwise pname is used as given.
		/// </summary>
		private bool InitializeProject(string masterFile, string workingDir, bool doConsec, bool useWebcams, bool pauseOnSegments, string pname)
		{
			bool success = false;
			var sourceExists = System.IO.File.Exists(masterFile);
			try
			{

				if (string.IsNullOrWhiteSpace(pname) && sourceExists)
				{
					Name = Path.GetFileNameWithoutExtension(masterFile);
				}
				else
				{
					Name = pname;
				}
				FileLocation = workingDir + Name;
				DirectoryInfo workerDI = new DirectoryInfo(FileLocation);
				if (workerDI.Exists)
				{
					Global.DeleteDirectory(workerDI.FullName, false);
				}
				else
				{
					workerDI.Create();
				}
				if (sourceExists)
				{
					File.Copy(masterFile, string.Format(@"{0}\{1}", workerDI.FullName, Path.GetFileName(masterFile)));
				}

				// Metadata is read from the new folder and then overwritten: the project is always
				// iQMP with a sent-file source, and FileName is empty when there is no source.
				Metadata = RecordingMetadata.Load(FileLocation);
				Metadata.ModifiedBy = UserID;
				Metadata.TypeOfProject = RecordingMetadata.ProjectType.iQMP;
				Metadata.TypeOfSource = SourceType.sentfile;
				Metadata.RecordingMode = (int)RecordingMetadata.RecordingModeType.both;
				Metadata.TypeOfInterpreting = doConsec ? RecordingMetadata.InterpretingType.Consecutive : RecordingMetadata.InterpretingType.Simultaneous;
				Metadata.FileName = sourceExists ? masterFile.Substring(masterFile.LastIndexOf('\\') + 1) : "";
				// The media type combines the source kind with the webcam option; for example, an
				// audio source with webcams gives SourceAudioStudentVideo.
				switch (Global.GetMediaType(Metadata.FileName))
				{
					case MediaTypeEnum.video:
						Metadata.MediaType = useWebcams ? RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo : RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio;
						break;
					case MediaTypeEnum.audio:
						Metadata.MediaType = useWebcams ? RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo : RecordingMetadata.RecordingMediaType.SourceAudioStudentAudio;
						break;
					case MediaTypeEnum.none:
						Metadata.MediaType = useWebcams ? RecordingMetadata.RecordingMediaType.SingleVideo : RecordingMetadata.RecordingMediaType.none;
						break;
				}
				Metadata.PauseOnSegments = pauseOnSegments;

				Metadata.Save(FileLocation);
				success = true;

			}
			catch (Exception e)
			{
				LoggerService.Logger.Log(Category.CONFIG, e, string.Format("Could not initialize project in {0}", FileLocation), true);
			}

			return success;
		}

		/// <summary>
		/// On an exception, err gets its message. If encoding fails, the method returns false with
		/// err left empty. The working folder stays for further editing.
		/// </summary>
		public bool Save(string targetFile, out string err)
        {
			bool success = false;
			err = "";
			try
            {
				Metadata.Save(FileLocation);
				foreach(var recording in Recordings)
                {
					if(recording.VersionMetaData != null)
                    {
						// Each version is saved with only the project markers whose
						// StudentPosition equals its Position.
						recording.VersionMetaData.MarkerList = new List<Marker>(Metadata.MarkerList.Where(i => i.StudentPosition == recording.Position));
						recording.VersionMetaData.Save(recording.RecordingFile);
                    }
                }
				var path = targetFile + ".zip";
				if (File.Exists(path))
				{
					try
					{
						File.Delete(path);
					}
					catch { }
				}
				// The whole working folder, including the version files and metadata saved above,
				// is zipped without compression.
				ZipFile.CreateFromDirectory(FileLocation, path, CompressionLevel.NoCompression, false);
				// The project is written beside the target first, and an existing target is
				// replaced only when that worked, so a failed save leaves it as it was.
				bool encoded = path.EncodeBinary(path + ".tmp");
				try
				{
					File.Delete(path);
				}
				catch { }
				if (!encoded)
				{
					File.Delete(path + ".tmp");
					return false;
				}
				if (File.Exists(targetFile))
				{
					File.Delete(targetFile);
					// The pause gives the file system time to release the deleted target before the
					// new file takes its name.
					System.Threading.Thread.Sleep(500);
				}
				File.Move(path + ".tmp", targetFile);
				ProjectFilePath = targetFile;
				success = true;
			}
			catch (Exception e)
            {
				err = e.Message;
				LoggerService.Logger.Log(Category.CONFIG, e, "Could not save project", true);
			}
			return success;
        }

		/// <summary>
		/// Errors, including a null FileLocation, are logged and not thrown, so Load and CreateNew
		/// can call this after a partial failure.
		/// </summary>
		public void Close()
        {
			try
            {
				DirectoryInfo di = new DirectoryInfo(FileLocation);
				if (di.Exists)
				{
					Global.DeleteDirectory(FileLocation, true);
				}
			}
			catch(Exception e)
            {
				LoggerService.Logger.Log(Category.CONFIG, e, "Could not delete working directory " + FileLocation, true);
			}
		}
	}

	/// <summary>
	/// Only Chosen raises PropertyChanged; the other setters change their fields silently.
	/// </summary>
	public class Recording : System.ComponentModel.INotifyPropertyChanged
	{
		private int position;
		private string studentName;
		private string recordingFile;
		private RecordingVersion versionMetaData;

		public Recording()
        {
        }

		public int Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}

		public string StudentName
		{
			get
			{
				return studentName;
			}
			set
			{
				studentName = value;
			}
		}

		public string RecordingFile
		{
			get
			{
				return recordingFile;
			}
			set
			{
				recordingFile = value;
			}
		}
		/// <summary>
		/// Two-digit position text, for example 3 gives "03" and 203 gives "203"; UpdatePosition
		/// matches folder names with it.
		/// </summary>
		public string Posi
        {
			get
			{
				return Position.ToString("D2");
            }
        }

		public RecordingVersion VersionMetaData
		{
			get
			{
				return versionMetaData;
			}
			set
			{
				versionMetaData = value;
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The flag lives in VersionMetaData, so it is saved with the version. Without metadata it
		/// reads false and setting it does nothing.
		/// </summary>
		public bool Chosen
        {
			get
			{ 
				return VersionMetaData?.Chosen ?? false;
			}
			set
            {
                if (VersionMetaData !=  null)
                {
					VersionMetaData.Chosen = value;
					PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Chosen"));
                }
            }
        }

		/// <summary>
		/// For example, position 3 to 5 for "Student" changes "...\03 - Student\x.wav" to "...\05 -
		/// Student\x.wav" and moves the folder.
		/// </summary>
		public void UpdatePosition(int newValue)
        {
			if(Position != newValue)
            {
				var oldTag = Posi;
				var oldFile = RecordingFile;
				Position = newValue;
				// Only the "NN - Name" segment of the path is renamed; if the path does not
				// contain it (a deep "_NN - Name" folder, a version in the project folder),
				// RecordingFile and its folder are left unchanged.
				RecordingFile = RecordingFile.Replace($"{oldTag} - {StudentName}", $"{Posi} - {StudentName}");
				var oldDir = Path.GetDirectoryName(oldFile);
				var newDir = Path.GetDirectoryName(RecordingFile);
				if (newDir == oldDir)
					return;
				try
				{
					// An existing folder with the target name is deleted with its contents before
					// the move, because Directory.Move fails if the destination exists.
					if (Directory.Exists(newDir))
					{
						Directory.Delete(newDir, true);
						System.Threading.Thread.Sleep(500);
					}
					Directory.Move(oldDir, newDir);
				}
				catch(Exception e)
                {
					LoggerService.Logger.Log(Category.BM, e, "Could not update interpreter version", true);
				}
			}
        }
	}
}
