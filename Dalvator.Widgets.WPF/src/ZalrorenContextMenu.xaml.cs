using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for ZalrorenContextMenu.xaml
    /// </summary>
    [ContentProperty("Items")]
    public partial class ZalrorenContextMenu : UserControl
    {
        #region Properties

        /// <summary>
        /// XAML content of the menu lands in the item stack.
        /// </summary>
        public UIElementCollection Items => MenuPanel.Children;

        /// <summary>
        /// Position of the menu within the area it covers. Without Left it sits at the right edge.
        /// </summary>
        public double Left
        {
            get => Canvas.GetLeft(MenuBorder);
            set => Canvas.SetLeft(MenuBorder, value);
        }

        public double Top
        {
            get => Canvas.GetTop(MenuBorder);
            set => Canvas.SetTop(MenuBorder, value);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the first item whose Tag is the key, or null.
        /// </summary>
        public ZalrorenContextMenuItem GetMenuItem(string key)
        {
            foreach (var o in Items)
            {
                if (o is ZalrorenContextMenuItem item && (item.Tag as string) == key)
                    return item;
            }
            return null;
        }

        #endregion

        public ZalrorenContextMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The transparent canvas covers the whole area, so a press outside the menu lands here;
        /// a press on an item bubbles here after the item has raised its Click. Either hides the
        /// menu.
        /// </summary>
        private void MenuCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
