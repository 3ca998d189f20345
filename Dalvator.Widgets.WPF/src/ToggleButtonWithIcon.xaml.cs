/*
 * Wraps a toggle button in a user control that shows a header text and an icon text, and exposes
 * the inner elements' values as plain pass-through properties that keep no state of their own. The
 * inner button's click is re-raised as this control's own bubbling routed Click, so handlers
 * attach to the user control rather than to its named child.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for ToggleButtonWithIcon.xaml
    /// </summary>
    public partial class ToggleButtonWithIcon : UserControl
    {
        #region Events

        /// <summary>
        /// Registered as bubbling, so a parent element can also handle the click of any
        /// ToggleButtonWithIcon inside it.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToggleButtonWithIcon));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        #endregion

        #region Properties

        public string Header
        {
            get { return TxtHeader.Text; }
            set { TxtHeader.Text = value; }
        }

        /// <summary>
        /// Nullable to match the inner button's IsChecked value, which it reads and writes
        /// directly.
        /// </summary>
        public bool? IsChecked
        {
            get { return CtrlButton.IsChecked; }
            set { CtrlButton.IsChecked = value; }
        }

        public string Icon
        {
            get { return TxtIcon.Text; }
            set { TxtIcon.Text = value; }
        }

        public double IconSize
        {
            get { return TxtIcon.FontSize; }
            set { TxtIcon.FontSize = value; }
        }

        public Style ButtonStyle
        {
            get { return CtrlButton.Style; }
            set { CtrlButton.Style = value; }
        }
        #endregion

        #region Constructor

        public ToggleButtonWithIcon()
        {
            InitializeComponent();

            // The new args carry no source, so RaiseEvent marks this control as the source and
            // listeners see the user control, not the inner button.
            CtrlButton.Click += (s, e) =>
            {
                this.RaiseEvent(new RoutedEventArgs(ClickEvent)); //trigger event
            };
        }

        #endregion



    }
}
