/*
 * Builds a sidebar that animates between a wide and a narrow width and hosts tab items and buttons
 * given as its XAML content. Content goes into an inner tab container, whose ChildAdded event lets
 * the sidebar move each button into a separate bottom grid and hook each tab item's Selected event
 * to update SelectedTab. Changing Collapsed starts a width animation; the expanded layout is
 * applied at once, while the collapsed layout (small logo, icon-only tabs, one button column) is
 * applied only when the animation completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for ZalrorenSidebar.xaml
    /// </summary>
    [ContentProperty("Children")]
    public partial class ZalrorenSidebar : UserControl
    {
        #region Events
        public event EventHandler CollapsedChanged;
        public event EventHandler SelectedItemChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Read-only from outside; the constructor sets it once to the inner tab container's
        /// children.
        /// </summary>
        public static readonly DependencyPropertyKey ChildrenPropertyKey = DependencyProperty.RegisterReadOnly("Children", typeof(UIElementCollection), typeof(ZalrorenSidebar), new PropertyMetadata());

        /// <summary>
        /// Registered as attached, yet changes only act when the owner is a ZalrorenSidebar; the
        /// callback ignores other objects.
        /// </summary>
        public static readonly DependencyProperty CollapsedProperty = DependencyProperty.RegisterAttached("Collapsed", typeof(bool), typeof(ZalrorenSidebar), new PropertyMetadata(CollapsedPropertyChanged));

        /// <summary>
        /// Holds the Uid of the last selected tab item and stays null until a tab item raises
        /// Selected.
        /// </summary>
        public static readonly DependencyPropertyKey SelectedTabPropertyKey = DependencyProperty.RegisterReadOnly("SelectedTab", typeof(string), typeof(ZalrorenSidebar), new PropertyMetadata());

        /// <summary>
        /// Defaults to true, so the collapse panel stays visible unless this is set to false.
        /// </summary>
        public static readonly DependencyProperty CanCollapseProperty = DependencyProperty.RegisterAttached("CanCollapse", typeof(bool), typeof(ZalrorenSidebar), new PropertyMetadata(true, CanCollapseChanged));

        public UIElementCollection Children
        {
            get
            {
                return (UIElementCollection)GetValue(ChildrenPropertyKey.DependencyProperty);
            }
            private set
            {
                SetValue(ChildrenPropertyKey, value);
            }
        }

        public bool Collapsed
        {
            get { return (bool)GetValue(CollapsedProperty); }
            set { SetValue(CollapsedProperty, value); }
        }

        public string SelectedTab
        {
            get { return (string)GetValue(SelectedTabPropertyKey.DependencyProperty); }
            set { SetValue(SelectedTabPropertyKey, value); }
        }

        /// <summary>
        /// Runs on every change of Collapsed, whether from code, a binding or the collapse button;
        /// for objects that are not a ZalrorenSidebar both calls are skipped.
        /// </summary>
        private static void CollapsedPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var sidebar = o as ZalrorenSidebar;
            sidebar?.UpdateCollapsedState();
            sidebar?.CollapsedChanged?.Invoke(sidebar, EventArgs.Empty);
        }

        public bool CanCollapse
        {
            get { return (bool)GetValue(CanCollapseProperty); }
            set { SetValue(CanCollapseProperty, value); }
        }

        private static void CanCollapseChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var sidebar = o as ZalrorenSidebar;
            if (sidebar == null)
                return;

            sidebar.PnlCollapse.Visibility = sidebar.CanCollapse ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Linear search by Uid over the content; buttons have been moved out by then, so only tab
        /// items match, and the first match wins, or null if none does.
        /// </summary>
        public ZalrorenSidebarTabItem GetTabItem(string uid)
        {
            foreach (var o in Children)
            {
                ZalrorenSidebarTabItem item = o as ZalrorenSidebarTabItem;
                if (item?.Uid == uid)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Searches the bottom button grid, where each button ends up after ChildAdded moves it out
        /// of the content.
        /// </summary>
        public ZalrorenSidebarButton GetButton(string uid)
        {
            foreach (var o in GrdButtons.Children)
            {
                ZalrorenSidebarButton item = o as ZalrorenSidebarButton;
                if (item?.Uid == uid)
                    return item;
            }
            return null;
        }

        #endregion

        #region Constructor

        public ZalrorenSidebar()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since TabContainer exists only once the XAML is
            // loaded; items added to Children then land in the container and trigger ChildAdded.
            Children = TabContainer.Children;
            TabContainer.ChildAdded += TabContainer_ChildAdded;
        }

        #endregion

        #region Protected methods

        private void TabContainer_ChildAdded(ZalrorenSidebarButton btn, ZalrorenSidebarTabItem tabItem)
        {
            if (btn != null)
            {
                // The button has to leave the tab container before joining the grid, because a WPF
                // element can have only one logical parent.
                Children.Remove(btn);
                GrdButtons.Children.Add(btn);
                // The grid follows the current state: collapsed gives one row per button, expanded
                // one column per button, so three buttons give three columns.
                if (Collapsed)
                {
                    GrdButtons.Rows = GrdButtons.Children.Count;
                }
                else
                {
                    GrdButtons.Columns = GrdButtons.Children.Count;
                }
                PnlBottomButtons.Visibility = Visibility.Visible;
            }

            if (tabItem != null)
                tabItem.Selected += TabItem_Selected;

        }

        private void TabItem_Selected(object sender, EventArgs e)
        {
            SelectedTab = (sender as ZalrorenSidebarTabItem).Uid;
        }

        private void BtnCollapse_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Collapsed = !Collapsed;
            UpdateCollapsedState();
        }

        private void UpdateCollapsedState()
        {
            DoubleAnimation anim = new DoubleAnimation();
            // Collapsing animates the width from 250 to 60 and expanding from 60 to 250, over 150
            // ms.
            anim.From = Collapsed ? 250 : 60;
            anim.To = Collapsed ? 60 : 250;
            anim.Duration = new Duration(TimeSpan.FromMilliseconds(150));
            anim.Completed += CollapseAnimation_Completed;

            MainGrid.BeginAnimation(WidthProperty, anim);

            // Only the expanded layout is set here, so text labels show while the sidebar widens;
            // the collapsed layout waits for CollapseAnimation_Completed.
            if (!Collapsed)
            {
                ImgLogo.Visibility = Visibility.Visible;
                ImgLogoSmall.Visibility = Visibility.Collapsed;

                SetItemType(ZalrorenTabItem.TabType.TextWithIcon);
                GrdButtons.Columns = GrdButtons.Children.Count;
                GrdButtons.Rows = 1;
            }
        }

        private void CollapseAnimation_Completed(object sender, EventArgs e)
        {
            // Swaps the collapse button's glyph to match the new state.
            BtnCollapse.Text = Collapsed ? "\uE315" : "\uE314";
            if (Collapsed)
            {
                ImgLogo.Visibility = Visibility.Collapsed;
                ImgLogoSmall.Visibility = Visibility.Visible;
                SetItemType(ZalrorenTabItem.TabType.Icon);
                GrdButtons.Rows = GrdButtons.Children.Count;
                GrdButtons.Columns = 1;
            }
        }

        /// <summary>
        /// Only tab items in the content get the new type; other children are skipped.
        /// </summary>
        private void SetItemType(ZalrorenTabItem.TabType type)
        {
            foreach (var o in Children)
            {
                var ctrl = o as ZalrorenSidebarTabItem;
                if (ctrl != null)
                    ctrl.Type = type;
            }
        }

        #endregion

    }
}
