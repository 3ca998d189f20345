using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for TextBoxWithWatermark.xaml
    /// </summary>
    public partial class TextBoxWithWatermark : UserControl
    {
        #region Events

        public event RoutedEventHandler TextChanged;

        private RoutedEventHandler iconClicked;

        /// <summary>
        /// The icon beside the box shows only once a handler is attached.
        /// </summary>
        public event RoutedEventHandler IconClicked
        {
            add
            {
                iconClicked += value;
                TxtIcon.Visibility = Visibility.Visible;
            }
            remove { iconClicked -= value; }
        }

        #endregion

        #region Properties

        public string Text
        {
            get { return TxtInput.Text; }
            set { TxtInput.Text = value; }
        }

        /// <summary>
        /// Shown over the box while it is empty.
        /// </summary>
        public string Watermark
        {
            get { return TxtWatermark.Text; }
            set { TxtWatermark.Text = value; }
        }

        #endregion

        public TextBoxWithWatermark()
        {
            InitializeComponent();
        }

        private void TxtInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            TxtWatermark.Visibility = string.IsNullOrEmpty(TxtInput.Text) ? Visibility.Visible : Visibility.Collapsed;
            TextChanged?.Invoke(this, new RoutedEventArgs());
        }

        private void TxtIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            iconClicked?.Invoke(this, new RoutedEventArgs());
        }
    }
}
