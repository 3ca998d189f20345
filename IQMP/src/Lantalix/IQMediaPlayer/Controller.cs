using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

using Lantalix.Common;
using Lantalix.Media;
using Lantalix.Util.Logging;
using Lantalix.IQMediaPlayer.Properties;
using Lantalix.IQMediaPlayer.Communication;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// Holds the current project, user and configuration, and the timer that reports a busy state
    /// to the connected application.
    /// </summary>
    public class Controller
    {
        #region Private Fields

        private const int WatchIntervalMs = 5000;

        private readonly Object _userInfoLock = new object();

        private UserInfo _currentUser;

        private Timer _watchTimer;

        #endregion Private Fields

        #region Delegates

        public delegate void ErrorHandler( string errMsg );

        public delegate void LanguageChangeHandler();

        #endregion Delegates

        #region Construction / Deconstruction

        public Controller( GlobalConfig globalConfig, MediaConfig mediaConfig, string workingDir, bool workingDirValid, bool launchedFromIQ )
        {
            this.WorkingDir = workingDir;
            this.WorkingDirValid = workingDirValid;
            GlobalConfiguration = globalConfig;
            MediaConfiguration = mediaConfig;
            LaunchedFromInterpreterQ = launchedFromIQ;

            View = new MainWindow( this );

            CurrentUser = new UserInfo( Settings.Default.UserName, string.Empty );

            // The timer is created stopped. StartBusyTimer sends the first busy message at once
            // and then one every 5 seconds.
            _watchTimer = new Timer( OnWatchDirectory, null, Timeout.Infinite, WatchIntervalMs );
        }

        #endregion Construction / Deconstruction

        #region Events

        public event ErrorHandler OnError;

        public event EventHandler UserChanged;

        public event LanguageChangeHandler LanguageChanged;

        #endregion Events

        #region Properties

        internal Window View { get; private set; }

        internal bool WorkingDirValid { get; private set; }

        public GlobalConfig GlobalConfiguration { get; private set; }

        public MediaConfig MediaConfiguration { get; private set; }

        /// <summary>
        /// This is set when an mpp is opened/created 
        /// </summary>
        public MediaProject CurrentProject { get; private set; }

        public string WorkingDir { get; private set; }

        /// <summary>
        /// LaunchedFromInterpreterQ is true means the user launched MediaPlayer from the IW20 (the right click menu for file - Configured by the Installer )
        /// it is false if launched standalone, but also when launched from the scheduler or from another file (on web pages) -> exterior apps.
        /// </summary>
        public bool LaunchedFromInterpreterQ { get; private set; }

        public UserInfo CurrentUser
        {
            get
            {
                lock ( _userInfoLock )
                {
                    return _currentUser;
                }
            }
            set
            {
                lock ( _userInfoLock )
                {
                    // A null previous user is treated as "" so the ModifiedBy check below can
                    // still match an unset value.
                    string strPreviousUser = _currentUser?.Name ?? "";

                    _currentUser = value;

                    // Assigning null throws here, inside the lock, before any change is saved.
                    if ( Lantalix.IQMediaPlayer.Properties.Settings.Default.UserName != _currentUser.Name )
                    {
                        Lantalix.IQMediaPlayer.Properties.Settings.Default.UserName = _currentUser.Name;
                        Lantalix.IQMediaPlayer.Properties.Settings.Default.Save();
                    }

                    // A project's ModifiedBy follows the user only if it still names the previous
                    // user. An edit by someone else is kept.
                    if ( CurrentProject?.Metadata?.ModifiedBy == strPreviousUser )
                    {
                        CurrentProject.Metadata.ModifiedBy = _currentUser.Name;
                    }
                }

                // Avoid deadlock
                UserChanged?.Invoke( this, EventArgs.Empty );
            }
        }

        #endregion Properties

        #region Methods

        public void RefreshUserLanguage()
        {
            LanguageChangeHandler inner = LanguageChanged;
            inner?.Invoke();
        }

        /// <summary>
        /// Replaces CurrentProject even when loading fails, so a failed load leaves an empty
        /// project, not the previous one.
        /// </summary>
        public bool InitializeProject( string projFile )
        {
            CurrentProject = new MediaProject( CurrentUser.Name, null, null );

            CurrentProject.SourceName = Lantalix.IQMediaPlayer.Properties.Resources.SourceSpeech;
            CurrentProject.VersionName = Lantalix.IQMediaPlayer.Properties.Resources.Version;

            return CurrentProject.Load( projFile, WorkingDir );
        }

        public bool CreateProject( string sourceFile, bool doConsec, bool useWebcams, bool pauseOnSegments, string name = "" )
        {
            CurrentProject = new MediaProject( CurrentUser.Name, null, null );

            CurrentProject.SourceName = Lantalix.IQMediaPlayer.Properties.Resources.SourceSpeech;
            CurrentProject.VersionName = Lantalix.IQMediaPlayer.Properties.Resources.Version;

            return CurrentProject.CreateNew( sourceFile, WorkingDir, doConsec, useWebcams, pauseOnSegments, name );
        }

        public void CloseProject()
        {
            CurrentProject?.Close();
            CurrentProject = null;
        }

        public bool SaveProject( string targetFile )
        {
            string errMsg = "";
            bool saved = CurrentProject?.Save( targetFile, out errMsg ) ?? false;
            if ( errMsg != null && errMsg.Length > 0 )
                OnError?.Invoke( errMsg );
            return saved;
        }

        public bool ImportRecording( string fileName, out string err )
        {
            err = "";
            if ( CurrentProject == null )
            {
                err = Resources.ProjectImportFailed;
                return false;
            }

            MediaProject importProject = new MediaProject( "", null, null );
            // The import is loaded into a TMP subfolder of the current project. That folder is
            // deleted only after a successful import.
            string tempDir = this.CurrentProject.FileLocation + @"\TMP";
            if ( !importProject.Load( fileName, tempDir ) )
            {
                err = Resources.ProjectLoadingFailed;
                return false;
            }

            if ( importProject.Metadata.FileName != CurrentProject.Metadata.FileName )
            {
                err = Resources.ProjectLoadingFailed + " - " + Resources.SourceFilesNotEqual;
                return false;
            }

            // Fewer than two recordings is treated as having no trainee recording, since the first
            // presumably holds the source speech.
            if ( importProject.Recordings.Count < 2 )
            {
                err = Resources.ProjectLoadingFailed + " - " + Resources.ProjectWithoutRecording;
                return false;
            }

            // just take one, the version that was chosen or the last one
            Recording rec = importProject.GetChosenOrLastVersion();

            bool ok = ImportForReview( rec, out err );
            if ( ok )
            {
                // .BUG August 2015 - ajout d'un sleep avant la suppression du repertoire temporaire, sinon des fois il est supprimé avant de finir la copie
                //  ( une autre solution ça serait de faire une copie synchrone )
                Thread.Sleep( 500 );
                // The 500 ms sleep gives copies time to finish before the temporary folder is
                // removed.
                Directory.Delete( importProject.FileLocation, true );
            }
            else
            {
                // ImportForReview adds the recording before it can fail, so a failed import takes
                // it out of the project's list again.
                CurrentProject.Recordings.Remove( rec );
            }
            return ok;
        }

        public bool ImportForReview( Recording recording, out string err )
        {
            err = "";

            // Patch August 2015 -> to be sure that it is a review
            CurrentProject.Metadata.TypeOfProject = RecordingMetadata.ProjectType.iQ;

            // position is the logic position in the playlist, it start from 0 
            // so after add the next item will have the count
            recording.Position = CurrentProject.Recordings.Count;

            recording.StudentName = recording.VersionMetaData.ModifiedBy;

            CurrentProject.Recordings.Add( recording );

            FileInfo fiRec = new FileInfo( recording.RecordingFile );
            if ( !fiRec.Exists )
            {
                err = Resources.ProjectLoadingFailed + " - " + Resources.FileNotFound;
                return false;
            }

            // The folder name is "<position> - <student>", for example 03 - Anna, the form that
            // MediaProject.Load looks for. The student name comes from file metadata, so the
            // containment checks reject names that would resolve outside the project folder.
            string newReviewDir = string.Format( @"{0}\{1} - {2}", CurrentProject.FileLocation, recording.Posi, recording.StudentName );
            FileInfo fi = new FileInfo( newReviewDir + @"\" + CurrentProject.Metadata.StudentFileName );
            if ( !IsInsideFolder( newReviewDir, CurrentProject.FileLocation ) || !IsInsideFolder( fi.FullName, CurrentProject.FileLocation ) )
            {
                err = Resources.ProjectLoadingFailed + " - " + Resources.FileCopyingFailed;
                return false;
            }
            string recAvi = fiRec.FullName.Replace( fiRec.Extension, ".avi" );
            string recMp3 = fiRec.FullName.Replace( fiRec.Extension, ".mp3" );
            string newAvi = fi.FullName.Replace( fi.Extension, ".avi" );
            string newMp3 = fi.FullName.Replace( fi.Extension, ".mp3" );

            try
            {
                // Any leftover files in a reused review folder are deleted first, so File.Move
                // does not fail on an existing target.
                if ( Directory.Exists( newReviewDir ) )
                {
                    foreach ( string sf in Directory.GetFiles( newReviewDir ) )
                        File.Delete( sf );
                }
                else
                    Directory.CreateDirectory( newReviewDir );

                File.Move( fiRec.FullName, fi.FullName );

                if ( File.Exists( recAvi ) )
                    File.Move( recAvi, newAvi );

                if ( File.Exists( recMp3 ) )
                    File.Move( recMp3, newMp3 );

                recording.RecordingFile = fi.FullName;

                // also update thhe marker list and individual markers
                foreach ( Marker m in recording.VersionMetaData.MarkerList )
                {
                    // Imported markers are tagged with this recording's position. RemoveRecording
                    // relies on this to find and renumber them.
                    m.StudentPosition = recording.Position;
                    CurrentProject.Metadata.MarkerList.Add( m );
                }

                // update versionmetadata filename and filelocation before saving
                recording.VersionMetaData.FileName = CurrentProject.Metadata.StudentFileName;
                recording.VersionMetaData.Save( recording.RecordingFile );
            }
            catch ( Exception e )
            {
                LoggerService.Logger.Log( Category.CONFIG, e, "could not copy review file", true );

                err = Resources.ProjectLoadingFailed + " - " + Resources.FileCopyingFailed;
                return false;
            }
            return true;
        }

        private static bool IsInsideFolder( string path, string folder )
        {
            try
            {
                // The trailing separator keeps a sibling such as "Proj2" from matching the base
                // "Proj".
                string basePath = Path.GetFullPath( folder ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) + Path.DirectorySeparatorChar;
                return Path.GetFullPath( path ).StartsWith( basePath, StringComparison.OrdinalIgnoreCase );
            }
            catch ( Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// index must be the removed recording's position. Markers at that position are deleted,
        /// and those above are shifted down one to match the renumbered list.
        /// </summary>
        public void RemoveRecording( int index, Recording recording )
        {
            //  Remove a review need to remove the student file and all the markers bind to the student
            try
            {
                bool removed = CurrentProject.Recordings.Remove( recording );

                // now update all markers ( remove all the marker that are linked and update the ones that have a bigger index )
                List<Marker> markerToDelete = new List<Marker>();
                foreach ( Marker m in CurrentProject.Metadata.MarkerList )
                {
                    if ( m.StudentPosition > index )
                    {
                        --m.StudentPosition;
                    }
                    else if ( m.StudentPosition == index )
                    {
                        markerToDelete.Add( m );
                    }
                }
                foreach ( Marker m in markerToDelete )
                {
                    bool mRemoved = CurrentProject.Metadata.MarkerList.Remove( m );
                }

                // The folder is deleted last, so a locked file leaves the markers already in step
                // with the list.
                string dir = System.IO.Path.GetDirectoryName( recording.RecordingFile );
                if ( Directory.Exists( dir ) )
                {
                    Directory.Delete( dir, true );
                }
            }
            catch ( Exception e )
            {
                LoggerService.Logger.Log( Category.CONFIG, e, "Could not remove recording", true );
            }
        }

        #endregion Methods

        #region Items blocking
        internal void StartBusyTimer()
        {
            bool bOk = _watchTimer.Change( 0, WatchIntervalMs );
        }

        internal void StopBusyTimer()
        {
            bool bOk = _watchTimer.Change( Timeout.Infinite, WatchIntervalMs );
        }

        /// <summary>
        /// Notify the connected application that the player is busy
        /// </summary>
        private void OnWatchDirectory(object state)
        {
            SyvalinClientCommunicator.Instance().SendIQMPBusy();
        }
        #endregion Items blocking
    }
}
