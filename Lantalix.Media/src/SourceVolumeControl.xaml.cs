/*
 * Holds a Volume value shown on a slider with a text readout, and raises VolumeChanged either on
 * every slider move or only when a change is committed, as ContinuousControl selects. Committed
 * changes come from releasing the left mouse button, a key press on the slider, or setting Volume
 * in code. The property callback writes the slider and, in non-continuous mode, raises the event.
 * Orientation switches the slider between horizontal and vertical layout by swapping its style and
 * alignment and the border margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using mediaplayer;

namespace Lantalix.Media
{
    /// <summary>
    /// Interaction logic for SourceVolumeControl.xaml
    /// </summary>
    public partial class SourceVolumeControl : UserControl
    {

        public delegate void VolumeHandler(int value);

        public SourceVolumeControl()
        {
            //first set suppressTextUpdate = true => no refresh of TextBlock when mouse moving
            suppressTextUpdate = true;
            // While the flag is true, any ValueChanged raised during InitializeComponent leaves
            // txtVolume untouched and raises no event.
            InitializeComponent();

            //two events for updating position textblock
            sldVolume.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(sldVolume_MouseLeftButtonUp), true);
            sldVolume.AddHandler(KeyDownEvent, new KeyEventHandler(sldVolume_KeyDown), true);

            // The default Orientation is Horizontal, so setting Vertical here runs
            // orientationChanged and applies the vertical style and alignment now that the XAML
            // parts exist.
            Orientation = Orientation.Vertical;

            suppressTextUpdate = false;
            // Differs from the default 0, so volumeChanged runs and moves the slider to 75; no
            // listener is attached yet, so no event reaches anyone.
            Volume = 75;
        }

        #region Dependency/Routed Properties
        public static readonly DependencyProperty VolumeProperty =
                    DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(5470), typeof(Int32), typeof(SourceVolumeControl), new PropertyMetadata(volumeChanged));

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(5483), typeof(Orientation), typeof(SourceVolumeControl), new PropertyMetadata(orientationChanged));
        /// <summary>
        /// Registered without metadata, so it defaults to false and changing it runs no callback;
        /// it is only read when the volume changes.
        /// </summary>
        public static readonly DependencyProperty ContinuousControlProperty = DependencyProperty.RegisterAttached(OutlineHelper.ReplacePath(5506), typeof(Boolean), typeof(SourceVolumeControl));


        public event VolumeHandler VolumeChanged;
        public int Volume
        {
            get { return (int)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool ContinuousControl
        {
            get { return (bool)GetValue(ContinuousControlProperty); }
            set { SetValue(ContinuousControlProperty, value); }
        }

        // ********** CALL BACK FUNCTIONS ******************
        private static void volumeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SourceVolumeControl myUserObject = o as SourceVolumeControl;
            if (myUserObject != null)
            {
                // Writing the slider raises ValueChanged. With ContinuousControl on, VolumeChanged
                // fires from there, so it is not raised again just below.
                myUserObject.sldVolume.Value = (int)e.NewValue;

                if (myUserObject.VolumeChanged != null && !myUserObject.ContinuousControl)
                {
                    myUserObject.VolumeChanged((int)e.NewValue);
                }
            }
        }

        private static void orientationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SourceVolumeControl myUserObject = o as SourceVolumeControl;

            if (myUserObject != null)
            {
                bool orientationHorizontal = ((Orientation)e.NewValue) == Orientation.Horizontal;
                myUserObject.sldVolume.Orientation = (Orientation)e.NewValue;
                // The style is looked up by key through TryFindResource; a key that is not found
                // yields null, which clears the slider's style.
                myUserObject.sldVolume.Style = (Style)myUserObject.TryFindResource(orientationHorizontal ? OutlineHelper.ReplacePath(5335) : OutlineHelper.ReplacePath(5290));

                myUserObject.sldVolume.HorizontalAlignment = (orientationHorizontal ? HorizontalAlignment.Stretch : HorizontalAlignment.Center);
                myUserObject.sldVolume.VerticalAlignment = (orientationHorizontal ? VerticalAlignment.Center : VerticalAlignment.Stretch);

                // In horizontal layout the border is pulled up by 22 units; vertical layout
                // removes that offset.
                myUserObject.brdVolume.Margin = orientationHorizontal ? new Thickness(0, -22, 0, 0) : new Thickness(0);
            }
        }

        #endregion //Dependency/Routed Properties

        #region private properties
        private bool suppressTextUpdate = true; // if true: ValueChanged eventHandler does not update the TextBlock
        #endregion //private properties

        #region event handling
        /**************** ValueChange EventHandler ****************/
        private void sldVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!suppressTextUpdate)
            {
                // The readout is refreshed on every slider move, including drags, once the
                // constructor has finished.
                txtVolume.Text = string.Format(OutlineHelper.ReplacePath(5364), (int)sldVolume.Value);
                // In continuous mode listeners hear each intermediate value, truncated rather than
                // rounded; e.g. 42.8 is reported as 42.
                if (ContinuousControl)
                {
                    if (VolumeChanged != null)
                    {
                        VolumeChanged((int)sldVolume.Value);
                    }
                }
            }
        }

        private void sldVolume_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unlike the truncation in ValueChanged, this rounds: 42.8 becomes 43. Setting Volume
            // to the value it already holds runs no callback.
            Volume = (int)Math.Round(sldVolume.Value);
        }

        private void sldVolume_KeyDown(object sender, KeyEventArgs e)
        {
            Volume = (int)Math.Round(sldVolume.Value);
        }
        #endregion //event handling
    }
}
