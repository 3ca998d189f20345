/*
 * Asks for a user name, prefilled with the old one, and returns the typed text through UserName.
 * OK is enabled only when the box holds text, checked once in the constructor and again on each
 * text change; one flag hides both Cancel and Close.
 */
using Dalvator.Widgets.WPF;
using System;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// Interaction logic for UserNameDialog.xaml
    /// </summary>
    public partial class UserNameDialog : Popup
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public UserNameDialog(string oldUserName,bool hideCancelButton)
        {
            InitializeComponent();

            SetTexts();

            // A null or empty old name means a first entry, so the title asks for a name;
            // otherwise it offers to edit.
            Title = String.IsNullOrEmpty(oldUserName) ? Properties.Resources.EnterYourName : Properties.Resources.EditName;

            ShowButtonpanelBorder = true;

            txtUserName.Text = oldUserName;

            // With an empty starting name, OK begins disabled before any typing.
            OkEnabled = !String.IsNullOrEmpty(oldUserName);

            HideCancelButton(hideCancelButton);

            HideCloseButton(hideCancelButton);
        }
        /// <summary>
        /// set the texts of all dialog items
        /// </summary>
        private void SetTexts()
        {
            //use resource.string to localise your dialog box
            SetCancelString(Properties.Resources.Cancel);
            SetOkString(Properties.Resources.Save);
            textBlock1.Text = Properties.Resources.Name;
        }

        public string UserName { get { return txtUserName.Text; } }

        private void txtUserName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            OkEnabled = !String.IsNullOrEmpty(txtUserName.Text);
        }

        private void Popup_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Focusing on load lets the user type at once.
            txtUserName.Focus();
        }
    }
}
