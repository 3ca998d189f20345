/*
 * Process-wide helpers shared by the applications: SetApplicationType stores which application is
 * running, and the Is* flags, DataDirectory and every path built on it read that one static value,
 * so it must be set before any path is asked for. Other members classify files by extension, check
 * folder write access, set up and prune categorised log files, write usage entries to both
 * SeriLogger and the USAGE log category, encrypt and decrypt files with a fixed Rijndael key, hash
 * strings with MD5 and delete directory trees. LogUsage records only when the application is ICC,
 * while the activity helpers write regardless.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using Lantalix.ITF;
using Lantalix.Util.Logging;
using Lantalix.Util.Logging.BitFactoryFacade;

namespace Lantalix.Common
{
    public class Global
    {
        /// <summary>
        /// Holds the enum's default value until SetApplicationType is called; every Is* flag and
        /// the DataDirectory switch branch on it.
        /// </summary>
        private static MainApplicationType thisAppType;
        private static string videoExt;

        public Global()
        {
 
        }

        public static void SetApplicationType(MainApplicationType type)
        {
            thisAppType = type;
        }

        public static bool IsTCC
        {
            get { return thisAppType == MainApplicationType.TCC; }
        }

        public static bool IsACC
        {
            get { return thisAppType == MainApplicationType.ACC; }
        }

        public static bool IsICC
        {
            get { return thisAppType == MainApplicationType.ICC; }
        }

        public static bool IsIQL
        {
            get { return thisAppType == MainApplicationType.IQL; }
        }


        public static bool IsMediaPlayer
        {
            get { return thisAppType == MainApplicationType.IQMP; }
        }

        /// <summary>
        /// True for ICC as well as Config, so both share the conferenceConsole data folder.
        /// </summary>
        public static bool IsConfig
        {
            get { return thisAppType == MainApplicationType.Config || thisAppType == MainApplicationType.ICC; }
        }

        /// <summary>
        /// Expects the extension with its leading dot and compares in lower case, so ".MP4"
        /// matches; a null argument throws. ".swf" counts as video only when the application is IQL
        /// or ICC.
        /// </summary>
        public static bool IsVideo(string ext)
        {

            var ext_ = ext.ToLower();
            {
                switch (ext_)
                {
                    case ".mp4":
                    case ".mpeg":
                    case ".mov":
                    case ".avi":
                    case ".qt":
                    case ".mkv":
                    case ".wmv":
                    case ".m4v":
                    case ".3gp":
                    case ".flv":
                        return true;
                    case ".swf":
                        return IsIQL || IsICC;
                    default:
                        return false;
                }
            }
        }

        public static bool IsAudio(string ext)
        {
            var ext_ = ext.ToLower();

            if (ext_ == ".wav" || ext_ == ".wav" || ext_ == ".mp3" || ext_ == ".aac" || ext_ == ".m4a")
            {
                return true;
            }

            return false;
        }


        public static bool IsText(string ext)
        {
            var ext_ = ext.ToLower();

            if (ext_ == ".txt" || ext_ == ".rtf" || ext_ == ".pdf")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plain static storage; IsVideo and GetMediaType do not consult it.
        /// </summary>
        public static string VideoExtension
        {
            set
            {
                videoExt = value;
            }

            get
            {
                return videoExt;
            }
        }


        /// <summary>
        /// Takes everything from the last dot and tests audio, then video, then text. Example:
        /// "clip.MP3" gives ".MP3", which IsAudio lowercases and accepts, so audio is returned. A
        /// path with no dot, or whose last dot sits in a folder name, yields none.
        /// </summary>
        public static MediaTypeEnum GetMediaType(string path)
        {
            if (path.Contains(@"."))
            {
                var ext = path.Substring(path.LastIndexOf(@".")).Trim();

                if (IsAudio(ext))
                {
                    return MediaTypeEnum.audio;
                }


                if (IsVideo(ext))
                {
                    return MediaTypeEnum.video;
                }

                if (IsText(ext))
                {
                    return MediaTypeEnum.text;
                }
            }

            return MediaTypeEnum.none;
        }

        /// <summary>
        /// Builds CommonApplicationData plus a fixed vendor folder plus a per-application
        /// subfolder, always ending in a backslash so callers append names directly. Example: for
        /// ICC the result ends in "\conferenceConsole\"; TCC and ACC fall to the default "bitadmin"
        /// subfolder.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                string sub = "";

                switch (thisAppType)
                {
                    case MainApplicationType.IQMP:
                        sub = @"iqmp";
                        break;
    
                    case MainApplicationType.ICC:
                    case MainApplicationType.Config:
                        sub = @"conferenceConsole";
                        break;
                    case MainApplicationType.IQL:
                        sub = @"iql";
                        break;
                    default:
                        sub = @"bitadmin";
                        break;
                }

                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ATG\LANTALIX" + "\\" + sub + @"\";
            }
        }


        /// <summary>
        /// The media player keeps its config files directly in DataDirectory; every other
        /// application uses its "Config\" subfolder.
        /// </summary>
        public static string ConfigDirectory
        {
            get
            {
                return DataDirectory + (IsMediaPlayer ? "" : @"Config\");
            }
        }


        /// <summary>
        /// Sits under the shared vendor folder, not under DataDirectory, so it is the same path for
        /// every application type.
        /// </summary>
        public static string ZabbixConfigFile
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ATG\LANTALIX" + "\\" +
                       "iqmpZabbix.ini";
            }
        }


        public static string DemoDataFile
        {
            get
            {
                return DataDirectory + "demoData.json";
            }
        }

        public static string RecordedDelegateConfigFile
        {
            get
            {
                return DataDirectory + "recordedDelegate.json";
            }
        }

        public static string TestRepository
        {
            get
            {
                return DataDirectory + "taskRepository.json";
            }
        }

        public static string SkinDirectory
        {
            get
            {
                return DataDirectory + "customSkin\\";
            }
        }

        public static string BackgroundsDirectory
        {
            get
            {
                return DataDirectory + "backgrounds\\";
            }
        }

        public static string LantalixExeDirectory
        {
            get
            {
                return ProgFilesDirectory + @"\ATG\LANTALIX" + "\\";
            }
        }

        /// <summary>
        /// A pointer size of 8 means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a
        /// 32-bit process running on 64-bit Windows; in both cases ProgramW6432 gives the native
        /// Program Files folder rather than the 32-bit one.
        /// </summary>
        public static string ProgFilesDirectory
        {
            get
            {
                if (8 == IntPtr.Size
                    || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
                {
                    // 64 bit app or 64 bit OS
                    return Environment.GetEnvironmentVariable("ProgramW6432");
                }
                else
                {
                    // 32 bit app on 32 bit OS
                    return Environment.GetEnvironmentVariable("ProgramFiles");
                }
            }
        }

        /// <summary>
        /// Always uses DataDirectory\Config\, the same folder InitializeLogging and CleanupLogging
        /// use, even for the media player whose ConfigDirectory differs; a failure to create it is
        /// ignored.
        /// </summary>
        public static void CheckConfigFolder()
        {
            var configFolder = DataDirectory + @"Config\";

            if (!Directory.Exists(configFolder))
            {
                try { Directory.CreateDirectory(configFolder); }
                catch { }
            }
        }


        /// <summary>
        /// Tests by creating a "_iqmpTest" subfolder inside the given folder, adding the separator
        /// when the folder lacks a trailing backslash, then creating and removing a file in it. No
        /// exception is caught here, so a denied write throws rather than returning false.
        /// </summary>
        public static bool CheckWriteAccess(string folder)
        {
            bool ret = false;

            folder = folder + (folder.EndsWith("\\") ? @"_iqmpTest" + "\\" : "\\_iqmpTest\\");
            var testDir = new DirectoryInfo(folder);


            if (testDir.Exists)
            {
                // Removes a leftover test folder from an earlier run first; this delete is not
                // recursive, so it throws if that folder still holds files.
                testDir.Delete();
            }

            if (testDir.CreateDirectory())
            {
                var testFile = string.Format(@"{0}test.txt", folder);
                File.Create(testFile).Close();
                File.Delete(testFile);
                testDir.Delete();
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Each activity start goes to SeriLogger and, with a click prefix, to the USAGE log,
        /// followed by one USAGE line per activity option.
        /// </summary>
        public static void LogActivityStart(ActivityInfo activityInfo)
        {
            SeriLogger.WriteLog(@"App.StartActivity", UsageInfoType.click);
            SeriLogger.LogActivityInfo(activityInfo);

            LogUsageEntry(@"App.StartActivity", UsageInfoType.click);
            LogActivityOptions(activityInfo);
        }

        /// <summary>
        /// duration is in seconds. Example: 3725 gives hour 1, min 2, sec 5 and tenthMin 0, so
        /// SeriLogger receives 62.0 minutes and the text reads "1:2:5"; 95 gives 0, 1, 35 and 5, so
        /// 1.5 minutes and "1:35". Seconds are not zero-padded, so 65 reads "1:5".
        /// </summary>
        public static void LogActivityEnd(int duration)
        {
            var hour = duration / 3600;
            var min = (duration - 3600 * hour) / 60;
            var sec = duration - 3600 * hour - 60 * min;
            var tenthMin = sec / 6;

            SeriLogger.WriteLog(@"App.EndActivity", UsageInfoType.click);
            SeriLogger.LogActivityDuration(hour*60 + min + ((decimal)tenthMin)/10);

            LogUsageEntry(@"App.EndActivity", UsageInfoType.click);

            string durationInfo = hour > 0 ? $"{hour}:{min}:{sec}" : $"{min}:{sec}";

            LogUsageEntry(@"Activity Ended: duration " + durationInfo, UsageInfoType.info);
        }



        public static void LogApplicationStart()
        {
            var executionVersion = @"Version ";

            try
            {
                // GetEntryAssembly can return null when there is no managed entry point; the empty
                // catch then leaves just "Version " in the message.
                executionVersion = executionVersion + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            }

            catch { }

            LogUsageEntry(@"App.Start", UsageInfoType.none);

            // Goes through LogUsage, so this line is written only when the application is ICC,
            // unlike the App.Start entry above.
            LogUsage(@"APPLICATION STARTED: " + executionVersion + "", UsageInfoType.info);
        }

        public static void LogApplicationEnd(int duration)
        {
            LogUsage(@"APPLICATION ENDED", UsageInfoType.info);

            SeriLogger.LogAppSessionDuration(duration);
            LogUsageEntry($"App.Ended {duration}", UsageInfoType.info);
            LogUsageEntry(@"App.End", UsageInfoType.none);

        }

        /// <summary>
        /// Only the ICC application records usage here; a toggle type is turned into activate or
        /// deactivate by state before logging, and every other type passes through unchanged.
        /// </summary>
        public static void LogUsage(string info, UsageInfoType type = UsageInfoType.none, bool state = false)
        {
            if (IsICC)
            {
                if (type == UsageInfoType.toggle)
                {
                    type = state ? UsageInfoType.activate : UsageInfoType.deactivate;
                }

                SeriLogger.WriteLog(info, type);
                LogUsageEntry(info, type);
            }
        }

        public static void LogRemoteUsage(string info)
        {
            LoggerService.Logger.Log(Category.REMOTEUSAGE, info, Severity.notapplicable, true);
        }

        /// <summary>
        /// Prefixes a marker character chosen by type so entries can be told apart in the USAGE
        /// log; none and toggle get no prefix.
        /// </summary>
        private static void LogUsageEntry(string msg, UsageInfoType type = UsageInfoType.none)
        {
            switch (type)
            {
                case UsageInfoType.info:
                    msg = "🔔 " + msg;
                    break;
                case UsageInfoType.@event:
                    msg = "🚌 " + msg;
                    break;
                case UsageInfoType.click:
                    msg = "🐁 " + msg;
                    break;
                case UsageInfoType.activate:
                    msg = "🔆 " + msg;
                    break;
                case UsageInfoType.deactivate:
                    msg = "🔅 " + msg;
                    break;
            }

            LoggerService.Logger.Log(Category.USAGE, msg, Severity.notapplicable, true);
        }

        /// <summary>
        /// Always writes booth list, interpreting type, source type, record, auto-collect and booth
        /// camera flags; optional text fields are written only when non-empty. MediaFile appears
        /// under both Activity.FileUsed and Activity.File.
        /// </summary>
        private static void LogActivityOptions(ActivityInfo actInfo)
        {
            LoggerService.Logger.Log(Category.USAGE, @"Activity.BoothId " + actInfo.BoothList, Severity.notapplicable, true);
            LoggerService.Logger.Log(Category.USAGE, $"Activity.InterpretingType {actInfo.InterpretingType}", Severity.notapplicable, true);
            LoggerService.Logger.Log(Category.USAGE, $"Activity.SourceType {actInfo.SourceType}", Severity.notapplicable, true);

            if (!string.IsNullOrEmpty(actInfo.DesktopZone))
            {
                LoggerService.Logger.Log(Category.USAGE, @"Activity.DesktopZone " + actInfo.DesktopZone, Severity.notapplicable, true);
            }

            if (!string.IsNullOrEmpty(actInfo.MediaFile))
            {
                LoggerService.Logger.Log(Category.USAGE, @"Activity.FileUsed " + actInfo.MediaFile, Severity.notapplicable, true);
            }


            LoggerService.Logger.Log(Category.USAGE, $"Activity.Record {actInfo.Record}", Severity.notapplicable, true);
            LoggerService.Logger.Log(Category.USAGE, $"Activity.AutoCollect {actInfo.AutoCollect}", Severity.notapplicable, true);

            if (!string.IsNullOrEmpty(actInfo.Session))
            {
                LoggerService.Logger.Log(Category.USAGE, @"Activity.Session " + actInfo.Session, Severity.notapplicable, true);
            }

            if (!string.IsNullOrEmpty(actInfo.MediaFile))
            {
                LoggerService.Logger.Log(Category.USAGE, "Activity.File " + actInfo.MediaFile, Severity.notapplicable, true);
            }


            LoggerService.Logger.Log(Category.USAGE, $"Activity.UseBoothcams {actInfo.UseBoothcams}", Severity.notapplicable, true);

            if (actInfo.PredefinedDuration > 0)
            {
                // PredefinedDuration is divided by 60 before being logged under a minutes label.
                LoggerService.Logger.Log(Category.USAGE, $"Activity.Duration(min) {actInfo.PredefinedDuration/60}", Severity.notapplicable, true);
            }

            if (!string.IsNullOrEmpty(actInfo.Instructions))
            {
                LoggerService.Logger.Log(Category.USAGE, @"Activity.Instructions " + actInfo.Instructions, Severity.notapplicable, true);
            }
        }

        /// <summary>
        /// Creates one categorised logger per Category name, all in DataDirectory\Config\, and
        /// installs them together as the service logger. Without write access nothing is installed,
        /// LoggerService keeps whatever logger it had, and false is returned.
        /// </summary>
        public static bool InitializeLogging()
        {
            var logDir = DataDirectory + @"Config\";

            var writeAccessGranted = HasWriteAccess(logDir);


            if (writeAccessGranted)
            {
                string[] cats = Enum.GetNames(typeof(Category));

                Dictionary<string, ILogger> loggerSet;
                
                BitFactoryLogger.CreateCategorisedLoggers(logDir, cats, out loggerSet);
                LoggerService.SetLogger(new CompositeLogger(loggerSet));
            }


            return writeAccessGranted;   
        }

        /// <summary>
        /// Creates the directory if missing, then creates and deletes a "write.test" file in it.
        /// Each step catches only UnauthorizedAccessException; any other failure reaches the outer
        /// catch, so every error path ends in false. A leftover test file is not recreated but is
        /// still deleted.
        /// </summary>
        private static bool HasWriteAccess(string directory)
        {
            var writeAccessGranted = true;

            try
            {
                string testFile = Path.Combine(directory, "write.test");

                if (!Directory.Exists(directory))
                {
                    try
                    {
                        Directory.CreateDirectory(directory);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        writeAccessGranted = false;
                    }
                }

                if (writeAccessGranted)
                {
                    if (!File.Exists(testFile))
                    {
                        try
                        {
                            File.Create(testFile).Close();
                        }
                        catch (UnauthorizedAccessException)
                        {
                            writeAccessGranted = false;
                        }
                    }
                }

                if (writeAccessGranted)
                {
                    if (File.Exists(testFile))
                    {
                        try
                        {
                            File.Delete(testFile);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            writeAccessGranted = false;
                        }
                    }
                }
            }

            catch
            {
                writeAccessGranted = false;
            }

            return writeAccessGranted;
        }

        /// <summary>
        /// Keeps event logs from the current and previous month and deletes all others; any error,
        /// including a name too short to hold a month, is swallowed.
        /// </summary>
        public static void CleanupLogging()
        {
            try
            {
                var dataDirInfo = new DirectoryInfo(Global.DataDirectory + @"Config\");
                var files = dataDirInfo.GetFiles(@"*.eventlog");

                if (files.Length > 0)
                {
                    var currentMonth = DateTime.Now.ToString(@"yyyyMM");
                    var lastMonth = DateTime.Now.AddMonths(-1).ToString(@"yyyyMM");

                    var cleanups = new List<FileInfo>();

                    foreach (var file in files)
                    {
                        // CATEGORY_yyyyMM.eventlog: the month is the six characters before ".eventlog"
                        var fileMonth = file.Name.Substring(file.Name.Length - 15, 6);

                        if (fileMonth != currentMonth && fileMonth != lastMonth)
                        {
                            cleanups.Add(file);
                        }
                    }

                    foreach (var file in cleanups)
                    {
                        file.Delete();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Rewinds and reads the whole input stream, so it must be seekable, and closes it on
        /// success. The same fixed key bytes serve as both key and IV with the provider's default
        /// mode and padding, and DecryptFile uses the same pair, so the two must change together.
        /// </summary>
        public static bool EncryptFile(Stream inputStream, string outputFile, out string errMsg)
        {
            errMsg = "";

            try
            {
                byte[] key = Encoding.ASCII.GetBytes("FILE_KEY_PLCHLDR");

                using FileStream fsOutput = new FileStream(outputFile, FileMode.Create);
                RijndaelManaged RMCrypto = new RijndaelManaged();

                using CryptoStream cs = new CryptoStream(fsOutput, RMCrypto.CreateEncryptor(key, key), CryptoStreamMode.Write);

                inputStream.Position = 0;

                int data;
                while ((data = inputStream.ReadByte()) != -1)
                {
                    cs.WriteByte((byte)data);
                }

                inputStream.Close();
                // Closing the crypto stream flushes the final padded block; the output file is
                // incomplete until this runs.
                cs.Close();
                fsOutput.Close();

                return true;
            }

            catch (Exception ex)
            {
                // On failure the returned message carries the exception text, and a partly written
                // output file may remain.
                errMsg = @"Failed encrypt ";

                LoggerService.Logger.Log(Category.BM, ex, errMsg, true);

                errMsg = errMsg + "  (" + ex.Message;
            }

            return false;
        }



        /// <summary>
        /// Reverses EncryptFile with the same key and IV. A wrong key or damaged input usually
        /// fails when the padding is checked at the end, which is logged and returns false,
        /// possibly after part of the output file has been written.
        /// </summary>
        public static bool DecryptFile(string inputFile, string outputFile)
        {
            try
            {
                byte[] key = Encoding.ASCII.GetBytes("FILE_KEY_PLCHLDR");

                RijndaelManaged RMCrypto = new RijndaelManaged();

                using (FileStream fsInput = new FileStream(inputFile, FileMode.Open))
                {
                    using (CryptoStream cs = new CryptoStream(fsInput, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read))
                    {
                        using (FileStream fsOutput = new FileStream(outputFile, FileMode.Create))
                        {
                            int data;
                            while ((data = cs.ReadByte()) != -1)
                            {
                                fsOutput.WriteByte((byte)data);
                            }

                            fsOutput.Close();
                        }

                        cs.Close();
                    }

                    fsInput.Close();
                }
                
                return true;
            }
            catch (Exception ex)
            {
                LoggerService.Logger.Log(Category.BM, ex, $"Failed decrypt {inputFile}", true);
            }

            return false;
        }

        /// <summary>
        /// Hashes the ASCII bytes of text, so any non-ASCII character is encoded as '?', and
        /// returns the 16-byte digest as 32 lowercase hex characters.
        /// </summary>
        public static string Hash(string text)
        {
            MD5CryptoServiceProvider hasher = new MD5CryptoServiceProvider();
            hasher.ComputeHash(Encoding.ASCII.GetBytes(text));
            byte[] hash = hasher.Hash;

            StringBuilder strbuild = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                strbuild.Append(hash[i].ToString("x2"));
            }

            return strbuild.ToString();
        }


        /// <summary>
        /// Recurses into every subfolder with includeRoot true, so all subfolders are removed in
        /// both modes and a failure there propagates. With includeRoot the root is deleted
        /// recursively, retried once after 200 ms if the first attempt throws; without it only the
        /// root's own files are deleted and any that fail are left in place.
        /// </summary>
        public static void DeleteDirectory(string path, bool includeRoot)
        {
            foreach (string directory in Directory.GetDirectories(path))
            {
                DeleteDirectory(directory, true);
            }

            if (includeRoot)
            {
                try
                {
                    Directory.Delete(path, true);
                }
                catch
                {
                    System.Threading.Thread.Sleep(200);
                    Directory.Delete(path, true);
                }
            }
            else
            {

                foreach (string file in Directory.GetFiles(path))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
              
                    }
                }
   
            }
        }

        /// <summary>
        /// toggle is meant for LogUsage, which converts it into activate or deactivate using its
        /// state argument.
        /// </summary>
        public enum UsageInfoType
        {
            none,
            info,
            click,
            toggle,
            activate,
            deactivate,
            @event
        };
    }
}
