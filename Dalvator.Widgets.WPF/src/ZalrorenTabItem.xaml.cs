/*
 * Implements a clickable tab header that shows text, an icon, or both, and shows or hides a linked
 * content panel and extra elements as it is selected or deselected. Dependency property change
 * callbacks drive the visuals: Icon and IconImage record which kind of icon was set last and call
 * Refresh, Type calls Refresh, and IsSelected calls ShowSelected and updates the linked elements.
 * Selecting a tab deselects every other ZalrorenTabItem in the same parent Panel, so sibling tabs
 * act as a single-choice group. A mouse press selects the tab, subject to an optional password
 * check.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Dalvator.Widgets.WPF
{
    public partial class ZalrorenTabItem : UserControl
    {
        /// <summary>
        /// Takes no arguments and returns true to allow a password-protected tab to be selected.
        /// </summary>
        public delegate bool ValidationHandler();

        #region Properties

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.RegisterAttached("Header", typeof(string), typeof(ZalrorenTabItem));
        public string Header
        {
            get => GetValue(HeaderProperty)?.ToString();
            set => SetValue(HeaderProperty, value);
        }

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.RegisterAttached("Icon", typeof(string), typeof(ZalrorenTabItem), new PropertyMetadata(IconChanged));
        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
        /// <summary>
        /// Switches the tab to the text Icon, so Refresh shows TabIcon; whichever of Icon or
        /// IconImage changed last decides which icon element is used.
        /// </summary>
        private static void IconChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ZalrorenTabItem tabItem)
            {
                tabItem.iconIsImage = false;
                tabItem.Refresh();
            }
        }

        public static readonly DependencyProperty IconImageProperty =
            DependencyProperty.RegisterAttached("IconImage", typeof(ImageSource), typeof(ZalrorenTabItem), new PropertyMetadata(IconImageChanged));
        public ImageSource IconImage
        {
            get => (ImageSource)GetValue(IconImageProperty);
            set => SetValue(IconImageProperty, value);
        }
        /// <summary>
        /// Switches the tab to the image icon, so Refresh shows TabImageIcon instead of TabIcon.
        /// </summary>
        private static void IconImageChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is ZalrorenTabItem tabItem)
            {
                tabItem.iconIsImage = true;
                tabItem.Refresh();
            }
        }

        public static readonly DependencyProperty HoveredIconImageProperty =
            DependencyProperty.RegisterAttached("HoveredIconImage", typeof(ImageSource), typeof(ZalrorenTabItem));
        public ImageSource HoveredIconImage
        {
            get => (ImageSource)GetValue(HoveredIconImageProperty);
            set => SetValue(HoveredIconImageProperty, value);
        }

        public static readonly DependencyProperty PasswordProtectedProperty =
            DependencyProperty.RegisterAttached("PasswordProtected", typeof(bool), typeof(ZalrorenTabItem));
        public bool PasswordProtected
        {
            get => (bool)GetValue(PasswordProtectedProperty);
            set => SetValue(PasswordProtectedProperty, value);
        }

        /// <summary>
        /// Consulted only when PasswordProtected is true; if it is null, a protected tab cannot be
        /// selected by clicking.
        /// </summary>
        public ValidationHandler PasswordValidator { get; set; }

        public enum TabType { Text, Icon, TextWithIcon };
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.RegisterAttached("Type", typeof(TabType), typeof(ZalrorenTabItem), new PropertyMetadata(TypeChanged));
        public TabType Type
        {
            get => (TabType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }
        private static void TypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ZalrorenTabItem)?.Refresh();
        }


        /// <summary>
        /// Visible only while this tab is selected and collapsed otherwise; may be null, in which
        /// case it is skipped.
        /// </summary>
        public UIElement ContentPanel { get; set; }
        /// <summary>
        /// Each element here gets the same visibility as ContentPanel on every selection change;
        /// the constructor creates the list, so it is not null afterwards.
        /// </summary>
        public List<UIElement> AdditionalGuiElements { get; private set; }
        /// <summary>
        /// Set by the Icon and IconImage change callbacks and read by Refresh to choose between
        /// TabIcon and TabImageIcon.
        /// </summary>
        protected bool iconIsImage;

        /// <summary>
        /// Text hides both icons and uses a header of font size 20 with a uniform margin. Icon
        /// hides the header and binds both icons' tooltips to the path Header, so the name can
        /// still be shown on hover. TextWithIcon shows the header and the chosen icon at font size
        /// 14 and clears the tooltips.
        /// </summary>
        private void Refresh()
        {
            switch (Type)
            {
                case TabType.Text:
                    TabIcon.Visibility         = Visibility.Collapsed;
                    TabImageIcon.Visibility    = Visibility.Collapsed;
                    TabHeader.Visibility       = Visibility.Visible;
                    TabHeader.FontSize         = 20;
                    TabHeader.Margin           = new Thickness(10);
                    TabIcon.ToolTip            = null;
                    break;
                case TabType.Icon:
                    TabHeader.Visibility       = Visibility.Collapsed;
                    TabIcon.Visibility         = iconIsImage ? Visibility.Collapsed : Visibility.Visible;
                    TabImageIcon.Visibility    = iconIsImage ? Visibility.Visible : Visibility.Collapsed;
                    TabIcon.SetBinding(ToolTipProperty, new System.Windows.Data.Binding("Header"));
                    TabImageIcon.SetBinding(ToolTipProperty, new System.Windows.Data.Binding("Header"));
                    break;
                case TabType.TextWithIcon:
                    TabIcon.Visibility         = iconIsImage ? Visibility.Collapsed : Visibility.Visible;
                    TabImageIcon.Visibility    = iconIsImage ? Visibility.Visible : Visibility.Collapsed;
                    TabIcon.ToolTip            = null;
                    TabImageIcon.ToolTip       = null;
                    TabHeader.Visibility       = Visibility.Visible;
                    TabHeader.FontSize         = 14;
                    UpdateTextWithIconMargin();
                    break;
            }
        }

        /// <summary>
        /// Overridable hook for the header margin in TextWithIcon mode; the default is 10 on the
        /// left, right and bottom and 0 on top.
        /// </summary>
        protected virtual void UpdateTextWithIconMargin()
        {
            TabHeader.Margin = new Thickness(10, 0, 10, 10);
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(ZalrorenTabItem), new PropertyMetadata(SelectedChanged));
        public event EventHandler Selected;
        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
        /// <summary>
        /// The property already holds the new value when this runs, so ShowSelected can read
        /// IsSelected directly. On selection it sets IsSelected to false on each sibling tab; each
        /// of those re-enters this method with false, which only hides their panels and raises
        /// nothing, so the recursion ends after one level. Selected is raised only when a tab
        /// becomes selected, after its siblings are cleared.
        /// </summary>
        private static void SelectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ZalrorenTabItem tabItem = o as ZalrorenTabItem;
            bool isSelected = (bool)e.NewValue;

            if (tabItem != null)
            {
                tabItem.ShowSelected();
                if (tabItem.ContentPanel != null)
                {
                    tabItem.ContentPanel.Visibility = isSelected ? Visibility.Visible : Visibility.Collapsed;
                }
                foreach (var element in tabItem.AdditionalGuiElements)
                {
                    element.Visibility = isSelected ? Visibility.Visible : Visibility.Collapsed;
                }

                if (isSelected)
                {
                    // Siblings are searched only when the direct parent is a Panel.
                    if (tabItem.Parent is Panel panel)
                    {
                        foreach (var child in panel.Children)
                        {
                            if (child is ZalrorenTabItem otherTab && otherTab != tabItem)
                            {
                                otherTab.IsSelected = false;
                            }
                        }
                    }
                    tabItem.Selected?.Invoke(tabItem, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The border uses a fixed RGB color when selected and is transparent otherwise. The image
        /// icon's style is swapped between two resource keys; TryFindResource returns null for a
        /// missing key, which leaves the image with no explicit style.
        /// </summary>
        protected virtual void ShowSelected()
        {
            TabBorder.BorderBrush = new SolidColorBrush(IsSelected
                                                            ? Color.FromRgb(0x66, 0xCE, 0x1F)
                                                            : Colors.Transparent);
            TabImageIcon.Style = (Style)TryFindResource(IsSelected ? "ZalrorenSelectedImageIconStyle" : "ZalrorenImageIconStyle");
        }
        #endregion

        /// <summary>
        /// The list is created before InitializeComponent and the property sets, because
        /// SelectedChanged enumerates it.
        /// </summary>
        public ZalrorenTabItem()
        {
            AdditionalGuiElements = new List<UIElement>();
            InitializeComponent();
            Type = TabType.Text;
            IsSelected = false;
            Style = (Style)TryFindResource("ZalrorenTabStyle");
        }

        /// <summary>
        /// A press selects the tab when it is unprotected, or when a validator exists and returns
        /// true; the validator is not called for unprotected tabs.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!PasswordProtected
                || (PasswordValidator != null && PasswordValidator.Invoke()))
            {
                IsSelected = true;
            }
        }
    }
}
