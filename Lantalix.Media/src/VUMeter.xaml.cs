/*
 * Drives a five-segment level meter: UpdateSegments paints each segment from the integer Value,
 * the IsActive flag and the Orientation, using brushes that Init builds. Property-change callbacks
 * are the only path to repainting, so Value, IsActive and Clickable changes repaint, while
 * Orientation only rearranges the grid and Spacing only resizes margins and corners. Clickable
 * sets the cursor, the unlit brush and whether a mouse press raises Clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Lantalix.Media
{
    /// <summary>
    /// Interaction logic for VUMeter.xaml
    /// </summary>
    public partial class VUMeter : UserControl
    {
        /// <summary>
        /// Brush for active segments below their threshold; when the meter is not clickable, Init
        /// makes it the same instance as defaultColor.
        /// </summary>
        private SolidColorBrush colorNormal;
        private SolidColorBrush colorHighlight;
        /// <summary>
        /// Brush for every segment while IsActive is false.
        /// </summary>
        private SolidColorBrush defaultColor;

        /// <summary>
        /// Init must run here because UpdateSegments reads the brush fields; Clickable still holds
        /// its default true, so colorNormal starts as the clickable brush.
        /// </summary>
        public VUMeter()
        {
            InitializeComponent();
            // Segments stay unpainted until Value, IsActive or Clickable changes, because only
            // their change callbacks call UpdateSegments.
            Init();
        }

        #region Orientation

        /// <summary>
        /// Registered as attached, so callbacks may receive other DependencyObjects, and the
        /// as-cast makes them do nothing for anything but a VUMeter. The callback runs only when
        /// the value changes, so the Horizontal default never adjusts the grid from here.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.RegisterAttached(
            "Orientation",
            typeof(Orientation),
            typeof(VUMeter),
            new PropertyMetadata(Orientation.Horizontal, orientationChanged));

        public event EventHandler Clicked;

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Switches the grid between one row of five columns and one column of five rows. It does
        /// not repaint, so colors keep the old mapping until the next Value, IsActive or Clickable
        /// change.
        /// </summary>
        private static void orientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var vum = o as VUMeter;
            if (vum != null)
            {
                vum.UniformGrid.Rows = (Orientation)e.NewValue == Orientation.Vertical ? 5 : 1;
                vum.UniformGrid.Columns = (Orientation)e.NewValue == Orientation.Horizontal ? 5 : 1;
            }
        }
        #endregion

        #region Value

        /// <summary>
        /// No default is given, so Value starts at 0, which lights no segment.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached(
            "Value",
            typeof(int),
            typeof(VUMeter),
            new PropertyMetadata(valueChanged));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void valueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var vum = o as VUMeter;
            if (vum != null) vum.UpdateSegments();
        }
        #endregion

        #region Spacing

        public static readonly DependencyProperty SpacingProperty = DependencyProperty.RegisterAttached(
            "Spacing",
            typeof(double),
            typeof(VUMeter),
            new PropertyMetadata(2.0, spacingChanged));

        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }

        /// <summary>
        /// Uses one thickness for the grid margin and for each segment's margin and corner radius;
        /// with Spacing 3, neighbouring segments sit 6 units apart because their margins add.
        /// </summary>
        private static void spacingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var vum = o as VUMeter;
            if (vum != null)
            {
                var value = (double)e.NewValue;
                vum.UniformGrid.Margin = new Thickness(value);

                vum.Segment1.Margin = new Thickness(value);
                vum.Segment1.CornerRadius = new CornerRadius(value);

                vum.Segment2.Margin = new Thickness(value);
                vum.Segment2.CornerRadius = new CornerRadius(value);

                vum.Segment3.Margin = new Thickness(value);
                vum.Segment3.CornerRadius = new CornerRadius(value);

                vum.Segment4.Margin = new Thickness(value);
                vum.Segment4.CornerRadius = new CornerRadius(value);

                vum.Segment5.Margin = new Thickness(value);
                vum.Segment5.CornerRadius = new CornerRadius(value);
            }
        }
        #endregion

        #region Clickable

        /// <summary>
        /// Defaults to true, matching the brush choice Init makes in the constructor.
        /// </summary>
        public static readonly DependencyProperty ClickableProperty = DependencyProperty.RegisterAttached(
            "Clickable",
            typeof(bool),
            typeof(VUMeter),
            new PropertyMetadata(true, clickableChanged));

        public bool Clickable
        {
            get { return (bool)GetValue(ClickableProperty); }
            set { SetValue(ClickableProperty, value); }
        }

        private static void clickableChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var vum = o as VUMeter;
            if (vum != null)
            {
                vum.Cursor = vum.Clickable ? Cursors.Hand : Cursors.Arrow;
                // Init must run before UpdateSegments so the unlit brush already matches the new
                // Clickable value.
                vum.Init();
                vum.UpdateSegments();
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Thresholds 10, 30, 50, 70 and 90 light segments cumulatively. Example: Value 55
        /// horizontal lights Segment1 to Segment3 and leaves 4 and 5 with colorNormal, while
        /// vertical reverses the mapping and lights Segment5, Segment4 and Segment3. Below 10
        /// lights none, and 90 or more lights all five.
        /// </summary>
        private void UpdateSegments()
        {
            if (IsActive)
            {
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        Segment1.Background = Value >= 10 ? colorHighlight : colorNormal;
                        Segment2.Background = Value >= 30 ? colorHighlight : colorNormal;
                        Segment3.Background = Value >= 50 ? colorHighlight : colorNormal;
                        Segment4.Background = Value >= 70 ? colorHighlight : colorNormal;
                        Segment5.Background = Value >= 90 ? colorHighlight : colorNormal;
                        break;
                    case Orientation.Vertical:
                        Segment5.Background = Value >= 10 ? colorHighlight : colorNormal;
                        Segment4.Background = Value >= 30 ? colorHighlight : colorNormal;
                        Segment3.Background = Value >= 50 ? colorHighlight : colorNormal;
                        Segment2.Background = Value >= 70 ? colorHighlight : colorNormal;
                        Segment1.Background = Value >= 90 ? colorHighlight : colorNormal;
                        break;
                }
            }
            else
            {
                // While inactive, Value is ignored and all five segments share defaultColor.
                Segment1.Background = defaultColor;
                Segment2.Background = defaultColor;
                Segment3.Background = defaultColor;
                Segment4.Background = defaultColor;
                Segment5.Background = defaultColor;
            }
        }
        #endregion private methods

        #region activation

        /// <summary>
        /// Registered under the name IsActive; with no default given, the meter starts inactive.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached(
            "IsActive",
            typeof(bool),
            typeof(VUMeter),
            new PropertyMetadata(activeChanged));

        public bool IsActive
        {
            get { return (bool)GetValue(ActiveProperty); }
            set { SetValue(ActiveProperty, value); }
        }

        private static void activeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var vum = o as VUMeter;
            vum?.UpdateSegments();
        }

        /// <summary>
        /// Creates new brushes on each call; when the meter is not clickable, colorNormal is
        /// defaultColor itself, so unlit segments of an active meter look the same as an inactive
        /// meter.
        /// </summary>
        private void Init()
        {
            defaultColor = new SolidColorBrush(Color.FromRgb(212, 213, 213));
            colorNormal = Clickable ? new SolidColorBrush(Color.FromRgb(83, 86, 88)) : defaultColor;
            colorHighlight = new SolidColorBrush(Color.FromRgb(166, 207, 57));
        }

        /// <summary>
        /// Raises Clicked for any mouse button, since the button is never checked, and only while
        /// Clickable is true.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Clickable) Clicked?.Invoke(this, EventArgs.Empty);
        }
        #endregion activation
    }
}
