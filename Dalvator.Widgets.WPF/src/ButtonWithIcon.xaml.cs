using System.Windows;
using System.Windows.Controls;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for ButtonWithIcon.xaml
    /// </summary>
    public partial class ButtonWithIcon : UserControl
    {
        #region Events

        /// <summary>
        /// A separate routed event, so handlers attach to this control rather than to the inner
        /// Button.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonWithIcon));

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

        public string Icon
        {
            get { return TxtIcon.Text; }
            set { TxtIcon.Text = value; }
        }

        public Style ButtonStyle
        {
            get { return CtrlButton.Style; }
            set { CtrlButton.Style = value; }
        }
        #endregion

        #region Constructor

        public ButtonWithIcon()
        {
            InitializeComponent();

            // Re-raises the inner button's click from this control, so the event's source is the
            // UserControl.
            CtrlButton.Click += (s, e) =>
            {
                this.RaiseEvent(new RoutedEventArgs(ClickEvent)); //trigger event
            };
        }

        #endregion
    }
}
