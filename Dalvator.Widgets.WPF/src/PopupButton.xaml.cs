using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalvator.Widgets.WPF
{
    /// <summary>
    /// Interaction logic for PopupButton.xaml
    /// </summary>
    public partial class PopupButton : Button
    {
        public enum PopupButtonType { Normal, Primary, Link, Ok }

        #region Properties

        private PopupButtonType buttonType;

        /// <summary>
        /// Changes only the look: Primary and Ok are bold, Link has no box.
        /// </summary>
        public PopupButtonType ButtonType
        {
            get { return buttonType; }
            set
            {
                buttonType = value;
                FontWeight = (value == PopupButtonType.Primary || value == PopupButtonType.Ok) ? FontWeights.Bold : FontWeights.Normal;
                if (value == PopupButtonType.Link)
                {
                    Background = Brushes.Transparent;
                    BorderThickness = new Thickness(0);
                }
            }
        }

        /// <summary>
        /// The Popup this button is given to sets its Result to this value and closes. With None
        /// the button only raises Click.
        /// </summary>
        public ZalrorenMessageBoxResult ResponseType { get; set; }

        #endregion

        public PopupButton()
        {
            InitializeComponent();
        }
    }
}
