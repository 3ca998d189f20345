using System;
using System.Windows;
using System.Windows.Controls;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    /// <summary>
    /// Title bar of the main window: the settings, profile and help buttons, and the label shown
    /// with a full licence. The window drags itself through this control's MouseDown.
    /// </summary>
    public partial class DalvatorHeader : UserControl
    {
        #region Constructor
        public DalvatorHeader()
        {
            InitializeComponent();
            InitializeResources();
        }
        #endregion

        #region Events
        public event EventHandler SettingsClicked;
        public event EventHandler ProfileClicked;
        public event EventHandler HelpClicked;
        #endregion

        #region Methods
        public void InitializeResources()
        {
            this.btnSettings.Content = Lantalix.IQMediaPlayer.Properties.Resources.Settings;
            this.btnProfile.Content = Lantalix.IQMediaPlayer.Properties.Resources.Profile;
            this.btnHelp.Content = Lantalix.IQMediaPlayer.Properties.Resources.Help;
        }

        public void ShowProLabel(bool show)
        {
            this.txtPro.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Event handlers
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnProfile_Click(object sender, RoutedEventArgs e)
        {
            ProfileClicked?.Invoke(this, EventArgs.Empty);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpClicked?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
