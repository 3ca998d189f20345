/*
 * First registration step. It collects name, email and organization, checks that the name is not
 * empty and that the email parses as exactly that address, and then asks FreeLicenseManager for an
 * activation code. On success it raises CodeRequested with the email, so the host can move on. On
 * failure it shows the text returned by the manager. DisposeSymbol lets a caller prefill the three
 * fields.
 */
using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalvator.Widgets.WPF;
using Lantalix.IQMediaPlayer.Licensing;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    /// <summary>
    /// Interaction logic for RegistrationPage1.xaml
    /// </summary>
    public partial class RegistrationPage1 : UserControl
    {
        #region Events
        public event EventHandler<string> CodeRequested;
        #endregion

        #region Constructors
        public RegistrationPage1()
        {
            InitializeComponent();
            InitializeTexts();
            // wire txt boxes validators.
            this.txtName.Validator = ValidateName;
            this.txtName.Label = this.lblName;
            this.txtEmail.Validator = ValidateEmail;
            this.txtEmail.Label = this.lblEmail;
            // initial focus.
            this.txtName.Focus();
        }
        #endregion // Constructors

        #region Methods
        private void InitializeTexts()
        {
            this.txtTitle.Text = Lantalix.IQMediaPlayer.Properties.Resources.Register;
            this.lblName.Text = Lantalix.IQMediaPlayer.Properties.Resources.Name;
            this.txtName.Watermark = Lantalix.IQMediaPlayer.Properties.Resources.EnterName;
            this.lblEmail.Text = Lantalix.IQMediaPlayer.Properties.Resources.Email;
            this.txtEmail.Watermark = Lantalix.IQMediaPlayer.Properties.Resources.EnterEmail;
            this.lblOrganization.Text = Lantalix.IQMediaPlayer.Properties.Resources.Organization;
            this.txtOrganization.Watermark = Lantalix.IQMediaPlayer.Properties.Resources.EnterOrganization;
            this.btnRequest.Content = Lantalix.IQMediaPlayer.Properties.Resources.RequestActivationCode;
            this.txtName.ErrorMsg = Lantalix.IQMediaPlayer.Properties.Resources.FillInName;
            this.txtEmail.ErrorMsg = Lantalix.IQMediaPlayer.Properties.Resources.InvalidEmail;
        }

        /// <summary>
        /// Sets the text directly. Validity is only re-checked when the request button is clicked.
        /// </summary>
        internal void DisposeSymbol(string name, string email, string organization)
        {
            this.txtName.Text = name;
            this.txtEmail.Text = email;
            this.txtOrganization.Text = organization;
        }

        private bool ValidateEmail(string value)
        {
            try
            {
                // The MailAddress constructor throws on null, empty or malformed input, and the
                // catch turns any of these into false.
                MailAddress relValue = new MailAddress(value);
                return relValue.Address == value;
            }
            catch
            {
                return false;
            }
        }

        private bool ValidateName(string value)
        {
            return !string.IsNullOrEmpty(value);
        }
        #endregion // Methods

        #region UI
        private void btnRequest_Click(object sender, RoutedEventArgs e)
        {
            // Clears the previous server error before a new attempt.
            this.txtError.Text = "";
            // Validates on click so error marks appear even on boxes that were never edited.
            this.txtName.IsValid = this.ValidateName(txtName.Text);
            this.txtEmail.IsValid = this.ValidateEmail(txtEmail.Text);
            if (this.txtName.IsValid &&
                this.txtEmail.IsValid)
            {
                String relCode;
                // The request runs synchronously on the UI thread, so a wait cursor is shown until
                // it returns.
                Mouse.OverrideCursor = Cursors.Wait;
                // relCode is read only on failure, where it holds the message to display.
                bool success = FreeLicenseManager.Instance().DetachComponent(this.txtEmail.Text, this.txtName.Text, this.txtOrganization.Text, out relCode);
                Mouse.OverrideCursor = Cursors.Arrow;

                if (success)
                {
                    // Passes the email so the next page can say where the code was sent.
                    this.CodeRequested?.Invoke(this, this.txtEmail.Text);
                }
                else
                {
                    this.txtError.Text = relCode;
                }
            }
        }
        #endregion // UI
    }
}
