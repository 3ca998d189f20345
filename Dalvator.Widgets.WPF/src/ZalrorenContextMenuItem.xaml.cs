/*
 * Code-behind for a context-menu entry whose dependency properties each copy their new value into
 * a named element from the XAML: Icon goes to TxtIcon, Header to TxtMenuItem, and Label and
 * LabelColor to the LblTag label. The copy happens only inside the change callbacks, so the
 * elements change when a property value changes. A mouse-down handler turns a press on the panel
 * into the plain Click event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for ZalrorenContextMenuItem.xaml
    /// </summary>
    public partial class ZalrorenContextMenuItem
    {
        /// <summary>
        /// Raised with EventArgs.Empty from MenuPanel_MouseDown, so subscribers learn nothing about
        /// the button or the position.
        /// </summary>
        public event EventHandler Click;

        public char Icon
        {
            get
            {
                return (char)GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }

        /// <summary>
        /// Registered as attached, so it can be set on any DependencyObject; the callback acts only
        /// when the target is this control.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.RegisterAttached("Icon", typeof(char), typeof(ZalrorenContextMenuItem), new PropertyMetadata(IconChanged));

        private static void IconChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ZalrorenContextMenuItem menuItem)
            {
                // The boxed char becomes a one-character string, so setting Icon to 'A' shows "A".
                menuItem.TxtIcon.Text = e.NewValue.ToString();
            }
        }

        #region HEADER-PROPERTY

         public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.RegisterAttached("Header", typeof(string), typeof(ZalrorenContextMenuItem), new PropertyMetadata(HeaderChanged));

        private static void HeaderChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ZalrorenContextMenuItem menuItem)
            {
                menuItem.TxtMenuItem.Text = (string)e.NewValue;
            }
        }

        #endregion HEADER-PROPERTY

        #region LABEL-PROPERTY

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.RegisterAttached("Label", typeof(string), typeof(ZalrorenContextMenuItem), new PropertyMetadata(LabelChanged));

        private static void LabelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ZalrorenContextMenuItem menuItem)
            {
                // A null or empty label collapses the tag so it takes no space; any other text
                // makes it visible.
                menuItem.LblTag.Visibility = string.IsNullOrEmpty((string)e.NewValue) ? Visibility.Collapsed : Visibility.Visible;
                menuItem.LblTag.Content = (string)e.NewValue;
            }
        }

        #endregion LABEL-PROPERTY

        #region LABELCOLOR-PROPERTY

        public Brush LabelColor
        {
            get => (Brush)GetValue(LabelColorProperty);
            set => SetValue(LabelColorProperty, value);
        }

        public static readonly DependencyProperty LabelColorProperty =
            DependencyProperty.RegisterAttached("LabelColor", typeof(Brush), typeof(ZalrorenContextMenuItem), new PropertyMetadata(LabelColorChanged));

        private static void LabelColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ZalrorenContextMenuItem menuItem)
            {
                // The brush is passed through unchanged, so a null LabelColor gives the tag a null
                // background.
                menuItem.LblTag.Background = (Brush)e.NewValue;
            }
        }
        #endregion LABELCOLOR-PROPERTY

        public ZalrorenContextMenuItem()
        {
            // Creates the named elements that the change callbacks write into.
            InitializeComponent();
        }

        /// <summary>
        /// Runs on mouse-down rather than on release, and for any mouse button, so Click fires as
        /// soon as the press starts.
        /// </summary>
        protected virtual void MenuPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
