using System.Windows;
using Dalvator.Widgets.WPF;
using Infralution.Licensing.WPF;
using IQMP;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// The licence key dialog<br/>
    /// This popup asks for a licence key and hands it to the licence provider.
    /// </summary>
    public partial class IQMPLicenseInstallForm : Popup
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IQMPLicenseInstallForm(Window owner)
        {
            InitializeComponent();

            SetTexts();

            ShowButtonpanelBorder = true;

            // Installing starts disabled, so an empty key cannot be confirmed.
            OkEnabled = false;

            // An owner that has not been shown cannot be set.
            if ((owner != null) && owner.IsLoaded)
                Owner = owner;
        }

        /// <summary>
        /// set the texts of all dialog items
        /// </summary>
        private void SetTexts()
        {
            SetCancelString(Properties.Resources.Cancel);
            SetOkString(Properties.Resources.Install);
            Title = Properties.Resources.InstallLicense;
            txtKeyLabel.Text = Properties.Resources.LicenseKey;
        }

        /// <summary>
        /// Shows the dialog and hands the key typed to the provider. Returns the licence the
        /// provider returns, or the licence passed in when the dialog is cancelled.
        /// </summary>
        internal AuthenticatedLicense CloneContext(Window owner, MenuInfo provider, AuthenticatedLicense license)
        {
            if (ShowDialog().GetValueOrDefault())
            {
                return provider.OrderPane(txtKey.Text.Trim());
            }
            return license;
        }

        private void txtKey_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            OkEnabled = !string.IsNullOrWhiteSpace(txtKey.Text);
        }

        private void Popup_Loaded(object sender, RoutedEventArgs e)
        {
            txtKey.Focus();
        }
    }
}
