/*
 * Implements a two-state switch that flips IsChecked on each mouse press on its border and then
 * raises Click with the mouse event arguments. The IsChecked change callback redraws it: checked
 * shows a black background, the left circle and the on-state caption, while unchecked shows a
 * fixed RGB color, the right circle and the off-state caption.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;


namespace Dalvator.Widgets.WPF
{
    public partial class ZalrorenToggleButton : UserControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(ZalrorenToggleButton), new PropertyMetadata(checkedChanged));
        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
        private static void checkedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ZalrorenToggleButton)?.updateGUI();
        }

        public event RoutedEventHandler Click;

        /// <summary>
        /// These are not dependency properties; the texts are stored directly in the named caption
        /// elements, so they can only be set after InitializeComponent has created them.
        /// </summary>
        public string TextForOnState
        {
            get => CtrlRightCaption.Text;
            set => CtrlRightCaption.Text = value;
        }

        public string TextForOffState
        {
            get => CtrlLeftCaption.Text;
            set => CtrlLeftCaption.Text = value;
        }


        private void updateGUI()
        {
            MainBorder.Background         = new SolidColorBrush(IsChecked
                                                                    ? Colors.Black
                                                                    : Color.FromRgb(0xA6, 0xCF, 0x39));

            CtrlLeftCircle.Visibility    = IsChecked ? Visibility.Visible : Visibility.Hidden;
            CtrlRightCaption.Visibility  = IsChecked ? Visibility.Visible : Visibility.Hidden;
            CtrlRightCircle.Visibility   = IsChecked ? Visibility.Hidden : Visibility.Visible;
            CtrlLeftCaption.Visibility   = IsChecked ? Visibility.Hidden : Visibility.Visible;
        }

        public ZalrorenToggleButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// IsChecked is changed before Click is raised, so handlers already see the new state.
        /// </summary>
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsChecked = !IsChecked;
            Click?.Invoke(this, e);
        }
    }
}
