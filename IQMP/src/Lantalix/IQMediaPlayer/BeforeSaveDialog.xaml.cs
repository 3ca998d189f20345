using Dalvator.Widgets.WPF;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// Shown before a project with several versions is saved from a perform screen; it names the
    /// project and the chosen version. Cancel (ShowDialog() == false) cancels the save.
    /// </summary>
    public partial class BeforeSaveDialog : Popup
    {
        public BeforeSaveDialog(string projectName, string info)
        {
            InitializeComponent();

            SetOkString(Properties.Resources.Save);
            SetCancelString(Properties.Resources.Cancel);
            Title = Properties.Resources.ConfirmVersion;
            ShowButtonpanelBorder = true;

            txtProjectName.Text = projectName;
            txtInfo.Text = info;
        }
    }
}
