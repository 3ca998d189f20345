using System;
using System.Collections.Generic;
using System.IO;
using Lantalix.Common;
using Lantalix.ITF;
using Lantalix.IQMediaPlayer.Config;
using Lantalix.Util.Logging;
using Xunit;

namespace Lantalix.IQMediaPlayer.Tests
{
    public class ConfigTests : IDisposable
    {
        private readonly string configFile;
        private readonly string helpFile;

        public ConfigTests()
        {
            Global.SetApplicationType(MainApplicationType.IQMP);
            Directory.CreateDirectory(Global.ConfigDirectory);
            configFile = Path.Combine(Global.ConfigDirectory.Replace('\\', '/'), "IQMediaPlayer.konf");
            helpFile = Path.Combine(Global.ConfigDirectory.Replace('\\', '/'), "help.json");
        }

        public void Dispose()
        {
            File.Delete(configFile);
            File.Delete(helpFile);
        }

        [Fact]
        public void GlobalConfig_SavesAndReadsBack_AndTakesHostSettings()
        {
            GlobalConfig config = new GlobalConfig();
            config.LogLevel = Severity.verbose;
            config.BlockAutoUpdate = false;
            Assert.True(config.SaveData());
            Assert.Equal(Severity.verbose, new GlobalConfig().LogLevel);

            // A host CONFIG: command, as MainWindow hands it on.
            config.UpdateSettings(new Dictionary<string, string> { { "<block auto update key>", "debug" } });
            GlobalConfig saved = new GlobalConfig();
            Assert.True(saved.BlockAutoUpdate);
            Assert.Equal(Severity.debug, saved.LogLevel);
        }

        [Fact]
        public void HelpConfig_WithoutLocalFile_GivesAndSavesBuiltInTopics()
        {
            File.Delete(helpFile);
            HelpConfig help = HelpConfig.Load();
            HelpTopic topic = Assert.Single(help.Topics);
            Assert.Equal(help.GlobalHelpUrl, topic.Url);
            Assert.Equal("&studiohelp=true", topic.LocalizedDescription["en-US"]);
            // The next start reads the saved topics back.
            Assert.Equal(help.DateCreated, HelpConfig.Load().DateCreated);
        }

        [Fact]
        public void CheckWorkingDir_PicksFirstWritableFolder()
        {
            string first = string.Format(@"{0}\Avid\IQSuiteLite\iqmp_{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Environment.UserName);
            string firstOnDisk = first.Replace('\\', '/');
            string local = Path.Combine(Path.GetTempPath(), "iqmp_local_" + Guid.NewGuid().ToString("N"));
            string oldLocal = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            Environment.SetEnvironmentVariable("LOCALAPPDATA", local);
            try
            {
                // A file in the first folder's place makes it unusable.
                if (Directory.Exists(firstOnDisk))
                    Directory.Delete(firstOnDisk);
                Directory.CreateDirectory(Path.GetDirectoryName(firstOnDisk));
                File.WriteAllText(firstOnDisk, "");
                Assert.True(Util.CheckWorkingDir(out string folder));
                Assert.Equal(local + @"\iqmp", folder);

                File.Delete(firstOnDisk);
                Assert.True(Util.CheckWorkingDir(out folder));
                Assert.Equal(first, folder);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LOCALAPPDATA", oldLocal);
                if (File.Exists(firstOnDisk))
                    File.Delete(firstOnDisk);
                if (Directory.Exists(firstOnDisk))
                    Directory.Delete(firstOnDisk);
                if (Directory.Exists(local))
                    Directory.Delete(local, true);
            }
        }
    }
}
