/*
 * Static helpers for the player: checking that a folder can be created and written to, choosing
 * the working folder, pruning old log files, formatting durations and long strings, locating the
 * program folder and running the updater. CheckWorkingDir builds on CheckFolderPermissions. It
 * tries a per-user folder under the common application data folder first and a folder under
 * LOCALAPPDATA second. The other helpers stand alone and report failures through the logger or
 * their return value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Lantalix.Util.Logging;

namespace Lantalix.IQMediaPlayer
{
    public static class Util
    {
        #region Private Fields

        private const Int32 MaxStringLength = 60;

        #endregion Private Fields

        #region Methods

        public static bool CheckFolderPermissions( string folder )
        {
            bool bIsOk = true;
            // The test file name includes the process id, so two processes checking the same
            // folder use different files.
            string testFile = Path.Combine(folder, string.Format("TestFolder_{0}", Process.GetCurrentProcess().Id));

            if ( !Directory.Exists(folder) )
            {
                try
                {
                    Directory.CreateDirectory(folder);
                }
                catch
                {
                    bIsOk = false;
                }
            }

            if ( bIsOk )
            {
                // If a file with that name already exists it is not created again, but it is still
                // deleted below.
                if ( !File.Exists(testFile) )
                {
                    try
                    {
                        File.Create(testFile).Close();
                    }
                    catch
                    {
                        bIsOk = false;
                    }
                }
            }

            if ( bIsOk )
            {
                if ( File.Exists(testFile) )
                {
                    try
                    {
                        File.Delete(testFile);
                    }
                    catch
                    {
                        bIsOk = false;
                    }
                }
            }

            // True only when the folder exists or could be created, and a file in it could be
            // created and deleted; once one step fails, the later steps are skipped.
            return bIsOk;
        }

        public static bool CheckWorkingDir( out string folder )
        {
            folder = string.Format(@"{0}\Avid\IQSuiteLite\iqmp_{1}",
                                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    Environment.UserName);

            // The first choice is a folder for each Windows user name under the common application
            // data folder.
            bool bWorkingDir = CheckFolderPermissions(folder);

            if ( !bWorkingDir )
            {
                // If that folder cannot be written to, LOCALAPPDATA\iqmp is tried. The out value
                // then holds this path even if it fails too.
                folder = Environment.GetEnvironmentVariable("LOCALAPPDATA") + @"\iqmp";

                bWorkingDir = CheckFolderPermissions(folder);
            }

            if ( bWorkingDir )
            {
                LoggerService.Logger.Log(Category.CONFIG, "Using working folder: " + folder, Severity.debug, true);
            }
            else
            {
                LoggerService.Logger.Log(Category.CONFIG, "No valid Working Folder found!", Severity.error, true);
            }

            return bWorkingDir;
        }

        public static void CleanupLogging( string folder )
        {
            // The names are all checked before anything is deleted, so an exception while
            // checking, such as a name too short for the Substring, means no file is deleted; any
            // exception ends the cleanup silently.
            try
            {
                DirectoryInfo di = new DirectoryInfo(folder);
                FileInfo[] afi = di.GetFiles("IQMP_*.log");
                if ( afi.Length > 0 )
                {
                    string CurrentMonthName = DateTime.Now.ToString("yyMM");
                    string PreviousMonthName = DateTime.Now.AddMonths(-1).ToString("yyMM");

                    List<FileInfo> filesToDelete = new List<FileInfo>();
                    foreach ( FileInfo fi in afi )
                    {
                        // Takes the yyMM part from the _yyMMdd.log ending: the four characters
                        // starting ten from the end.
                        string fiYyMm = fi.Name.Substring(fi.Name.Length - 10, 4);      // File name ends with _yyMMdd.log
                        // Only logs from the current and the previous calendar month are kept;
                        // every other IQMP_*.log file is deleted.
                        if ( fiYyMm != CurrentMonthName && fiYyMm != PreviousMonthName )
                            filesToDelete.Add(fi);
                    }

                    foreach ( FileInfo fi in filesToDelete )
                    {
                        fi.Delete();
                    }
                }
            }
            catch { }
        }

        public static string FormatDuration( Int32 durationMilliSeconds )
        {
            TimeSpan ts = TimeSpan.FromMilliseconds(durationMilliSeconds);

            // hh is only the hours part, so whole days do not appear in the result.
            string formattedDuration = ts.ToString("hh':'mm':'ss");
            // Up to two leading "00:" groups are removed. For example, 75000 ms gives "00:01:15"
            // and then "01:15", while 5000 ms gives "00:00:05", then "00:05", then "05".
            for ( int i = 0; i < 2; ++i )
            {
                if ( formattedDuration.StartsWith("00:") )
                    formattedDuration = formattedDuration.Remove(0, 3);
            }

            return formattedDuration;
        }

        public static string GetStartupPath()
        {
            // Returns the directory of the running executable, not the current directory.
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        }

        public static string ShortenString( string input )
        {
            if ( input.Length <= MaxStringLength )
            {
                return input;
            }
            // The result is MaxStringLength characters, three dots plus the last 57 characters. A
            // null input throws.
            return "..." + input.Substring(input.Length - MaxStringLength + 3);
        }

        public static void CheckForUpdates()
        {
            // The updater is expected next to the running executable.
            string updateApp = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\IQMPUpdater.exe";

            using ( Process pr = new Process() )
            {
                try
                {
                    pr.StartInfo.FileName = updateApp;
                    pr.StartInfo.Arguments = "-silent";

                    bool b = pr.Start();
                    // Blocks the calling thread until the updater exits; a non-zero exit code is
                    // logged as a failed update.
                    pr.WaitForExit();

                    if ( pr.ExitCode != 0 )
                    {
                        LoggerService.Logger.Log(Category.CONFIG, "Automatic update failed!", Severity.error, true);
                    }
                }
                catch ( Exception e )
                {
                    // A missing updater or a failure to start it is logged, not thrown.
                    LoggerService.Logger.Log(Category.CONFIG, e, "Failed to check for updates!", true);
                }
            }
        }

        #endregion Methods
    }
}
