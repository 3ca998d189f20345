/*
 * Draws an audio waveform as one filled shape: its top edge follows the contour's maximum values
 * from left to right, and its bottom edge comes back along the minimum values. Highlight
 * rectangles are drawn behind the shape. The element keeps its own visual children, and
 * refreshVisuals rebuilds them from scratch each time. Size changes recompute the vertical scale
 * and column width, and changes to colour, scale, contour or clearing all end in a rebuild. A
 * click reports the horizontal position as a fraction of the width through Clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lantalix.Media
{
    public class WaveFormVisual : FrameworkElement
    {
        /// <summary>
        /// The argument is the click's x position divided by the element's width, so 0 is the left
        /// edge and 1 is the right edge.
        /// </summary>
        public delegate void MouseDownHandler(double relativeXPos);

        public event MouseDownHandler Clicked;

        /// <summary>
        /// When true, highlight rectangles are stretched further upward (see
        /// CreateDrawingVisualRectangle).
        /// </summary>
        public bool SegmentMode = false;

        /// <summary>
        /// Holds the visuals WPF renders for this element. VisualChildrenCount and GetVisualChild
        /// expose this collection, so anything drawn must be added here.
        /// </summary>
        private VisualCollection m_Children;

        #region "Color brush"
        /// <summary>
        /// Changes go through colorChanged, which copies the brush into m_Color and rebuilds the
        /// visuals. Drawing reads m_Color, not this property.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.RegisterAttached(mediaplayer.OutlineHelper.ReplacePath(1446), typeof(Brush), typeof(WaveFormVisual),
        new PropertyMetadata(new PropertyChangedCallback(colorChanged)));

        /// <summary>
        /// Half the drawable height in pixels, so a contour value of 1 lands this many pixels from
        /// the centre line.
        /// </summary>
        private double m_RealHeight = 40.0;
        /// <summary>
        /// Y coordinate of the centre line that every contour value is measured from.
        /// </summary>
        private double m_VerticalOffset = 40.0;
        /// <summary>
        /// Horizontal distance between neighbouring contour columns. It is recalculated from
        /// ActualWidth on every draw.
        /// </summary>
        private double m_PixelWidth = 2.0;

        private Brush m_Color = null;

        /// <summary>
        /// Each entry holds a start and an end position as fractions of the width, on the same
        /// scale that Clicked reports.
        /// </summary>
        private List<Tuple<double, double>> rectangles;

        private WaveformContour m_Contour;
        #endregion

        public WaveFormVisual() : this(Brushes.RoyalBlue) { }

        public WaveFormVisual(Brush b)
        {
            m_Color = b;
            m_Children = new VisualCollection(this);
            // Starts with a contour of PIXELCOUNT zeros, so a flat line is drawn until Initialize
            // supplies data.
            Contour = new WaveformContour(ContourGenerator.PIXELCOUNT);
            // This first visual is built before layout, while ActualWidth is still 0, so it uses
            // the 2-pixel default column width until sizeChanged rebuilds it.
            m_Children.Add(CreateComposedVisual());
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(sizeChanged);
            this.MouseDown += mouseDown;
            this.Cursor = Cursors.Hand;
            m_RealHeight = 40;
            m_VerticalOffset = 40;
            m_PixelWidth = 2;
            rectangles = new List<Tuple<double, double>>();

            SegmentMode = false;
        }

        public WaveformContour Contour
        {
            get { return m_Contour; }
            private set { m_Contour = value; }
        }

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        private static void colorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WaveFormVisual wfv = o as WaveFormVisual;
            if (wfv != null)
            {
                wfv.m_Color = (Brush)e.NewValue;
                wfv.refreshVisuals();
            }
        }

        private void sizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: a height of 100 gives a margin of 2, a half height of 49 and a centre at
            // 51, so values from -1 to 1 span y from 2 to 100.
            double marginSize = e.NewSize.Height / 50;
            m_RealHeight = (e.NewSize.Height - marginSize) / 2;
            m_VerticalOffset = marginSize + m_RealHeight;
            // An empty contour keeps the default width of 2 to avoid dividing by zero.
            m_PixelWidth = (Contour.MaxValues.Length == 0) ? 2 : e.NewSize.Width / Contour.MaxValues.Length;
            refreshVisuals();
        }

        private void mouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks before layout gives the element a width are ignored and left unhandled.
            // Otherwise the event is marked handled even when no listener is attached.
            if (ActualWidth > 0)
            {
                double xPos = e.GetPosition(this).X / ActualWidth;
                if (this.Clicked != null)
                {
                    this.Clicked(xPos);
                }
                e.Handled = true;
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return m_Children.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return m_Children[index];
        }

        /// <summary>
        /// Multiplies the stored arrays in place, so the change also shows for any other holder of
        /// the same contour, and repeated calls compound: two calls with 2 scale the values by 4.
        /// </summary>
        public void Rescale(float scaleFactor)
        {
            for (int i = 0; i < Contour.MaxValues.Length; i++)
            {
                Contour.MaxValues[i] *= scaleFactor;
            }
            for (int i = 0; i < Contour.MinValues.Length; i++)
            {
                Contour.MinValues[i] *= scaleFactor;
            }
            refreshVisuals();
        }

        /// <summary>
        /// Initializes the waveform with a given contour. 
        /// </summary>
        /// <param name="contour">The waveform contour to display (null to reset)</param>
        public void Initialize(WaveformContour contour)
        {
            if (contour != null)
            {
                // The given contour is kept rather than copied, so later changes to it appear
                // after the next refresh.
                Contour = contour;
                refreshVisuals();
            }
            else
            {
                Clear();
            }
        }

        ///<summary>Resets the waveform and removes all rectangles.</summary>
        public void Clear()
        {
            // Replaces the contour with a new zero-filled one instead of clearing its arrays, so a
            // contour passed in earlier through Initialize is left unchanged.
            Contour = new WaveformContour(ContourGenerator.PIXELCOUNT);
            ClearRectangles();
            refreshVisuals();
        }

        public void AddRectangle(double from, double till)
        {
            // The rectangle is only stored here and appears on the next refresh.
            rectangles.Add(new Tuple<double, double>(from, till));
        }

        public int GetRectangleCount()
        {
            return rectangles.Count;
        }

        public void ClearRectangles()
        {
            rectangles.Clear();
        }

        private DrawingVisual CreateDrawingVisualRectangle(double from, double till)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            // The rectangle reaches a full element height above and below the centre line, past
            // both edges. With a height of 100 and a centre at 51, it spans y from -49 to 151.
            Point pointA = new Point(from * ActualWidth, m_VerticalOffset - ActualHeight);
            Point pointB = new Point(till * ActualWidth, m_VerticalOffset + ActualHeight);

            // In segment mode the top moves up by a further two heights plus 2 pixels.
            if (SegmentMode)
                pointA.Y -= ActualHeight * 2 + 2;


            Rect rect = new Rect(pointA, pointB);
            drawingContext.DrawRectangle(new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 204, 208)), null, rect);

            drawingContext.Close();

            return drawingVisual;
        }

        public void Refresh()
        {
            refreshVisuals();
        }

        private void refreshVisuals()
        {
            // Every child is rebuilt in the same order, rectangles first and the outline last, so
            // the waveform always paints over the highlights.
            m_Children.Clear();
            foreach (Tuple<double, double> rectangle in rectangles)
            {
                m_Children.Add(CreateDrawingVisualRectangle(rectangle.Item1, rectangle.Item2));
            }
            m_Children.Add(CreateComposedVisual());
            this.InvalidateVisual();
        }

        private DrawingVisual CreateComposedVisual()
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext dc = drawingVisual.RenderOpen();

            if (Contour.MaxValues.Length != 0)
            {
                // The width comes from the current ActualWidth, falling back to 2 before layout.
                m_PixelWidth = ActualWidth > 0 ? ActualWidth / Contour.MaxValues.Length : 2;

                DrawOutline(dc);
            }

            dc.Close();

            return drawingVisual;
        }

        void DrawOutline(DrawingContext dc)
        {
            Pen pen = new Pen(m_Color, 1);
           
            // The figure starts at the first maximum, runs right through the remaining maxima,
            // then runs back left through the minima from last to first. DrawGeometry fills the
            // enclosed area with the same brush the pen uses.
            PathFigure pathFigure = new PathFigure();
            pathFigure.StartPoint = convertToPoint(Contour.MaxValues[0], 0);

            PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();
            for (int i = 1;i<Contour.MaxValues.Length;i++)
            {
                myPathSegmentCollection.Add(new LineSegment(convertToPoint(Contour.MaxValues[i],i), true));
            }
            for (int i = Contour.MinValues .Length-1; i >= 0; i--)
            {
                myPathSegmentCollection.Add(new LineSegment(convertToPoint(Contour.MinValues[i], i), true));
            }
            pathFigure.Segments = myPathSegmentCollection;

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);

            dc.DrawGeometry(m_Color, pen, pathGeometry);
        }

        Point convertToPoint(float value, int pixelIndex)
        {
            // WPF's y axis points down, so positive values are drawn below the centre line and
            // negative values above it.
            return new Point(pixelIndex * m_PixelWidth, m_VerticalOffset + value * m_RealHeight);
        }
    }
}
