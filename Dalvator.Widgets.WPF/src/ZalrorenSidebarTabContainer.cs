/*
 * A stack panel that reports each visual child change through ChildAdded, passing the added child
 * cast both as a button and as a tab item, so at most one argument is non-null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalvator.Widgets.WPF
{
    public class ZalrorenSidebarTabContainer : StackPanel
    {
        public delegate void ChildAddedHandler(ZalrorenSidebarButton btn, ZalrorenSidebarTabItem tabItem);
        public event ChildAddedHandler ChildAdded;

        public ZalrorenSidebarTabContainer()
        { }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            ZalrorenSidebarButton btn = visualAdded as ZalrorenSidebarButton;
            ZalrorenSidebarTabItem tabItem = visualAdded as ZalrorenSidebarTabItem;

            // Also invoked on removals and for other element types, in which case both arguments
            // are null.
            ChildAdded?.Invoke(btn, tabItem);
        }
    }
}
