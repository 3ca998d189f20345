using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for ValidatedTextBox.xaml
    /// </summary>
    public partial class ValidatedTextBox : UserControl
    {
        #region Properties

        /// <summary>
        /// Run on the text when the box loses focus; its answer sets IsValid.
        /// </summary>
        public Func<string, bool> Validator { get; set; }

        /// <summary>
        /// The caption of the field, turned red while the value is invalid.
        /// </summary>
        public TextBlock Label { get; set; }

        public string Text
        {
            get { return TxtInput.Text; }
            set { TxtInput.Text = value; }
        }

        public string Watermark
        {
            get { return TxtInput.Watermark; }
            set { TxtInput.Watermark = value; }
        }

        /// <summary>
        /// Shown under the box while the value is invalid.
        /// </summary>
        public string ErrorMsg
        {
            get { return TxtError.Text; }
            set { TxtError.Text = value; }
        }

        private bool isValid = true;
        public bool IsValid
        {
            get { return isValid; }
            set
            {
                isValid = value;
                TxtError.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                if (Label == null)
                    return;
                if (value)
                    Label.ClearValue(TextBlock.ForegroundProperty);
                else
                    Label.Foreground = Brushes.Red;
            }
        }

        #endregion

        public ValidatedTextBox()
        {
            InitializeComponent();
        }

        private void TxtInput_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Validator != null)
                IsValid = Validator(Text);
        }
    }
}
