/*
 * Holds one recent file: its full path plus two display forms made with Util.ShortenString.
 * DisplayPath is built once from the file name alone in the constructor. ShortenedFilePath is
 * rebuilt from the full path on every read. The setters are private, so values are fixed after
 * construction.
 */
using System;
using System.Windows.Controls;
using System.IO;
using System.Windows;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    public class RecentFile
    {
        #region Private
        private String filePath;
        private String displayPath;
        #endregion

        #region Constructor
        public RecentFile(String filepath)
        {
            this.FilePath = filepath;
            // GetFileName keeps only the part after the last directory separator, so "C:\a\b.wav"
            // gives "b.wav".
            this.DisplayPath = Util.ShortenString(System.IO.Path.GetFileName(filepath));
        }
        #endregion

        #region PropertiesGet
        public String FilePath
        {
            get
            {
                return this.filePath;
            }
            private set
            {
                this.filePath = value;
            }
        }

        public String DisplayPath
        {
            get
            {
                return this.displayPath;
            }
            private set
            {
                this.displayPath = value;
            }
        }

        public String ShortenedFilePath
        {
            get
            {
                return Util.ShortenString(this.FilePath);
            }
        }
        #endregion
    }
}
