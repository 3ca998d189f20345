/*
 * WPF user control that shows a Segment held in a dependency property and raises SegmentClicked
 * when pressed, passing the press position relative to this control and whether the right button
 * is down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lantalix.Media
{
    public partial class SegmentControl : UserControl
    {
        public SegmentControl()
        {
            InitializeComponent();
        }

        public event MouseDownHandler SegmentClicked;

        public static readonly DependencyProperty SegmentProperty = DependencyProperty.RegisterAttached("Segment", typeof(Segment), typeof(SegmentControl));

        public Segment Segment
        {
            get
            {
                return (Segment)GetValue(SegmentProperty);
            }
            set
            {
                SetValue(SegmentProperty, value);
            }
        }

        private void segment_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SegmentClicked?.Invoke(this, e.GetPosition(this), e.RightButton == MouseButtonState.Pressed);
            // Marking the press handled stops it bubbling, so parent elements don't also react.
            e.Handled = true;
        }
    }

}
