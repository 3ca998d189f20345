using System;
using System.Linq;
using Lantalix.Util.Logging;

namespace Lantalix.ITF
{
    public enum MediaTypeEnum
    {
        none,
        audio,
        video,
        text
    }
    public enum SourceType
    {
        none,
        dvd,
        cassette,
        deck_a, //for consistancy it could be named "audiovhs_a"
        deck_b, //for consistancy it could be named "audiovhs_b"
        vcr,
        camera,
        cd,
        linein,
        usb,
        teachermic,
        pcsound, 
        docpresenter,
        webcam,
        desktop,
        mediafile,
        sentfile,
        dvd_b,
        avsource,

        /// <summary>
        /// The conference values identify a source by role rather than by a physical device, so
        /// their actual media type comes from elsewhere.
        /// </summary>
        conference, // a conference source, type of which comes from 'source of the conference'
        avconference, // a conference source, that is also a media file.
        conferencewithdesktop, // a conference source, that has also desktop / docpresenter / capture source

        remotesource,

        remotespeaker
    }
    /// <summary>
    /// special sources for speaker audio routing.
    /// </summary>
    public enum SpeakerSource
    {
        /// <summary>
        /// Explicit values pin each member's numeric value, so reordering the names does not change
        /// them.
        /// </summary>
        none = 0,       // sources other than conference
        floor = 1,      // conference returns to student
        teacherPC = 2,  // conference returns from student
        teacherHeadset = 3
    }
    public enum PlayStatus
    {
        notplaying, inpause, playing,
        ffwd, rewind
    }
    public enum DiagnosticsCategory
    {
        none,
        CONFIG,
        COMM,
        SCRNCAST,
        FTP,
        AV_STREAMS,
        MEDIA_FILE,
        FIREWALL,
        DISKSPACE
    }

    public enum SystemCheckStatus
    {
        inactive,
        checking,
        success,
        failed
    }

    public enum ExerciseStatus
    {
        notstarted,
        started_playback,
        started_recording,
        finished
    }

    /// <summary>
    /// DiagnosticsMsg can be uninitialized (for timestamp)
    /// </summary>
    public interface IDiagnosticsMsg
    {
        string ParticipantPosi { get; }
        string Message { get; }
        /// <summary>
        /// will contain number in text format when app information messages occur
        /// </summary>
        string Details { get; }
        Severity Severity { get; }
        DiagnosticsCategory Category { get; }
        DateTime Timestamp { get; }
    }
    public enum MainApplicationType { TCC, ACC, ICC, IQMP, IQL, Config }
}
