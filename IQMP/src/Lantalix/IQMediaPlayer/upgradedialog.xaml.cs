using System.Windows;
using Dalvator.Widgets.WPF;
using System.Diagnostics;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// The upgrade dialog<br/>
    /// This popup tells the user that a feature is only available in the pro version<br/>
    /// It offers a link to more information and a button to enter a license key.
    /// </summary>
    public partial class UpgradeDialog : Popup
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UpgradeDialog()
        {
            // InitializeComponent must run first, since SetTexts writes to txtUpgradeInfo and
            // btnMoreInfo, which are only created from the XAML here.
            InitializeComponent();

            SetTexts();

            ShowButtonpanelBorder = true;
        }
        /// <summary>
        /// set the texts of all dialog items
        /// </summary>
        private void SetTexts()
        {
            //use resource.string to localise your dialog box
            SetCancelString(Properties.Resources.Cancel);
            // The OK button is relabelled to enter a licence key, so confirming this dialog means
            // going on to licensing, not plain acceptance.
            SetOkString(Properties.Resources.EnterLicenseKey);
            this.Title = Properties.Resources.ProFeature;
            txtUpgradeInfo.Text =  Properties.Resources.UpgradeInfo;
            btnMoreInfo.Content = Properties.Resources.ProLink;
        }

        /// <summary>
        /// Go to the product web page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            // The URL is handed to the shell, which opens it in the default browser; the dialog
            // stays open.
            Process.Start(new ProcessStartInfo(@"http://www.egalax.com/en/product/category/69/multi-touch-software"));
        }
    }
}
