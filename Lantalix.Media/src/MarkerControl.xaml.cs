/*
 * Shows one recording marker as a glyph and reports clicks on it. Assigning Marker runs
 * markerChanged, which picks the glyph from the marker's type. A mouse-down on the element raises
 * MarkerClicked with the click position and the right-button flag, unless ReadOnly is set.
 */
using Lantalix.Util.Logging;
using static Lantalix.Media.RecordingMetadata;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lantalix.Media
{
    /// <summary>
    /// Interaction logic for MarkerControl.xaml
    /// </summary>
    public partial class MarkerControl : UserControl
    {
        /// <summary>
        /// Registered as an attached property, so it can be set on any element, but markerChanged
        /// acts only when the owner is a MarkerControl.
        /// </summary>
        public static readonly DependencyProperty MarkerProperty = DependencyProperty.RegisterAttached("Marker", typeof(Marker), typeof(MarkerControl), new PropertyMetadata(new PropertyChangedCallback(markerChanged)));
        public Marker Marker { get { return (Marker)GetValue(MarkerProperty); } set { SetValue(MarkerProperty, value); } }

        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.RegisterAttached("ReadOnly", typeof(bool), typeof(MarkerControl));
        public bool ReadOnly { get { return (bool)GetValue(ReadOnlyProperty); } set { SetValue(ReadOnlyProperty, value); } }

        public event MouseDownHandler MarkerClicked;

        public MarkerControl()
        {
            this.ReadOnly = false;
            InitializeComponent();
        }

        private static void markerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MarkerControl control = o as MarkerControl;
            if (control != null)
            {
                // Control.Marker is read without a null check, so clearing the Marker property to
                // null throws here. Every type other than attentionpoint shares the first glyph.
                control.markerSymbol.Text = (control.Marker.Type != MarkerType.attentionpoint) ? '\uE8B4'.ToString() : '\uE0CA'.ToString();
            }
        }

        private void marker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.ReadOnly)
            {
                MouseDownHandler handler = MarkerClicked;
                // The position is relative to this control, and the flag is true whenever the
                // right button is held at the moment of the press.
                handler?.Invoke(this, e.GetPosition(this), e.RightButton == MouseButtonState.Pressed);
                // Marking the event handled stops it from bubbling, so the surface beneath the
                // marker never sees this click; in ReadOnly mode it bubbles on.
                e.Handled = true;
            }
        }

    }
}
