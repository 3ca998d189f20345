using System.Windows;
using System.Windows.Controls;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Sidebar tab item has 3 types:
    /// 1. Icon only: sidebar collapsed
    /// 2. Image Icon only: sidebar collapsed
    /// 3. Icon with text: header textblock where you can specify the margin in code-behind.
    /// Since header can be of type string or object, the actual type has to be specified in code to determine what to show.
    /// </summary>
    public class ZalrorenSidebarTabItem : ZalrorenTabItem
    {
        public ZalrorenSidebarTabItem()
        {
            // Adjusts the base tab layout for the sidebar: no border, with the icon and text side
            // by side.
            TabBorder.BorderThickness = new Thickness(0); //remove default border for ZalrorenTabItem
            TabPanel.Orientation = Orientation.Horizontal;
            TabPanel.Margin = new Thickness(10);
            TabHeader.FontSize = 16; //+ Type = TextWithIcon
            this.Style = (Style) this.TryFindResource("ZalrorenSidebarTabStyle");
            // Set last so the margin setup above is in place when the type is applied; the font
            // size is applied again with the margin each time the type is refreshed.
            Type = TabType.TextWithIcon;
        }

        protected override void UpdateTextWithIconMargin()
        {
            TabHeader.Margin = new Thickness(10, 0, 10, 0);
            TabHeader.FontSize = 16;
        }

        /// <summary>
        /// Selection is shown by swapping whole styles. Any style set from outside is replaced on
        /// each selection change.
        /// </summary>
        protected override void ShowSelected()
        {
            this.Style = (Style)this.TryFindResource(IsSelected ? "ZalrorenSelectedSidebarTabStyle" : "ZalrorenSidebarTabStyle");
            TabImageIcon.Style = (Style)this.TryFindResource(IsSelected ? "ZalrorenSelectedImageIconStyle" : "ZalrorenImageIconStyle");
        }


    }
}
