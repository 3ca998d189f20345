using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Lantalix.IQMediaPlayer.Properties;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    /// <summary>
    /// The recent project files, newest first, kept in the RecentFiles user setting.
    /// </summary>
    public class RecentFileManager
    {
        #region Private
        private const int MaxFiles = 10;
        #endregion

        #region Constructor
        public RecentFileManager()
        {
            this.Files = new ObservableCollection<RecentFile>();
            // The setting has no default, so it is null until a file was stored once.
            if (Settings.Default.RecentFiles != null)
            {
                foreach (string path in Settings.Default.RecentFiles)
                    this.Files.Add(new RecentFile(path));
            }
        }
        #endregion

        #region Properties
        public ObservableCollection<RecentFile> Files { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Puts the file at the top; a file already in the list moves there, the oldest beyond
        /// the maximum drop off.
        /// </summary>
        public void InsertFile(string filePath)
        {
            RemoveEntry(filePath);
            this.Files.Insert(0, new RecentFile(filePath));
            while (this.Files.Count > MaxFiles)
                this.Files.RemoveAt(this.Files.Count - 1);
            Save();
        }

        public void RemoveFile(string filePath)
        {
            RemoveEntry(filePath);
            Save();
        }

        private void RemoveEntry(string filePath)
        {
            RecentFile found = this.Files.FirstOrDefault(f => string.Equals(f.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
            if (found != null)
                this.Files.Remove(found);
        }

        private void Save()
        {
            StringCollection paths = new StringCollection();
            foreach (RecentFile file in this.Files)
                paths.Add(file.FilePath);
            Settings.Default.RecentFiles = paths;
            Settings.Default.Save();
        }
        #endregion
    }
}
