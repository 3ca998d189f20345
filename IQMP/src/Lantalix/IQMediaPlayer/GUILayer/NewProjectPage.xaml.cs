/*
 * Collects the settings for a new project: name, source file, webcam use, consecutive or
 * simultaneous interpreting, and pausing on segments. A source file can come from the file picker,
 * from a drop, or from SetSourceFile, and all three go through FileAssigned. FileAssigned stores
 * the full path, fills in an empty name, and refreshes the start button. Each visibility change
 * clears the fields and reloads the options from Settings.Default. Start checks the file unless
 * the exercise is remote, writes any changed options back, and raises StartProjectClicked so the
 * host can read the getter properties. Initialize must be called first, because it sets the
 * message box owner and the file filter.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Dalvator.Widgets.WPF;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    /// <summary>
    /// Interaction logic for NewProjectPage.xaml
    /// </summary>
    public partial class NewProjectPage : UserControl
    {
        #region Private
        /// <summary>
        /// Owner window for the file-not-found message box. It stays null until Initialize is
        /// called.
        /// </summary>
        private Window ownerWindow;
        /// <summary>
        /// Full path of the chosen source. txtSource shows only the file name.
        /// </summary>
        private String exerciseSource;
        /// <summary>
        /// True only while the constructor runs, so text-change events raised while the XAML loads
        /// do not call ShowStart.
        /// </summary>
        private bool initializing;
        /// <summary>
        /// When true, no local source file is needed.
        /// </summary>
        private bool remote;
        #endregion

        #region Constructor
        public NewProjectPage()
        {
            this.initializing = true;
            InitializeComponent();
            InitializeResources();
            this.initializing = false;
        }

        #endregion

        #region Events
        public event EventHandler BackClicked;
        public event EventHandler StartProjectClicked;
        #endregion

        #region GetProperties
        public void InitializeResources()
        {
            this.txtSource.Watermark = Lantalix.IQMediaPlayer.Properties.Resources.SelectOrDrop + "exercise";
            this.txtSource.ButtonCaption = Lantalix.IQMediaPlayer.Properties.Resources.Browse + "exercise";
            this.txtProjectName.Watermark = Lantalix.IQMediaPlayer.Properties.Resources.EnterName;
            this.txtTitle.Text = Lantalix.IQMediaPlayer.Properties.Resources.NewProject;
            this.lblName.Text = Lantalix.IQMediaPlayer.Properties.Resources.Name;
            this.lblSource.Text = Lantalix.IQMediaPlayer.Properties.Resources.Source;
            this.lblRecording.Text = Lantalix.IQMediaPlayer.Properties.Resources.Recording;
            this.chkUseWebcam.Content = Lantalix.IQMediaPlayer.Properties.Resources.UseWebcam;
            this.lblType.Text = Lantalix.IQMediaPlayer.Properties.Resources.Type;
            this.rbSimultaneous.Content = Lantalix.IQMediaPlayer.Properties.Resources.SimInterpreting;
            this.rbConsecutive.Content = Lantalix.IQMediaPlayer.Properties.Resources.ConsInterpreting;
            this.btnStartProject.Header = Lantalix.IQMediaPlayer.Properties.Resources.Start;
            this.chkPauseOnSegments.Content = Lantalix.IQMediaPlayer.Properties.Resources.PauseOnSegments;
        }

        public void Initialize(Window ownerWindow, bool useFFME)
        {
            this.ownerWindow = ownerWindow;
            // The trailing semicolon lets the video patterns be appended directly when the two
            // lists are combined.
            string audioWildcard = "*.wav;*.mp3;*.aac;*.flac;*.ogg;";
            string videoWildcard = "*.avi";

            // With FFME, an extra pattern is added to the video list.
            if (useFFME)
            {
                videoWildcard += ";*wmv";
            }

            // Builds three label|patterns pairs: all, audio and video. Without FFME, the "all"
            // pattern is "*.wav;*.mp3;*.aac;*.flac;*.ogg;*.avi".
            this.txtSource.FileDialogFilter = Lantalix.IQMediaPlayer.Properties.Resources.AllFiles +
                "|" + audioWildcard + videoWildcard +
                "|" +
                Lantalix.IQMediaPlayer.Properties.Resources.AudioFiles +
                "|" +
                audioWildcard
                +
                "|" +
                Lantalix.IQMediaPlayer.Properties.Resources.VideoFiles +
                "|" +
                videoWildcard
                ;
        }

        public void InitializeForRemoteExercise(bool value)
        {
            this.remote = value;
            // A remote exercise swaps the file picker for a label.
            this.txtSource.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            this.lblRemoteSource.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public string ProjectName
        {
            get
            {
                return this.txtProjectName.Text;
            }
        }

        public string Source
        {
            get
            {
                return this.exerciseSource;
            }
        }

        public bool UseWebcams
        {
            get
            {
                // Reads IsChecked through Value, so the check box is expected to be two-state. The
                // same holds for the next two properties.
                return this.chkUseWebcam.IsChecked.Value;
            }
        }

        public bool ConsecutiveInterpreting
        {
            get
            {
                return this.rbConsecutive.IsChecked.Value;
            }
        }

        public bool PauseOnSegments
        {
            get
            {
                return this.chkPauseOnSegments.IsChecked.Value;
            }
        }
        #endregion

        #region SetProperties
        public void SetSourceFile(String path)
        {
            // FileInfo is used only for the display name. FileAssigned keeps the full path.
            FileInfo relFileInfo = new FileInfo(path);
            this.txtSource.Text = relFileInfo.Name;
            FileAssigned(path);
        }
        #endregion

        #region UI
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.BackClicked?.Invoke(sender, e);
        }

        private void btnStartProject_Click(object sender, RoutedEventArgs e)
        {
            // A remote exercise skips the file existence check.
            if (!this.remote)
            {
                // File.Exists returns false for null, so Start with no source chosen also shows
                // the error.
                if (!File.Exists(this.exerciseSource))
                {
                    ZalrorenMessageBoxResult result = ZalrorenMessageBox.Show(this.ownerWindow, Lantalix.IQMediaPlayer.Properties.Resources.FileNotFound, Lantalix.IQMediaPlayer.Properties.Resources.Error,
                        ZalrorenMessageBoxButton.OK, ZalrorenMessageBoxImage.Error, 320);
                    // Returns without raising StartProjectClicked, so the page stays open.
                    return;
                }
            }

            // The options are written back only when at least one differs from the stored setting.
            if (this.chkUseWebcam.IsChecked.Value != Lantalix.IQMediaPlayer.Properties.Settings.Default.UseWebcams ||
                this.rbConsecutive.IsChecked.Value != Lantalix.IQMediaPlayer.Properties.Settings.Default.DoConsec ||
                this.chkPauseOnSegments.IsChecked.Value != Lantalix.IQMediaPlayer.Properties.Settings.Default.PauseOnSegments)
            {
                Lantalix.IQMediaPlayer.Properties.Settings.Default.UseWebcams = this.chkUseWebcam.IsChecked.Value;
                Lantalix.IQMediaPlayer.Properties.Settings.Default.DoConsec = this.rbConsecutive.IsChecked.Value;
                Lantalix.IQMediaPlayer.Properties.Settings.Default.PauseOnSegments = this.chkPauseOnSegments.IsChecked.Value;
            }

            // Passes this page as the sender, whereas BackClicked forwards the button as the
            // sender.
            this.StartProjectClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs on both show and hide, so the form is reset every time it appears.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender,DependencyPropertyChangedEventArgs e)
        {
            this.txtProjectName.Text = "";

            this.txtSource.Text = "";
            this.chkUseWebcam.IsChecked = Lantalix.IQMediaPlayer.Properties.Settings.Default.UseWebcams;
            this.rbConsecutive.IsChecked = Lantalix.IQMediaPlayer.Properties.Settings.Default.DoConsec;
            // Both radio buttons are set explicitly, so exactly one matches the stored DoConsec.
            this.rbSimultaneous.IsChecked = !Lantalix.IQMediaPlayer.Properties.Settings.Default.DoConsec;
            this.chkPauseOnSegments.IsChecked = Lantalix.IQMediaPlayer.Properties.Settings.Default.PauseOnSegments;
            // Pausing on segments is only available for consecutive interpreting.
            this.chkPauseOnSegments.IsEnabled = this.rbConsecutive.IsChecked.Value;

            // With the name now empty, this disables Start.
            ShowStart();
        }

        private void txtSource_FileSelected(String filepath)
        {
            this.FileAssigned(filepath);
        }

        private void FileAssigned(String resourcePath)
        {
            this.exerciseSource = resourcePath;

            FileInfo relFileInfo = new FileInfo(resourcePath);

            // A name the user has already typed is kept. Otherwise "D:\ex\speech1.mp3" gives the
            // name "speech1".
            if (this.txtProjectName.Text.Length == 0)
            {
                this.txtProjectName.Text = Path.GetFileNameWithoutExtension(relFileInfo.Name);
            }
            // The next Browse opens in the folder of the chosen file.
            this.txtSource.FileDialogInitialDirectory = relFileInfo.DirectoryName;

            ShowStart();
        }

        private void txtSource_Drop(Object sender, DragEventArgs e)
        {
            // Only file drops are accepted, and only the first of several dropped files is used.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                String[] files = (String[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0)
                {
                    this.SetSourceFile(files[0]);
                }
            }
        }

        private void ShowStart()
        {
            // Start needs a name and, unless the exercise is remote, a source text. For example,
            // remote with the name "A" enables it, while local with an empty source does not.
            this.btnStartProject.IsEnabled = !String.IsNullOrEmpty(this.txtProjectName.Text)
                                   && (this.remote || !String.IsNullOrEmpty(this.txtSource.Text));
        }

        private void txtProjectName_TextChanged_1(object sender, RoutedEventArgs e)
        {
            if (!this.initializing)
            {
                ShowStart();
            }
        }

        private void rbSimConsec_Click(object sender, RoutedEventArgs e)
        {
            // Shared click handler for both radio buttons. It keeps the pause option in step with
            // the choice.
            this.chkPauseOnSegments.IsEnabled = this.rbConsecutive.IsChecked.Value;
        }
        #endregion
    }
}
