/*
 * Shows one recording as a WPF list entry that reports a click by its position index, raises an
 * event from its menu button, and restyles itself when its IsSelected property changes. Changing
 * Index passes the new position to the Recording and refreshes the header text. The two converters
 * read a string value and treat "2" as a special case: one picks the video or header visibility,
 * the other sets a bottom border.
 */
using System;
using Lantalix.Media;

using System.Globalization;
using System.Windows.Interop;
using System.Management;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Lantalix.IQMediaPlayer
{
    /// <summary>
    /// Interaction logic for RecordingListItem.xaml
    /// </summary>
    public partial class RecordingListItem : UserControl
    {
        /// <summary>
        /// Handlers get the item's stored position, not the control itself.
        /// </summary>
        public delegate void RecordingHandler(int itemIndex);
        public event RecordingHandler Clicked;

        public event EventHandler MenuButtonClicked;

        /// <summary>
        /// Backing field for Index; the constructor writes it directly, so building an item does
        /// not call UpdatePosition.
        /// </summary>
        private int itemIndex = 1;
        public int Index
        {
            get
            {
                return itemIndex;
            }
            set
            {
                itemIndex = value;
                if (Recording != null)
                    Recording.UpdatePosition(itemIndex);
                // Makes the header's Text binding read its source again, because changing a plain
                // field raises no change notification.
                headerText.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
            }
        }

        public static readonly DependencyProperty RecordingProperty =
            DependencyProperty.RegisterAttached("Recording", typeof(Recording), typeof(RecordingListItem));
        public Recording Recording
        {
            get
            {
                return (Recording)this.GetValue(RecordingProperty);
            }
            set
            {
                this.SetValue(RecordingProperty, value);
            }
        }

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.RegisterAttached("IsSelected", typeof(bool), typeof(RecordingListItem),
    new PropertyMetadata(new PropertyChangedCallback(selectedChanged)));
        public bool IsSelected
        {
            get
            {
                return (bool)this.GetValue(IsSelectedProperty);
            }
            set
            {
                this.SetValue(IsSelectedProperty, value);
            }
        }

        /// <summary>
        /// Runs on each IsSelected change and swaps brushes, title weight and background.
        /// TryFindResource returns null for a missing key, which leaves that brush null.
        /// </summary>
        private static void selectedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var item = o as RecordingListItem;
            if (item != null)
            {
                bool selected = (bool)e.NewValue;
                item.positionBorder.Background = selected ? (Brush)item.TryFindResource("pressedPositionBrush") : (Brush)item.TryFindResource("positionBrush");
                item.titleText.FontWeight = selected ? FontWeights.Bold : FontWeights.Normal;
                item.positionText.Foreground = (Brush)item.TryFindResource(selected ? "menuIconBrush2" : "fastBackgroundColor");
                item.contentBorder.BorderBrush = (Brush)item.TryFindResource(selected ? "menuIconBrush2" : "fastBackgroundColor");
                item.contentBorder.Background = selected ? (Brush)item.TryFindResource("pressedBackgroundBrush") : new SolidColorBrush(Colors.White);
                // Copies the border brush set just above, so this step has to come after the
                // BorderBrush assignment.
                item.headerText.Foreground = item.contentBorder.BorderBrush;
            }
        }


        public RecordingListItem(int itemIndex, Recording recording)
        {
            // Creates menuButton and the other named elements, so it must run before
            // SetMenuToolTip touches them.
            InitializeComponent();

            SetMenuToolTip();

            this.itemIndex = itemIndex;
            // Set after the index so the Recording property holds the recording as passed.
            this.Recording = recording;
        }

        private void SetMenuToolTip()
        {
            menuButton.ToolTip = Lantalix.IQMediaPlayer.Properties.Resources.More + "...";
        }

        private void grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Clicked != null)
                Clicked(this.itemIndex);
            // Marks the event handled so the mouse-down does not bubble on to parent elements.
            e.Handled = true;
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            if (MenuButtonClicked != null)
                MenuButtonClicked(this, EventArgs.Empty);
        }
    }

    public class PosiVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public PosiVisibilityConverter()
        {
        }

        #region IValueConverter Members

        /// <summary>
        /// With parameter "videoVisibility", value "2" gives Visible and "1" gives Collapsed.
        /// "headerVisibility" gives the reverse. A null value counts as not "2". An unknown or null
        /// parameter, or a value that fails the cast to string, ends in Collapsed.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string arg = (string)parameter;
                switch (arg)
                {
                    case "videoVisibility":
                        return ((string)value == "2") ? Visibility.Visible : Visibility.Collapsed;
                    case "headerVisibility":
                        return ((string)value == "2") ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            catch { }
            return Visibility.Collapsed;
        }


        /// <summary>
        /// Conversion is one-way, so bindings that use these converters cannot write a value back.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }

    public class PosiBorderConverter : System.Windows.Data.IValueConverter
    {
        public PosiBorderConverter()
        {
        }

        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Value "2" gives a 1-unit bottom border and any other string gives none. A value
                // that fails the cast to string falls through to a zero thickness.
                return new Thickness(0, 0, 0, (string)value == "2" ? 1 : 0);
            }
            catch { }
            return new Thickness(0);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
