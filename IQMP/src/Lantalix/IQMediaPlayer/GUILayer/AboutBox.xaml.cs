using System.Diagnostics;
using System.Reflection;
using System.Windows.Navigation;
using Dalvator.Widgets.WPF;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : Popup
    {
        #region Constructors
        public AboutBox()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it writes into controls that the XAML
            // creates.
            InitializeTexts();
        }
        #endregion // Constructors

        #region Events
        void hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // A request with no address or an empty one is ignored and left unhandled.
            if (e.Uri != null &&
                !string.IsNullOrEmpty(e.Uri.OriginalString))
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                // Marks the request handled so the popup itself does not try to navigate.
                e.Handled = true;
            }
        }
        #endregion

        #region Methods
        private void InitializeTexts()
        {
            this.HideCancelButton(true);
            this.SetOkString(Lantalix.IQMediaPlayer.Properties.Resources.OK);
            this.Title = Lantalix.IQMediaPlayer.Properties.Resources.About + ' ' + "IQ Media Player".Trim();
            // The non-breaking space keeps the colon and the version number on one line.
            this.textBlock1.Text = Lantalix.IQMediaPlayer.Properties.Resources.CurVersion + ':' + '\u00A0';
            this.textBlock4.Text = Lantalix.IQMediaPlayer.Properties.Resources.VisitSite;
            object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes.Length > 0)
            {
                this.txtCopyright.Text = ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
            var relVersion = Assembly.GetEntryAssembly().GetName().Version;
            this.lblVersion.Text = $"{relVersion.Major}.{relVersion.Minor}.{relVersion.Build}";
        }
        #endregion // Methods
    }
}
