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
    public class ConfigTests
    {
        public ConfigTests()
        {
            Global.SetApplicationType(MainApplicationType.IQMP);
            Directory.CreateDirectory(Global.ConfigDirectory);
        }

        [Fact]
        public void GlobalConfig_SavesAndReadsBack_AndHostValueNeverClearsBlock()
        {
            GlobalConfig config = new GlobalConfig();
            config.LogLevel = Severity.verbose;
            config.BlockAutoUpdate = false;
            Assert.True(config.SaveData());
            Assert.Equal(Severity.verbose, new GlobalConfig().LogLevel);

            // A value that is no log level still blocks updates and keeps the level.
            config.UpdateSettings(new Dictionary<string, string> { { "<block auto update key>", "loud" } });
            GlobalConfig saved = new GlobalConfig();
            Assert.True(saved.BlockAutoUpdate);
            Assert.Equal(Severity.verbose, saved.LogLevel);
        }

        [Fact]
        public void HelpConfig_WithoutLocalFile_GivesAndSavesBuiltInTopics()
        {
            string file = Path.Combine(Global.ConfigDirectory.Replace('\\', '/'), "help.json");
            File.Delete(file);
            HelpConfig help = HelpConfig.Load();
            HelpTopic topic = Assert.Single(help.Topics);
            Assert.Equal(help.GlobalHelpUrl, topic.Url);
            Assert.Equal("&studiohelp=true", topic.LocalizedDescription["en-US"]);
            Assert.True(File.Exists(file));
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
                if (Directory.Exists(local))
                    Directory.Delete(local, true);
            }
        }
    }
}
