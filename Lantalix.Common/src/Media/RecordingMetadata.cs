/*
 * Stores a recording activity's metadata (markers, segments, version names, media and project
 * types) as indented JSON in a metadata.json inside the activity folder, using Json.NET. Load
 * reads that file or falls back to an empty object, and when the stored media type is none it
 * works it out from the media files in the folder and its subfolders. RecordingVersion keeps
 * metadata for one recorded file in a .json beside it with the same base name, and its slices'
 * durations add up to the version's length. Marker and Segment share a Position that cannot change
 * after construction. Every Save and Load catches and logs exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Lantalix.Common;

namespace Lantalix.Media
{
    public class RecordingMetadata
    {
        const string metafile = "metadata.json";

        /// <summary>
        /// The three lists have private setters, so they are created here; Clone and the Add
        /// methods add to these instances rather than replacing them.
        /// </summary>
        public RecordingMetadata()
        {
            MarkerList = new List<Marker>();
            SegmentList = new List<Segment>();
            VersionList = new List<string>();
        }

        #region definitions

        public enum MarkerType { none = 0, attentionpoint, feedback }

        /// <summary>
        /// none means not yet known and makes Load call DetectMediaType; detection first finds a
        /// Single type and upgrades it to a source/student pair when a subfolder holds the matching
        /// student file.
        /// </summary>
        public enum RecordingMediaType
        {
            none = 0,
            SingleAudio,
            SourceAudioStudentAudio,
            SourceAudioStudentVideo,
            SingleVideo,
            SourceVideoStudentAudio,
            SourceVideoStudentVideo,
        }

        public enum InterpretingType { none = 0, Simultaneous, Consecutive}

        public enum ProjectType { iQ, iQMP }

        /// <summary>
        /// Stored in RecordingMode as a number; above 1, a video source with audio student media gives ".wav".
        /// </summary>
        public enum RecordingModeType { both = 2 }

        #endregion

        /// <summary>
        /// StringEnumConverter writes this and the other enum properties as their names instead of
        /// numbers.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Lantalix.ITF.SourceType TypeOfSource { get; set; }

        public List<Marker> MarkerList { get; private set; }

        public List<Segment> SegmentList { get; private set; }

        public int RecordingMode { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public RecordingMediaType MediaType { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public InterpretingType TypeOfInterpreting { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public ProjectType TypeOfProject { get; set; }
        public string FileName { get; set; }

        public List<string> VersionList { get; private set; }

        public string ModifiedBy { get; set; }

        public bool PauseOnSegments { get; set; }
        public long RecordingStart { get; set; }

        /// <summary>
        /// Creates new lists but fills them with the same Marker and Segment objects, so editing a
        /// marker's Comment through the copy also changes it in the original.
        /// </summary>
        public RecordingMetadata Clone()
        {
            var md = new RecordingMetadata
            {
                TypeOfProject = this.TypeOfProject,
                TypeOfInterpreting = this.TypeOfInterpreting,
                TypeOfSource = this.TypeOfSource,
                MediaType = this.MediaType,
                FileName = this.FileName,
                RecordingMode = this.RecordingMode,
                ModifiedBy = this.ModifiedBy,
                PauseOnSegments = this.PauseOnSegments,
            };

            foreach(var marker in this.MarkerList)
                md.MarkerList.Add(marker);

            foreach(var segment in this.SegmentList)
                md.SegmentList.Add(segment);

            foreach (var v in this.VersionList)
                md.VersionList.Add(v);

            return md;
        }

        /// <summary>
        /// Position is the milliseconds elapsed since startTime minus the lead time, floored at 0:
        /// started 5,000 ms ago with a lead of 2,000 gives 3,000, and a lead of 6,000 gives 0. No
        /// nearby-marker check is made here, unlike AddMarkerAt.
        /// </summary>
        public void AddMarkerNow(DateTime startTime, int markerLeadTime, int studentPosi = 0)
        {
            var pos = Math.Max(0, (int)(DateTime.Now.Subtract(startTime).TotalMilliseconds) - markerLeadTime);
            MarkerList.Add(new Marker(pos, studentPosi, MarkerType.attentionpoint));
        }

        public Marker AddMarkerAt(int position, MarkerType type = MarkerType.attentionpoint,int studentPosi = 0)
        {
            // Picks the first marker within 1,000 ms either side, with student position 0 on
            // either side matching any student. A nearby marker is removed only if student and
            // type both match, but whenever one exists the new marker takes its position. Example:
            // feedback at 10,000 for student 2, then feedback at 10,600 for student 2 replaces it
            // at 10,000. An attentionpoint at 10,600 leaves it and adds a second marker at 10,000.
            Marker nearby = MarkerList.Where(m => ((m.StudentPosition == studentPosi || m.StudentPosition == 0 || studentPosi == 0) && (m.Position >= position - 1000 && m.Position <= position + 1000))).FirstOrDefault();

            //before adding a new marker, check for a nearby (within 1s) existing marker and remove it
            if (nearby != null)
                if((nearby.StudentPosition == studentPosi) && (nearby.Type == type))
                    MarkerList.Remove(nearby);

            //add the new marker
            var marker = new Marker(nearby?.Position ?? position, studentPosi,type);
            MarkerList.Add(marker);
            return marker;
        }

        /// <summary>
        /// Counts exact matches only, so markers with student position 0 are counted only when
        /// studentPosi is 0.
        /// </summary>
        public int GetMarkerCount(int studentPosi)
        {
            return MarkerList.Where(m => m.StudentPosition == studentPosi).Count();
        }

        public void AddSegmentAt(int position)
        {
            //check if it's close to existing segment marker
            var nearby = SegmentList.Where(m => (m.Position >= position - 100 && m.Position <= position + 100)).FirstOrDefault();
            // A new segment is added only if none lies within 100 ms either side, so one at 5,000
            // blocks 4,900 to 5,100. Unlike markers, nothing is replaced.
            if (nearby == null)
            {
                var segment = new Segment(position);
                SegmentList.Add(segment);
            }
        }

        public void Save(string path)
        {
            string filepath = path.EndsWith(ActivityInfo.extension) ? path + ActivityInfo.metafile : path + ActivityInfo.metafileext;
            try
            {
                // Writes every public property except those marked JsonIgnore. A failed write is
                // only logged, so the caller cannot tell whether the file was saved.
                File.WriteAllText(filepath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Util.Logging.LoggerService.Logger.Log(Util.Logging.Category.BM, ex, "Unable to write meta data for activity", true);
            }
        }

        /// <summary>
        /// Never returns null: a missing file or a failed read or parse gives a new object with
        /// empty lists.
        /// </summary>
        public static RecordingMetadata Load(string path)
        {

            string filepath = path.EndsWith(ActivityInfo.extension) ? path + ActivityInfo.metafile : path + ActivityInfo.metafileext;
            RecordingMetadata meta = null;
            if (File.Exists(filepath))
            {
                try
                {
                    meta = JsonConvert.DeserializeObject<RecordingMetadata>(File.ReadAllText(filepath));
                    //explicitly not store this as it can be easily determined again
                    if (meta.MediaType == RecordingMediaType.none)
                    {
                        // Receives the folder path as given, with or without a trailing separator.
                        DetectMediaType(new DirectoryInfo(path), meta);
                    }

                }
                catch (Exception ex)
                {
                    Util.Logging.LoggerService.Logger.Log(Util.Logging.Category.CONFIG, ex, $"Unable to read app config from {filepath}", true);
                }
            }

            if (meta == null)
                meta = new RecordingMetadata();

            return meta;
        }

        /// <summary>
        /// Scans only top-level files, skipping names containing "-v", ".wav" or ".mp4". The first
        /// file that Global.GetMediaType calls audio or video becomes FileName and sets SingleAudio
        /// or SingleVideo. If none qualifies, MediaType stays none and FileName is left as loaded.
        /// </summary>
        private static void DetectMediaType(DirectoryInfo di, RecordingMetadata meta)
        {
            foreach (var fi in di.EnumerateFiles("*.*", SearchOption.TopDirectoryOnly))
                if (!fi.Name.Contains("-v"))
                    if (!fi.Name.Contains(".wav"))
                        if (!fi.Name.Contains(".mp4"))
                        {
                            switch (Common.Global.GetMediaType(fi.Name))
                            {
                                case Lantalix.ITF.MediaTypeEnum.audio:
                                    meta.MediaType = RecordingMediaType.SingleAudio;
                                    meta.FileName = fi.Name;
                                    break;
                                case Lantalix.ITF.MediaTypeEnum.video:
                                    meta.MediaType = RecordingMediaType.SingleVideo;
                                    meta.FileName = fi.Name;
                                    break;
                            }
                            // Stops at the first recognized file, so with several candidates the
                            // enumeration order decides which one is used.
                            if (meta.MediaType != RecordingMediaType.none)
                                break;
                        }

            //first check for subdirectory with StreamName
            if (meta.MediaType != RecordingMediaType.none)
            {
                if (!string.IsNullOrEmpty(meta.FileName))
                {
                    var sname = meta.FileName;
                    // Searches only immediate subfolders for a file with exactly the same name; a
                    // match upgrades to the same-kind pair.
                    if (di.GetDirectories().Where(d => d.GetFiles().Select(f => f.Name).Contains(sname)).ToList().Count > 0)
                    {
                        if (meta.MediaType == RecordingMediaType.SingleAudio)
                            meta.MediaType = RecordingMediaType.SourceAudioStudentAudio;
                        if (meta.MediaType == RecordingMediaType.SingleVideo)
                            meta.MediaType = RecordingMediaType.SourceVideoStudentVideo;

                    }
                    else
                    {
                        //check other counterpart
                        if (meta.MediaType == RecordingMediaType.SingleAudio)
                        {
                            // For an audio source such as "talk.mp3", looks for "talk" plus
                            // Global.VideoExtension in the subfolders.
                            sname = sname.Substring(0, sname.LastIndexOf('.')) + Common.Global.VideoExtension;
                            if (di.GetDirectories().Where(d => d.GetFiles().Select(f => f.Name).Contains(sname)).ToList().Count > 0)
                                meta.MediaType = RecordingMediaType.SourceAudioStudentVideo;
                        }
                        else if (meta.MediaType == RecordingMediaType.SingleVideo)
                        {
                            // For a video source, looks in the subfolders for the same base name
                            // with ".wav".
                            sname = sname.Substring(0, sname.LastIndexOf('.')) + ".wav";
                            if (di.GetDirectories().Where(d => d.GetFiles().Select(f => f.Name).Contains(sname)).ToList().Count > 0)
                                meta.MediaType = RecordingMediaType.SourceVideoStudentAudio;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derived from MediaType on each read and not serialized. none and both Single types fall
        /// through to ".wav". For SourceVideoStudentAudio, RecordingMode 2 gives ".wav", while 0 or
        /// 1 gives Global.VideoExtension.
        /// </summary>
        [JsonIgnore]
        public string StudentFileExtension
        {
            get
            {
                string sfileext = ".wav";
                switch (this.MediaType)
                {
                    case RecordingMediaType.SourceAudioStudentVideo:
                    case RecordingMediaType.SourceVideoStudentVideo:
                        sfileext = Common.Global.VideoExtension;
                        break;
                    case RecordingMediaType.SourceAudioStudentAudio:
                        sfileext = ".wav";
                        break;
                    case RecordingMediaType.SourceVideoStudentAudio:
                        sfileext = this.RecordingMode > 1 ? ".wav" : Common.Global.VideoExtension;
                        break;
                }

                return sfileext;
            }
        }

        /// <summary>
        /// For the four paired types, replaces FileName's last extension with StudentFileExtension:
        /// "talk.mp3" with SourceAudioStudentAudio gives "talk.wav". For none and Single types,
        /// FileName is returned unchanged.
        /// </summary>
        [JsonIgnore]
        public string StudentFileName
        {
            get
            {
                string sfilename = this.FileName;
                // if different, it needs to be changed
                switch (this.MediaType)
                {
                    case RecordingMediaType.SourceAudioStudentAudio:
                    case RecordingMediaType.SourceVideoStudentVideo:
                    case RecordingMediaType.SourceAudioStudentVideo:
                    case RecordingMediaType.SourceVideoStudentAudio:
                        sfilename = sfilename.Substring(0, sfilename.LastIndexOf('.')) + this.StudentFileExtension;
                        break;
                }
                return sfilename;
            }
        }
    }

    /// <summary>
    /// Position is in milliseconds, as AddMarkerNow computes it. It has a private setter, so moving
    /// a marker means replacing it, as AddMarkerAt does.
    /// </summary>
    public abstract class MarkerBase
    {
        public MarkerBase(int position)
        {
            Position = position;
        }

        public int Position { get; private set; }
    }

    public class Marker : MarkerBase
    {
        public Marker(int position, int studentPosition, RecordingMetadata.MarkerType type) : base(position)
        {
            StudentPosition = studentPosition;
            Type = type;
        }

        /// <summary>
        /// 0 acts as a wildcard when AddMarkerAt looks for nearby markers.
        /// </summary>
        public int StudentPosition { get; set; }
        public string Comment { get; set; }
        public string CreatedBy { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public RecordingMetadata.MarkerType Type { get; set; }
    }

    public class Segment : MarkerBase
    {
        public Segment(int position) : base(position)
        {
            this.Recorded = false;
        }
        /// <summary>
        /// Not serialized, so every segment is unrecorded again after the metadata is reloaded.
        /// </summary>
        [JsonIgnore]
        public bool Recorded { get; set; }
    }

    /// <summary>
    /// Metadata for one recorded media file, kept beside it in a file with the same base name and a
    /// .json extension.
    /// </summary>
    public class RecordingVersion
    {
        public RecordingVersion(string fileName, bool chosen = false)
        {
            FileName = fileName;
            Chosen = chosen;
            Slices = new List<RecordingSlice>();
            MarkerList = new List<Marker>();
            SegmentList = new List<Segment>();
            // Local time at construction; Load replaces it with the stored value when the JSON
            // contains one.
            Created = DateTime.Now;
        }

        public string FileName { get; set; }
        public bool Chosen { get; set; }

        public List<RecordingSlice> Slices { get; set; }
        public List<Marker> MarkerList { get; set; }
        public List<Segment> SegmentList { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime Created { get; set; }

        /// <summary>
        /// Adds up slice durations and ignores StartTime, so gaps or overlaps between slices do not
        /// change the result: slices of 3,000 and 4,500 give 7,500, and no slices give 0.
        /// </summary>
        public int GetTotalDuration()
        {
            int dur = 0;
            foreach (var slice in Slices)
                dur += slice.Duration;

            return dur;
        }

        /// <summary>
        /// path is the media file itself; "take.mp4" is read as "take.json". Never returns null: a
        /// missing or unreadable file gives a new unchosen version named after the media file
        /// without its folder.
        /// </summary>
        public static RecordingVersion Load(string path)
        {
            RecordingVersion version = null;
            string metapath = path.Substring(0, path.LastIndexOf('.')) + 
                ActivityInfo.RecVersionExtension;

            if (File.Exists(metapath))
            {
                try
                {
                    version = JsonConvert.DeserializeObject<RecordingVersion>(File.ReadAllText(metapath));
                }
                catch (Exception ex)
                {
                    Util.Logging.LoggerService.Logger.Log(Util.Logging.Category.CONFIG,ex, $"Unable to read app config from {metapath}", true);
                }
            }

            if (version == null)
                version = new RecordingVersion(new FileInfo(path).Name,false);

            return version;
        }

        public void Save(string path)
        {
            // Uses the same naming as Load, so a saved version is found again by loading with the
            // same media path.
            string filepathname = path.Substring(0, path.LastIndexOf('.')) + ActivityInfo.RecVersionExtension;
            try
            {
                File.WriteAllText(filepathname, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Util.Logging.LoggerService.Logger.Log(Util.Logging.Category.BM, ex, $"Unable to write meta data for recording file {filepathname}", true);
            }
        }
    }

    /// <summary>
    /// Duration defaults to 0, so a slice adds nothing to GetTotalDuration until its duration is
    /// set.
    /// </summary>
    public class RecordingSlice
    {
        public RecordingSlice(int startTime, int duration = 0)
        {
            StartTime = startTime;
            Duration = duration;
        }

        public int StartTime { get; set; }
        public int Duration { get; set; }
    }
}
