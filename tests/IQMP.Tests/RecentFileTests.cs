using System.Linq;
using Lantalix.IQMediaPlayer.GUILayer;
using Xunit;

namespace Lantalix.IQMediaPlayer.Tests
{
    public class RecentFileTests
    {
        [Fact]
        public void RecentFiles_NewestFirst_NoDuplicates_KeptInSettings()
        {
            // Starts from no stored list, as on a first run.
            Lantalix.IQMediaPlayer.Properties.Settings.Default.RecentFiles = null;
            RecentFileManager manager = new RecentFileManager();
            manager.InsertFile(@"C:\Projects\one.mpp");
            manager.InsertFile(@"C:\Projects\two.mpp");
            manager.InsertFile(@"C:\PROJECTS\ONE.mpp");
            manager.RemoveFile(@"C:\Projects\gone.mpp");

            // A second manager reads the list back from the setting, as the next start does.
            RecentFileManager reloaded = new RecentFileManager();
            Assert.Equal(new[] { @"C:\PROJECTS\ONE.mpp", @"C:\Projects\two.mpp" }, reloaded.Files.Select(f => f.FilePath));
            // The start page shows the file name; a click hands on the full path.
            Assert.Equal("ONE.mpp", reloaded.Files[0].DisplayPath);

            reloaded.RemoveFile(@"C:\Projects\two.mpp");
            Assert.DoesNotContain(new RecentFileManager().Files, f => f.FilePath == @"C:\Projects\two.mpp");
        }
    }
}
