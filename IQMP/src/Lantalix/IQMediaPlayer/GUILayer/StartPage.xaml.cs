using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Lantalix.IQMediaPlayer.Config;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    /// <summary>
    /// First page: new project, open (browse), join a class, a drop target for a file, the recent
    /// files and the help topics.
    /// </summary>
    public partial class StartPage : UserControl
    {
        #region Constructor
        public StartPage()
        {
            InitializeComponent();
            RecentFileManager = new RecentFileManager();
            this.lstRecentFiles.ItemsSource = RecentFileManager.Files;
            RecentFileManager.Files.CollectionChanged += (s, e) => UpdateNoRecentFiles();
            UpdateNoRecentFiles();
            InitializeResources();
        }
        #endregion

        #region Events
        public event EventHandler BrowseProjectClicked;
        /// <summary>
        /// The sender is the path of the clicked recent file.
        /// </summary>
        public event EventHandler OpenProjectClicked;
        public event EventHandler NewProjectClicked;
        public event EventHandler JoinClassClicked;
        public event DragEventHandler FileDropped;
        #endregion

        #region Properties
        public RecentFileManager RecentFileManager { get; private set; }
        #endregion

        #region Methods
        public void InitializeResources()
        {
            this.btnNewProject.Content = Lantalix.IQMediaPlayer.Properties.Resources.NewProject;
            this.btnOpenProject.Content = Lantalix.IQMediaPlayer.Properties.Resources.OpenProject;
            this.txtDragDrop.Text = Lantalix.IQMediaPlayer.Properties.Resources.DragDropFile;
            this.txtRecentFiles.Text = Lantalix.IQMediaPlayer.Properties.Resources.RecentFiles;
            this.txtNoRecentFiles.Text = Lantalix.IQMediaPlayer.Properties.Resources.NoRecentFiles;
            this.txtGetHelp.Text = Lantalix.IQMediaPlayer.Properties.Resources.GetHelp;
        }

        /// <summary>
        /// One link per topic; a click opens the topic's page in the browser.
        /// </summary>
        public void InitializeHelpTopics(List<HelpTopic> topics)
        {
            this.pnlHelpTopics.Children.Clear();
            foreach (HelpTopic topic in topics)
            {
                Hyperlink link = new Hyperlink(new Run(topic.Description));
                link.Tag = topic.Url;
                link.Click += HelpTopic_Click;
                this.pnlHelpTopics.Children.Add(new TextBlock(link));
            }
        }

        private void UpdateNoRecentFiles()
        {
            this.txtNoRecentFiles.Visibility = RecentFileManager.Files.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Event handlers
        private void btnNewProject_Click(object sender, RoutedEventArgs e)
        {
            NewProjectClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnOpenProject_Click(object sender, RoutedEventArgs e)
        {
            BrowseProjectClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnJoinClass_Click(object sender, RoutedEventArgs e)
        {
            JoinClassClicked?.Invoke(this, EventArgs.Empty);
        }

        private void RecentFile_Click(object sender, RoutedEventArgs e)
        {
            OpenProjectClicked?.Invoke(((FrameworkElement)sender).Tag, EventArgs.Empty);
        }

        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            FileDropped?.Invoke(this, e);
        }

        private void HelpTopic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo((string)((Hyperlink)sender).Tag));
            }
            catch
            {
            }
        }
        #endregion
    }
}
