/*
 * Second registration step. The user enters the code that was sent. Its format is checked by
 * FreeLicenseManager.ValidateRegKeyFormat, which acts as the box validator and is called again on
 * click. A well-formed code goes to AttachFile. Success raises RegistrationCompleted, failure
 * shows the returned error, and Back raises RegistrationCancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dalvator.Widgets.WPF;
using Lantalix.IQMediaPlayer.Licensing;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    /// <summary>
    /// Interaction logic for RegistrationPage2.xaml
    /// </summary>
    public partial class RegistrationPage2 : UserControl
    {
        #region Events
        public event EventHandler RegistrationCancelled;
        public event EventHandler RegistrationCompleted;
        #endregion

        #region Constructors
        public RegistrationPage2()
        {
            InitializeComponent();
            InitializeTexts();
            // The box's validator is the same format check that the click handler calls.
            this.txtCode.Validator = FreeLicenseManager.Instance().ValidateRegKeyFormat;
            this.txtCode.Focus();
        }
        #endregion // Constructors

        #region Methods
        private void InitializeTexts()
        {
            this.txtTitle.Text = Lantalix.IQMediaPlayer.Properties.Resources.Register;
            this.txtCode.Watermark = Lantalix.IQMediaPlayer.Properties.Resources.EnterCode;
            this.txtCode.ErrorMsg = Lantalix.IQMediaPlayer.Properties.Resources.InvalidCodeFormat;
            this.btnRegister.Content = Lantalix.IQMediaPlayer.Properties.Resources.CompleteRegistration;
        }

        public void InitializeData(string email)
        {
            this.txtInfo.Text = Lantalix.IQMediaPlayer.Properties.Resources.CodeSent + ", " + email;
        }
        #endregion // Methods

        #region UI
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.RegistrationCancelled?.Invoke(this, EventArgs.Empty);
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // need to validate, otherwise we clear the error msg again.
            this.txtCode.IsValid = FreeLicenseManager.Instance().ValidateRegKeyFormat(this.txtCode.Text);
            // A badly formatted code never reaches AttachFile. The box shows its ErrorMsg instead.
            if (this.txtCode.IsValid)
            {
                String errorMsg;

                // errorMsg is used only when AttachFile returns false.
                if (FreeLicenseManager.Instance().AttachFile(this.txtCode.Text, out errorMsg))
                {
                    this.RegistrationCompleted?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    this.txtError.Text = errorMsg;
                }
            }
        }
        #endregion // UI
    }
}
