using System;
using System.IO;
using System.Xml;
using Lantalix.ITF;
using Lantalix.Util.Logging;
using Xunit;

namespace Lantalix.Common.Tests
{
    public class GlobalTests
    {
        public GlobalTests()
        {
            Global.SetApplicationType(MainApplicationType.IQMP);
        }

        [Fact]
        public void Logging_ThresholdCategoryFilesAndCleanup()
        {
            var logDir = Global.DataDirectory + @"Config\";
            var tag = Guid.NewGuid().ToString("N");
            Assert.True(Global.InitializeLogging());
            LoggerService.Logger.SetSeverityThreshold(Severity.error);

            LoggerService.Logger.Log(Category.TEST, "kept " + tag, Severity.error);
            LoggerService.Logger.Log(Category.TEST, "dropped " + tag, Severity.verbose);
            LoggerService.Logger.Log(Category.DIAG, "diag " + tag, Severity.error);
            // usage entries pass whatever the threshold
            Global.LogRemoteUsage("usage " + tag);

            var month = DateTime.Now.ToString("yyyyMM");
            var testLog = File.ReadAllText(logDir + $"TEST_{month}.eventlog");
            Assert.Contains("kept " + tag, testLog);
            Assert.DoesNotContain("dropped " + tag, testLog);
            Assert.DoesNotContain("diag " + tag, testLog);
            Assert.Contains("diag " + tag, File.ReadAllText(logDir + $"DIAG_{month}.eventlog"));
            Assert.Contains("usage " + tag, File.ReadAllText(logDir + $"REMOTEUSAGE_{month}.eventlog"));

            var oldLog = logDir + $"TEST_{DateTime.Now.AddMonths(-3):yyyyMM}.eventlog";
            File.WriteAllText(oldLog, "old");
            LoggerService.Logger.Dispose();
            Global.CleanupLogging();
            Assert.False(File.Exists(oldLog));
            Assert.True(File.Exists(logDir + $"TEST_{month}.eventlog"));
        }

        private class TestConfig : ConfigData
        {
            public int Volume;
            public string Language;

            public TestConfig() : base("commonTests.xml", false)
            {
            }

            protected override bool readValues(XmlNode root)
            {
                return readValue(root, "volume", ref Volume, 50) & readValue(root, "language", ref Language, "en");
            }

            protected override void storeValues(XmlDocument doc, XmlElement root)
            {
                storeValue(doc, root, "volume", Volume);
                storeValue(doc, root, "language", Language);
            }
        }

        [Fact]
        public void ConfigData_SavesAndReadsBack()
        {
            Global.CheckConfigFolder();
            File.Delete(Global.ConfigDirectory + "commonTests.xml");
            var config = new TestConfig();
            Assert.Equal(50, config.Volume);
            config.Volume = 80;
            config.Language = "fi";
            Assert.True(config.SaveData());

            var read = new TestConfig();
            Assert.Equal((80, "fi"), (read.Volume, read.Language));
            File.Delete(Global.ConfigDirectory + "commonTests.xml");
        }
    }
}
