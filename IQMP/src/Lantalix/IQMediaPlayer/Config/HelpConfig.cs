/*
 * Loads help metadata, which is a global help URL plus topics whose localized entries map culture
 * names to query-string fragments. Load reads the saved JSON in the config directory. When that
 * file is missing or unreadable, it builds built-in defaults and writes them back to disk. On the
 * first call in a process, it then downloads a fresh copy to a side file and promotes it over the
 * saved file if its DateCreated differs. Failures in reading, writing and downloading are logged
 * rather than thrown, and the caller always gets a non-null config.
 */
using System;
using System.IO;
using System.Net;

using System.Collections.Generic;
using Newtonsoft.Json;


using Lantalix.Common;
using Lantalix.Util.Logging;

namespace Lantalix.IQMediaPlayer.Config
{
    public class HelpConfig
    {
        /// <summary>
        /// Saved copy that Load reads first and that a differing download replaces.
        /// </summary>
        private const string helpFile_Local = "help.json";
        /// <summary>
        /// The download lands here first, so the saved copy is replaced only after the download has
        /// completed and parsed.
        /// </summary>
        private const string helpFile_Download = "help_dl.json";
        private const string helpFile_Url = "https://updates.example/updates/help.json";

        /// <summary>
        /// Static and set before the attempt, so each process tries the download once even if it
        /// fails; later Load calls read only the saved file.
        /// </summary>
        static bool triedToDownloadNewFile = false;

        public HelpConfig()
        {
            Topics = new List<HelpTopic>();
            // Round-trip ISO 8601 text; Load compares these strings for equality only, so any
            // difference counts as an update, whether newer or older.
            DateTime now = DateTime.Now;
            this.DateCreated = now.ToString("o");
        }

        public string GlobalHelpUrl { get; set; }
        public List<HelpTopic> Topics { get; set; }
        public string DateCreated { get; set; }
        public static HelpConfig Load()
        {
            string helpFileSaveLocation = string.Format(@"{0}\\{1}", Global.ConfigDirectory, helpFile_Local);
            string helpFileDownloadLocation = string.Format(@"{0}\\{1}", Global.ConfigDirectory, helpFile_Download);

            HelpConfig helpConfig = null;
            if (File.Exists(helpFileSaveLocation))
            {
                try
                {
                    // A corrupt file is logged and leaves helpConfig null, so the defaults below
                    // are written over it.
                    helpConfig = JsonConvert.DeserializeObject<HelpConfig>(File.ReadAllText(helpFileSaveLocation));
                }
                catch (Exception ex)
                {
                    LoggerService.Logger.Log(Category.CONFIG, ex, "Failed to load helpconfig:" + helpFileSaveLocation, true);
                }
            }
            if (helpConfig == null)
            {
                helpConfig = new HelpConfig();
                helpConfig.GlobalHelpUrl = "https://iqmedialti.localisation-centre.com/docs/mediaplayer";
                HelpTopic mainTopic = new HelpTopic();
                mainTopic.Url = "https://iqmedialti.localisation-centre.com/docs/mediaplayer";
                mainTopic.Description = "Media Player main help";
                mainTopic.LocalizedDescription.Add("en-US", "&studiohelp=true");
                mainTopic.LocalizedDescription.Add("nl-BE", "&studiohelpNl-be=true");
                mainTopic.LocalizedDescription.Add("fr-BE", "&studiohelpFr-be=true");
                mainTopic.LocalizedDescription.Add("de-DE", "&studiohelpDe-de=true");
                mainTopic.LocalizedDescription.Add("xx-XX", "&studiohelpXx-xx=true");
                helpConfig.Topics.Add(mainTopic);
                try
                {
                    // Persisting the defaults means the next Load finds a readable file instead of
                    // rebuilding them.
                    File.WriteAllText(helpFileSaveLocation, JsonConvert.SerializeObject(helpConfig,Formatting.Indented));
                }
                catch (Exception ex)
                {
                    LoggerService.Logger.Log(Category.CONFIG, ex, "Failed to write helpfile:", true);
                }
            }
            // Try to download latest help metadata, if we can't, still used the old one, eventually fallback to MainHelp
            if (triedToDownloadNewFile == false)
            {
                triedToDownloadNewFile = true;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(helpFile_Url, helpFileDownloadLocation);
                    }
                    if (File.Exists(helpFileDownloadLocation))
                    {
                        HelpConfig onlineConfig = JsonConvert.DeserializeObject<HelpConfig>(File.ReadAllText(helpFileDownloadLocation));

                        // The downloaded config wins whenever the timestamps differ; equal stamps
                        // keep the local copy and leave the downloaded file where it is.
                        if (helpConfig == null || helpConfig.DateCreated != onlineConfig.DateCreated)
                        {
                            helpConfig = onlineConfig;
                            if (File.Exists(helpFileSaveLocation))
                            {
                                // File.Move throws if the destination exists, so the saved file is
                                // deleted first.
                                File.Delete(helpFileSaveLocation);
                            }
                            File.Move(helpFileDownloadLocation, helpFileSaveLocation);
                        }
                    }



                }
                catch (Exception ex)
                {
                    // A failed download or parse keeps whichever config was already loaded.
                    LoggerService.Logger.Log(Category.CONFIG, "error downloading new helpfile:" + ex.Message, 
                        Severity.error, true);
                }
            }

            // Covers a downloaded file whose JSON deserialized to null.
            return helpConfig ?? new HelpConfig();
        }
    }
    public class HelpTopic
    {
        private string url;
        private string description;
        private Dictionary<string, string> localizedDescription;
        /// <summary>
        /// The dictionary is created up front so Load can Add culture entries straight after
        /// construction.
        /// </summary>
        public HelpTopic()
        {
            LocalizedDescription = new Dictionary<string, string>();
        }

        public string Url { get => url; set => url = value; }
        public string Description { get => description; set => description = value; }
        public Dictionary<string, string> LocalizedDescription { get => localizedDescription; set => localizedDescription = value; }
    }
}
