/*
 * WPF user control that shows one Marker, recolouring its glyph from the marker's StudentPosition
 * each time the dependency property changes, and raises MarkerClicked with the current marker when
 * the glyph is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lantalix.Media
{
    public partial class SimpleMarkerControl : UserControl
    {
        public SimpleMarkerControl()
        {
            InitializeComponent();
        }

        public delegate void MarkerHandler(Lantalix.Media.Marker marker);

        public event MarkerHandler MarkerClicked;

        public static readonly DependencyProperty MarkerProperty = DependencyProperty.RegisterAttached("Marker", typeof(Lantalix.Media.Marker), typeof(SimpleMarkerControl), new PropertyMetadata(markerChanged));

        public Lantalix.Media.Marker Marker
        {
            get
            {
                return (Lantalix.Media.Marker)GetValue(MarkerProperty);
            }
            set
            {
                SetValue(MarkerProperty, value);
            }
        }

        /// <summary>
        /// Static change callback for MarkerProperty; since the property is registered as attached,
        /// o can be an element of another type, in which case the cast yields null and nothing
        /// happens.
        /// </summary>
        private static void markerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SimpleMarkerControl c = o as SimpleMarkerControl;
            if (c != null && c.Marker != null)
            {
                // A cleared marker keeps the last colour; only StudentPosition 0 gets gold, any
                // other value gets dark blue.
                c.marker.Foreground = new System.Windows.Media.SolidColorBrush(c.Marker.StudentPosition == 0 ? System.Windows.Media.Color.FromRgb(253, 157, 53) : System.Windows.Media.Color.FromRgb(51, 69, 128)); // gold else dark blue
            }
        }

        private void marker_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Handlers get the bound Marker rather than the sender, so they receive null if no
            // marker was ever set.
            MarkerClicked?.Invoke(Marker);
            e.Handled = true;
        }
    }

}
