/*
 * Provides a sidebar button that shows a text icon and raises its own bubbling routed Click when
 * the icon is pressed. At construction it takes a shared style from resources, under the same key
 * the sidebar tab items use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for ZalrorenSidebarButton.xaml
    /// </summary>
    public partial class ZalrorenSidebarButton : UserControl
    {
        #region Events

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZalrorenSidebarButton));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        #endregion

        #region Properties

        public string Icon
        {
            get { return TxtIcon.Text; }
            set { TxtIcon.Text = value; }
        }

        #endregion

        #region Constructor

        public ZalrorenSidebarButton()
        {
            InitializeComponent();
            // TryFindResource returns null when the key is not found, which leaves the style unset
            // instead of throwing.
            this.Style = (Style) this.TryFindResource("ZalrorenSidebarTabStyle");
        }

        #endregion

        /// <summary>
        /// Click fires on mouse down over the icon text, not on release.
        /// </summary>
        private void TxtIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(ClickEvent));
        }
    }
}
