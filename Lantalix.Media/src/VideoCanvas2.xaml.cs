/*
 * Lays out two video containers, source and student, on a canvas. One fills a centred main area
 * that keeps its aspect ratio, and the other sits as a smaller overlay in a corner, at the middle
 * right, or beside it. MainWindowContainsSource decides which decorator plays each role. Changes
 * to it, and to the canvas or container sizes, are followed by UpdateCompositionLayout, which must
 * place the main container before the overlay reads its position. A drag of the overlay starts on
 * mouse down and begins once a move passes the system drag threshold (StartDrag); DragOverlay and
 * UpdateDropTarget then move the overlay and highlight the target sector with blank rectangles,
 * and mouse up (EndDrag) turns that sector into a new position, a swap of main and overlay, or
 * side by side.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;

namespace Lantalix.Media
{
    /// <summary>
    /// Interaction logic for VideoCanvas2.xaml
    /// </summary>
    public partial class VideoCanvas2 : UserControl
    {
        #region Data variables

        Point? _MouseDownPosition; // mouse position whenever the left button went down, null when mouse button isn't down
        Point? _CurrentMousePosition; // current mouse position

        /// <summary>
        /// Set by CalculateBoundaries at drag start. The horizontal pair also clamps Canvas.Right,
        /// and the vertical pair clamps Canvas.Bottom, when the overlay is anchored to those edges.
        /// </summary>
        double _LeftBoundry = -1; // minimum X-coordinate of the dragged overlay container
        double _RightBoundry = -1; // maximum X-coordinate of the dragged overlay container
        double _TopBoundry = -1; // minimum Y-coordinate of the dragged overlay container
        double _BottomBoundry = -1; // maximum Y-coordinate of the dragged overlay container
        /// <summary>
        /// CalculateBoundaries refreshes only the two values that match the anchored edges of the
        /// current OverlayPosition; the others keep values from an earlier drag.
        /// </summary>
        double _DragStartLeft = -1; // Canvas.Left of the overlay container when the drag started
        double _DragStartRight = -1; // Canvas.Right of the overlay container when the drag started
        double _DragStartTop = -1; // Canvas.Top of the overlay container when the drag started
        double _DragStartBottom = -1; // Canvas.Bottom of the overlay container when the drag started

        /// <summary>
        /// Holds the sector chosen by UpdateDropTarget during a drag. StartDrag seeds it with
        /// OverlayPosition, and EndDrag turns it into the new layout.
        /// </summary>
        VideoOverlayPosition _overlayPosition = VideoOverlayPosition.topleft; // the current drag position

        bool _MediaFoundationUsed = false; // true when MediaFoundation is used

        /// <summary>
        /// AutoReset is off, so each Start fires Elapsed once. Elapsed arrives on a thread-pool
        /// thread, hence the Dispatcher.Invoke in doUpdateCompositionLayout.
        /// </summary>
        System.Timers.Timer _layoutTimer; // used for updating the composition layout after a delay

        /// <summary>
        /// The first flag is what is shown now; the second is the preference that Initialize,
        /// UpdateContainerVisibility and EndDrag apply to it.
        /// </summary>
        bool _mainWindowContainsSource = false; // true when we're showing the source on the main player
        bool _showSourceOnMainWindow = false; // whether or not we show source on main window or student player
        #endregion Data variables

        #region Public members

        /// <summary>
        /// The property determines where the child elements are being displayed
        /// </summary>
        public static readonly DependencyProperty OverlayPositionProperty =
            DependencyProperty.RegisterAttached("OverlayPosition", typeof(VideoOverlayPosition), typeof(VideoCanvas2));

        /// <summary>
        /// Read by UpdateMainContainerLayout: when true, the main container's height is derived
        /// from the canvas width and RecorderAspectRatio instead of following the width decision.
        /// </summary>
        public static readonly DependencyProperty SetMainContainerHeightProperty =
            DependencyProperty.RegisterAttached("SetMainContainerHeight", typeof(bool), typeof(VideoCanvas2));

        /// <summary>
        /// Read by UpdateOverlayContainerLayout: when true, the overlay gets a height computed from
        /// its width and RecorderAspectRatio, and its width is cleared.
        /// </summary>
        public static readonly DependencyProperty SetOverlayContainerHeightProperty =
            DependencyProperty.RegisterAttached("SetOverlayContainerHeight", typeof(bool), typeof(VideoCanvas2));

        /// <summary>
        /// Width over height, 1.333333 unless set. None of these properties has a change callback,
        /// so setting one does not re-run the layout until the next UpdateCompositionLayout.
        /// </summary>
        public static readonly DependencyProperty RecorderAspectRatioProperty =
            DependencyProperty.RegisterAttached("RecorderAspectRatio", typeof(double), typeof(VideoCanvas2), new PropertyMetadata(1.333333));

        /// <summary>
        /// Setting this only records the position; SetLayout and EndDrag run
        /// UpdateCompositionLayout afterwards to actually move the overlay.
        /// </summary>
        public VideoOverlayPosition OverlayPosition
        {
            get => (VideoOverlayPosition)GetValue(OverlayPositionProperty);
            set => SetValue(OverlayPositionProperty, value);
        }

        public bool SetMainContainerHeight
        {
            get => (bool)GetValue(SetMainContainerHeightProperty);
            set => SetValue(SetMainContainerHeightProperty, value);
        }

        public bool SetOverlayContainerHeight
        {
            get => (bool)GetValue(SetOverlayContainerHeightProperty);
            set => SetValue(SetOverlayContainerHeightProperty, value);
        }

        public double RecorderAspectRatio
        {
            get => (double)GetValue(RecorderAspectRatioProperty);
            set => SetValue(RecorderAspectRatioProperty, value);
        }

        public Decorator SourceContainer => sourceContainer;
        public Decorator StudentContainer => studentContainer;
        /// <summary>
        /// The two role properties name different decorators: with source on main, student is the
        /// overlay, and the reverse.
        /// </summary>
        public Decorator MainContainer => MainWindowContainsSource ? sourceContainer : studentContainer;
        public Decorator OverlayContainer => MainWindowContainsSource ? studentContainer : sourceContainer;

        public bool MediaFoundationUsed
        {
            get => _MediaFoundationUsed;
            // Besides storing the flag, this re-applies both empty flags to the height properties,
            // so the next layout sees them.
            set
            {
                _MediaFoundationUsed = value;
                SetOverlayContainerHeight = studentContainerIsEmpty;
                SetMainContainerHeight = sourceContainerIsEmpty;
            }
        }

        /// <summary>
        /// Backs MainContainerIsEmpty; its setter and MediaFoundationUsed copy it into
        /// SetMainContainerHeight.
        /// </summary>
        private bool sourceContainerIsEmpty = false;

        public bool MainContainerIsEmpty
        {
            get => sourceContainerIsEmpty;
            set
            {
                sourceContainerIsEmpty = value;
                SetMainContainerHeight = sourceContainerIsEmpty;
            }
        }

        /// <summary>
        /// Is this canvas empty?
        /// </summary>
        private bool studentContainerIsEmpty = false;
        
        /// <summary>
        /// Setting this also sets SetOverlayContainerHeight to the same value; no layout runs here.
        /// </summary>
        public bool OverlayContainerIsEmpty
        {
            get => studentContainerIsEmpty;
            set
            {
                studentContainerIsEmpty = value;
                SetOverlayContainerHeight = studentContainerIsEmpty;
            }
        }

        /// <summary>
        /// The setter is private, so only SetLayout and EndDrag change this preference.
        /// </summary>
        public bool ShowSourceOnMainWindow
        {
            get => _showSourceOnMainWindow;
            private set => _showSourceOnMainWindow = value;
        }

        public bool MainWindowContainsSource
        {
            get => _mainWindowContainsSource;
            // Rebinds the blank areas first, because MainContainer and OverlayContainer have just
            // swapped. It then re-lays out and puts the overlay above the main container with a
            // move cursor, since only the overlay can be dragged.
            private set
            {
                _mainWindowContainsSource = value;
                BindBlankAreas();
                UpdateCompositionLayout();
                Panel.SetZIndex(MainContainer, 0);
                Panel.SetZIndex(OverlayContainer, 2);
                MainContainer.Cursor = Cursors.Arrow;
                OverlayContainer.Cursor = Cursors.SizeAll;
            }
        }
        #endregion Public members

        public VideoCanvas2()
        {
            InitializeComponent();

            _layoutTimer = new System.Timers.Timer(100);
            _layoutTimer.AutoReset = false;
            _layoutTimer.Elapsed += layoutTimer_Elapsed;
        }

        /// <summary>
        /// Only the position and the preference change here. Which container is main stays as it is
        /// until Initialize, UpdateContainerVisibility or a drag applies the preference.
        /// </summary>
        internal void SetLayout(VideoOverlayPosition position, bool showSourceOnMainWindow)
        {
            OverlayPosition                      = position;
            ShowSourceOnMainWindow               = showSourceOnMainWindow;
            UpdateCompositionLayout();
        }

        /// <summary>
        /// Sets the visibility of the containers for the given media type
        /// </summary>
        public void Initialize(RecordingMetadata.RecordingMediaType mediaType)
        {
            // Media types not listed below leave both flags false, so both containers collapse and
            // MainWindowContainsSource keeps its value.
            bool sourceContainerIsRegular = false;
            bool studentContainerIsRegular = false;
            switch (mediaType)
            {
                case RecordingMetadata.RecordingMediaType.SingleVideo:
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio:
                    sourceContainerIsRegular = true;
                    // A video source without student video shows only the source, and student video
                    // over an audio source only the student. Video on both follows the preference.
                    MainWindowContainsSource = true;
                    break;
                case RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo:
                    studentContainerIsRegular = true;
                    MainWindowContainsSource = false;
                    break;
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo:
                    sourceContainerIsRegular = true;
                    studentContainerIsRegular = true;
                    // Setting MainWindowContainsSource already runs a layout; the one at the end
                    // repeats it after the visibility changes.
                    MainWindowContainsSource = ShowSourceOnMainWindow;
                    break;
            }
            SetContainerVisibility(sourceContainer, sourceContainerIsRegular);
            SetContainerVisibility(studentContainer, studentContainerIsRegular);
            UpdateCompositionLayout();
        }

        /// <summary>
        /// Example with video on both sides and the preference off: showing the student player
        /// makes student the main container and shows both, while hiding it moves source back to
        /// main and collapses the student overlay. With the preference on, source stays main and
        /// only the overlay is toggled.
        /// </summary>
        public void UpdateContainerVisibility(RecordingMetadata.RecordingMediaType mediaType, bool showingStudentPlayer)
        {
            switch (mediaType)
            {
                case RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo:
                    SetContainerVisibility(studentContainer, showingStudentPlayer);
                    break;

                case RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo:
                    if (showingStudentPlayer)
                    {
                        if (!ShowSourceOnMainWindow)
                            MainWindowContainsSource = false;
                        SetContainerVisibility(MainContainer, true);
                        SetContainerVisibility(OverlayContainer, true);
                    }
                    else
                    {
                        if (!ShowSourceOnMainWindow)
                            MainWindowContainsSource = true;
                        SetContainerVisibility(OverlayContainer, false);
                    }
                    break;

                default:
                    break;
            }
            UpdateCompositionLayout();
        }

        /// <summary>
        /// Acts only on a real change. Hiding passes an empty source to an IVideoPlayer child
        /// before collapsing, and Collapsed gives up the container's layout space.
        /// </summary>
        private void SetContainerVisibility(Decorator current, bool turnOn)
        {
            if (turnOn && current.Visibility != Visibility.Visible)
                current.Visibility = Visibility.Visible;
            else if (!turnOn && current.Visibility == Visibility.Visible)
            {
                if (current.Child is IVideoPlayer player)
                    player.SetSource("");
                current.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// This method keeps the portion of the screen behind the movable window blank
        /// </summary>
        private void BindBlankAreas()
        {
            // Rebuilt whenever the roles swap. Corner rectangles take the overlay's size and sit
            // at the main container's top and left offsets. The right and bottom corners reuse
            // those offsets as Canvas.Right and Canvas.Bottom, which match the main container's
            // far margins when it is centred; for example, with a canvas 1000 wide and main 800 at
            // Left 100, the right margin is also 100.
            Binding TopBinding = new Binding("(Canvas.Top)") { Source = MainContainer };
            Binding LeftBinding = new Binding("(Canvas.Left)") { Source = MainContainer };

            Binding XWidthBinding = new Binding("ActualWidth") { Source = MainContainer };
            Binding XHeightBinding = new Binding("ActualHeight") { Source = MainContainer };

            Binding YWidthBinding = new Binding("ActualWidth") { Source = OverlayContainer };
            Binding YHeightBinding = new Binding("ActualHeight") { Source = OverlayContainer };

            topLeftBlankArea.SetBinding(Canvas.TopProperty, TopBinding);
            topLeftBlankArea.SetBinding(Canvas.LeftProperty, LeftBinding);
            topLeftBlankArea.SetBinding(Rectangle.WidthProperty, YWidthBinding);
            topLeftBlankArea.SetBinding(Rectangle.HeightProperty, YHeightBinding);

            topRightBlankArea.SetBinding(Canvas.TopProperty, TopBinding);
            topRightBlankArea.SetBinding(Canvas.RightProperty, LeftBinding);
            topRightBlankArea.SetBinding(Rectangle.WidthProperty, YWidthBinding);
            topRightBlankArea.SetBinding(Rectangle.HeightProperty, YHeightBinding);

            bottomLeftBlankArea.SetBinding(Canvas.BottomProperty, TopBinding);
            bottomLeftBlankArea.SetBinding(Canvas.LeftProperty, LeftBinding);
            bottomLeftBlankArea.SetBinding(Rectangle.WidthProperty, YWidthBinding);
            bottomLeftBlankArea.SetBinding(Rectangle.HeightProperty, YHeightBinding);

            bottomRightBlankArea.SetBinding(Canvas.BottomProperty, TopBinding);
            bottomRightBlankArea.SetBinding(Canvas.RightProperty, LeftBinding);
            bottomRightBlankArea.SetBinding(Rectangle.WidthProperty, YWidthBinding);
            bottomRightBlankArea.SetBinding(Rectangle.HeightProperty, YHeightBinding);

            // The middle rectangle covers the whole main container and is the highlight for a drop
            // that swaps main and overlay.
            middleBlankArea.SetBinding(Canvas.TopProperty, TopBinding);
            middleBlankArea.SetBinding(Canvas.LeftProperty, LeftBinding);
            middleBlankArea.SetBinding(Rectangle.WidthProperty, XWidthBinding);
            middleBlankArea.SetBinding(Rectangle.HeightProperty, XHeightBinding);
        }

        private void sourceContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the overlay starts a drag. A press on the source records a position only when
            // source is the overlay, and the student handler does the reverse.
            _MouseDownPosition = (MainWindowContainsSource) ? null : (Point?)e.GetPosition(mainCanvas);
        }

        private void studentContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _MouseDownPosition = (MainWindowContainsSource) ? (Point?)e.GetPosition(mainCanvas) : null;
        }

        private void container_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // _CurrentMousePosition is set only once StartDrag has run, so a click below the drag
            // threshold ends without EndDrag; the pressed position is cleared either way.
            if (_CurrentMousePosition != null)
                EndDrag();
            _MouseDownPosition = null;
        }

        private void sourceContainer_MouseMove(object sender, MouseEventArgs e)
        {
            // A null press position means the press was on the main container or has already
            // ended.
            if (e.LeftButton == MouseButtonState.Pressed &&
                _MouseDownPosition != null)
                DragOverlay(e.GetPosition(mainCanvas));
        }

        private void studentContainer_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed &&
                _MouseDownPosition != null)
                DragOverlay(e.GetPosition(mainCanvas));
        }

        /// <summary>
        /// Starts the drag or moves the overlay container to the mouse position
        /// </summary>
        private void DragOverlay(Point point)
        {
            // The first phase waits for the system minimum drag distance on either axis. The move
            // that crosses it only starts the drag and does not move the overlay.
            if (_CurrentMousePosition == null)
            {
                if (Math.Abs(point.X - _MouseDownPosition.Value.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(point.Y - _MouseDownPosition.Value.Y) >= SystemParameters.MinimumVerticalDragDistance)
                    StartDrag();
            }
            else
            {
                // Offsets are measured from the anchor point fixed in StartDrag, not from the
                // previous move, and are added to the position at drag start. For right or bottom
                // anchoring the sign flips: with _DragStartRight 40, anchor X 500 and mouse X 530,
                // Canvas.Right becomes 10 before clamping.
                Decorator currentElement = OverlayContainer;
                switch (OverlayPosition)
                {
                    case VideoOverlayPosition.topleft:
                        Canvas.SetLeft(currentElement, ClampHorizontal(_DragStartLeft + point.X - _CurrentMousePosition.Value.X));
                        Canvas.SetTop(currentElement, ClampVertical(_DragStartTop + point.Y - _CurrentMousePosition.Value.Y));
                        break;
                    case VideoOverlayPosition.topright:
                    case VideoOverlayPosition.sidebyside:
                    case VideoOverlayPosition.middleright:
                        Canvas.SetRight(currentElement, ClampHorizontal(_DragStartRight + _CurrentMousePosition.Value.X - point.X));
                        Canvas.SetTop(currentElement, ClampVertical(_DragStartTop + point.Y - _CurrentMousePosition.Value.Y));
                        break;
                    case VideoOverlayPosition.bottomleft:
                        Canvas.SetLeft(currentElement, ClampHorizontal(_DragStartLeft + point.X - _CurrentMousePosition.Value.X));
                        Canvas.SetBottom(currentElement, ClampVertical(_DragStartBottom + _CurrentMousePosition.Value.Y - point.Y));
                        break;
                    case VideoOverlayPosition.bottomright:
                        Canvas.SetRight(currentElement, ClampHorizontal(_DragStartRight + _CurrentMousePosition.Value.X - point.X));
                        Canvas.SetBottom(currentElement, ClampVertical(_DragStartBottom + _CurrentMousePosition.Value.Y - point.Y));
                        break;
                }
                UpdateDropTarget();
            }
        }

        /// <summary>
        /// Keeps the anchored edge value between _LeftBoundry and _RightBoundry. If the overlay is
        /// wider than the main container, the range is inverted and the upper bound wins, since it
        /// is applied last.
        /// </summary>
        private double ClampHorizontal(double value)
        {
            if (value < _LeftBoundry)
                value = _LeftBoundry;
            if (value > _RightBoundry)
                value = _RightBoundry;
            return value;
        }

        /// <summary>
        /// Same as ClampHorizontal, using the top and bottom bounds.
        /// </summary>
        private double ClampVertical(double value)
        {
            if (value < _TopBoundry)
                value = _TopBoundry;
            if (value > _BottomBoundry)
                value = _BottomBoundry;
            return value;
        }

        private void StartDrag()
        {
            Decorator currentMain = MainContainer;
            Decorator currentElement = OverlayContainer;

            // Stays null except when leaving side by side. In that case the cursor is moved, and
            // that point becomes the anchor.
            Point? snapPoint = null;

            if (OverlayPosition == VideoOverlayPosition.sidebyside)
            {
                // Side by side has no corner to drag from, so the overlay is treated as middle
                // right. UpdateLayout forces a layout pass so ActualWidth and ActualHeight are
                // current before the centre is computed.
                OverlayPosition = VideoOverlayPosition.middleright;
                currentMain.UpdateLayout();
                currentElement.UpdateLayout();
                // The centre of the overlay in canvas coordinates, converted to screen pixels and
                // truncated to whole numbers for the WinForms cursor.
                double x = mainCanvas.ActualWidth - Canvas.GetRight(currentElement) - currentElement.ActualWidth / 2;
                double y = Canvas.GetTop(currentElement) + currentElement.ActualHeight / 2;
                snapPoint = new Point(x, y);

                var screenPoint = mainCanvas.PointToScreen(snapPoint.Value);
                System.Windows.Forms.Cursor.Position = new System.Drawing.Point((int)screenPoint.X, (int)screenPoint.Y);
            }

            // Order matters: CalculateBoundaries reads the drag start from the overlay's current
            // place. Setting the anchor marks the drag as started, which sends later moves into
            // DragOverlay's second phase.
            ShowBlankAreas(true);
            CalculateBoundaries();
            _CurrentMousePosition = snapPoint ?? _MouseDownPosition;
            _overlayPosition = OverlayPosition;

            // Capture keeps moves and the release coming to this control when the pointer leaves
            // the overlay.
            currentElement.CaptureMouse();
        }

        private void EndDrag()
        {
            // Clearing the anchor returns DragOverlay to its threshold phase for the next press.
            OverlayContainer.ReleaseMouseCapture();
            _CurrentMousePosition = null;
            ShowBlankAreas(false);

            // Maps the last sector to a layout. For example, a top-left overlay dropped in the
            // right sector with the preference off keeps topleft, and the layout call below snaps
            // it back.
            switch (_overlayPosition)
            {
                case VideoOverlayPosition.topleft:
                case VideoOverlayPosition.topright:
                case VideoOverlayPosition.bottomright:
                case VideoOverlayPosition.bottomleft:
                    OverlayPosition = _overlayPosition;
                    break;

                // Dropping on the middle swaps main and overlay by toggling the preference; a
                // middle-right overlay is moved to top right first.
                case VideoOverlayPosition.full:
                    if (OverlayPosition == VideoOverlayPosition.middleright)
                        OverlayPosition = VideoOverlayPosition.topright;
                    ShowSourceOnMainWindow = !ShowSourceOnMainWindow;
                    MainWindowContainsSource = ShowSourceOnMainWindow;
                    break;

                // Left with student on main switches to side by side with source on main. Left
                // with source already on main restores side by side only for a middle-right
                // overlay.
                case VideoOverlayPosition.left:
                    if (!ShowSourceOnMainWindow)          // switch to the side by side view
                    {
                        OverlayPosition = VideoOverlayPosition.sidebyside;
                        ShowSourceOnMainWindow = true;
                        MainWindowContainsSource = ShowSourceOnMainWindow;
                    }
                    else if (OverlayPosition == VideoOverlayPosition.middleright) // put source back to left side
                        OverlayPosition = VideoOverlayPosition.sidebyside;
                    break;

                // Middle right is also the target when the release follows leaving side by side
                // with no further move; with source on main, both cases return to side by side.
                case VideoOverlayPosition.right:
                case VideoOverlayPosition.middleright:
                    if (ShowSourceOnMainWindow)            // switch to the side by side view
                        OverlayPosition = VideoOverlayPosition.sidebyside;
                    break;
            }
            // Places the overlay by its final position, which also undoes the free drag offsets
            // when the position did not change.
            UpdateCompositionLayout();
        }

        /// <summary>
        /// Must run while the overlay is still at its pre-drag place, because the drag start values
        /// are read from it.
        /// </summary>
        private void CalculateBoundaries()
        {
            Decorator currentMain = MainContainer;
            Decorator currentElement = OverlayContainer;
            switch (OverlayPosition)
            {
                case VideoOverlayPosition.topleft:
                    _DragStartTop = Canvas.GetTop(currentElement);
                    _DragStartLeft = Canvas.GetLeft(currentElement);
                    break;
                case VideoOverlayPosition.topright:
                case VideoOverlayPosition.sidebyside:
                case VideoOverlayPosition.middleright:
                    _DragStartTop = Canvas.GetTop(currentElement);
                    _DragStartRight = Canvas.GetRight(currentElement);
                    break;
                case VideoOverlayPosition.bottomleft:
                    _DragStartBottom = Canvas.GetBottom(currentElement);
                    _DragStartLeft = Canvas.GetLeft(currentElement);
                    break;
                case VideoOverlayPosition.bottomright:
                    _DragStartBottom = Canvas.GetBottom(currentElement);
                    _DragStartRight = Canvas.GetRight(currentElement);
                    break;
            }

            // The limits keep the overlay inside the main container: each far limit is the main
            // size minus the overlay size.
            _LeftBoundry = Canvas.GetLeft(currentMain);
            _RightBoundry = _LeftBoundry + currentMain.ActualWidth - currentElement.ActualWidth;

            _TopBoundry = Canvas.GetTop(currentMain);
            _BottomBoundry = _TopBoundry + currentMain.ActualHeight - currentElement.ActualHeight;

            // The sectors are the outer quarters of the main container. Example: main at Left 100,
            // width 800, Top 0, height 600 gives edges at 300 and 700 horizontally and at 150 and
            // 450 vertically.
            _LeftSectorEdge = Canvas.GetLeft(currentMain) + currentMain.ActualWidth * 0.25;
            _RightSectorEdge = Canvas.GetLeft(currentMain) + currentMain.ActualWidth * 0.75;
            _TopSectorEdge = Canvas.GetTop(currentMain) + currentMain.ActualHeight * 0.25;
            _BottomSectorEdge = Canvas.GetTop(currentMain) + currentMain.ActualHeight * 0.75;
        }

        private void ShowBlankAreas(bool enabled)
        {
            // Collapses all seven rectangles at drag start and end; during a drag,
            // UpdateDropTarget switches them between Visible and Hidden.
            var visible = (enabled) ? Visibility.Visible : Visibility.Collapsed;
            topLeftBlankArea.Visibility = visible;
            topRightBlankArea.Visibility = visible;
            bottomLeftBlankArea.Visibility = visible;
            bottomRightBlankArea.Visibility = visible;
            rightBlankArea.Visibility = visible;
            middleBlankArea.Visibility = visible;
            leftBlankArea.Visibility = visible;
        }

        /// <summary>
        /// The quarter and three-quarter lines of the main container, set by CalculateBoundaries
        /// and compared in UpdateDropTarget.
        /// </summary>
        double _LeftSectorEdge = -1;
        double _RightSectorEdge = -1;
        double _TopSectorEdge = -1;
        double _BottomSectorEdge = -1;

        /// <summary>
        /// Left sectors are tested before right ones, so a wide overlay past both edges counts as
        /// left, and a corner needs both of its edges crossed. Example with edges 300/700 and
        /// 150/450: left 250, top 100 gives topleft; left 250, top 200, bottom 400 gives left; left
        /// 350, right 650, top 200, bottom 400 gives full.
        /// </summary>
        private void UpdateDropTarget()
        {
            // Rebuilds the overlay rectangle in canvas coordinates from whichever edges are
            // anchored; right and bottom come from the canvas size minus Canvas.Right or
            // Canvas.Bottom.
            double top = 0;
            double bottom = 0;
            double left = 0;
            double right = 0;
            Decorator currentElement = OverlayContainer;
            switch (OverlayPosition)
            {
                case VideoOverlayPosition.topleft:
                    left = Canvas.GetLeft(currentElement);
                    right = left + currentElement.ActualWidth;
                    top = Canvas.GetTop(currentElement);
                    bottom = top + currentElement.ActualHeight;
                    break;
                case VideoOverlayPosition.topright:
                case VideoOverlayPosition.sidebyside:
                case VideoOverlayPosition.middleright:
                    right = mainCanvas.ActualWidth - Canvas.GetRight(currentElement);
                    left = right - currentElement.ActualWidth;
                    top = Canvas.GetTop(currentElement);
                    bottom = top + currentElement.ActualHeight;
                    break;
                case VideoOverlayPosition.bottomleft:
                    left = Canvas.GetLeft(currentElement);
                    right = left + currentElement.ActualWidth;
                    bottom = mainCanvas.ActualHeight - Canvas.GetBottom(currentElement);
                    top = bottom - currentElement.ActualHeight;
                    break;
                case VideoOverlayPosition.bottomright:
                    right = mainCanvas.ActualWidth - Canvas.GetRight(currentElement);
                    left = right - currentElement.ActualWidth;
                    bottom = mainCanvas.ActualHeight - Canvas.GetBottom(currentElement);
                    top = bottom - currentElement.ActualHeight;
                    break;
            }

            // Sector calculation
            if (left < _LeftSectorEdge && top < _TopSectorEdge)
                _overlayPosition = VideoOverlayPosition.topleft;
            else if (left < _LeftSectorEdge && bottom > _BottomSectorEdge)
                _overlayPosition = VideoOverlayPosition.bottomleft;
            else if (left < _LeftSectorEdge)
                _overlayPosition = VideoOverlayPosition.left;
            else if (right > _RightSectorEdge && top < _TopSectorEdge)
                _overlayPosition = VideoOverlayPosition.topright;
            else if (right > _RightSectorEdge && bottom > _BottomSectorEdge)
                _overlayPosition = VideoOverlayPosition.bottomright;
            else if (right > _RightSectorEdge)
                _overlayPosition = VideoOverlayPosition.right;
            else
                _overlayPosition = VideoOverlayPosition.full;

            // Highlights only the rectangle for the chosen sector. The left strip needs the
            // preference off and the right strip needs it on, the same conditions EndDrag tests
            // before switching to side by side from those sectors.
            topLeftBlankArea.Visibility     = (_overlayPosition == VideoOverlayPosition.topleft) ? Visibility.Visible : Visibility.Hidden;
            topRightBlankArea.Visibility    = (_overlayPosition == VideoOverlayPosition.topright) ? Visibility.Visible : Visibility.Hidden;
            bottomLeftBlankArea.Visibility  = (_overlayPosition == VideoOverlayPosition.bottomleft) ? Visibility.Visible : Visibility.Hidden;
            bottomRightBlankArea.Visibility = (_overlayPosition == VideoOverlayPosition.bottomright) ? Visibility.Visible : Visibility.Hidden;
            middleBlankArea.Visibility      = (_overlayPosition == VideoOverlayPosition.full) ? Visibility.Visible : Visibility.Hidden;
            leftBlankArea.Visibility        = ((_overlayPosition == VideoOverlayPosition.left) && (!ShowSourceOnMainWindow)) ? Visibility.Visible : Visibility.Hidden;
            rightBlankArea.Visibility       = ((_overlayPosition == VideoOverlayPosition.right) && (ShowSourceOnMainWindow)) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Canvas size changes re-centre and resize both containers.
        /// </summary>
        private void mainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCompositionLayout();
        }

        /// <summary>
        /// Updates the layout of the main and overlay containers
        /// </summary>
        public void UpdateCompositionLayout()
        {
            // Main goes first because the overlay reads the main container's Canvas.Top and
            // Canvas.Left, which are set immediately. Its ActualWidth and ActualHeight only change
            // after a layout pass, so the containers' SizeChanged handlers run this again with the
            // new sizes.
            UpdateMainContainerLayout();
            UpdateOverlayContainerLayout();
        }

        /// <summary>
        /// Called when the layout timer elapses
        /// </summary>
        private void layoutTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            doUpdateCompositionLayout();
        }

        /// <summary>
        /// Updates the composition layout via the dispatcher
        /// </summary>
        private void doUpdateCompositionLayout()
        {
            // Invoke blocks the timer thread until the layout has run on the UI thread, where the
            // WPF elements must be touched.
            Dispatcher.Invoke(ApplyCompositionLayout);
        }

        /// <summary>
        /// The same two steps, in the same order, as UpdateCompositionLayout.
        /// </summary>
        private void ApplyCompositionLayout()
        {
            UpdateMainContainerLayout();
            UpdateOverlayContainerLayout();
        }

        /// <summary>
        /// makes sure the aspect ratio of the videopictures is always maintained
        /// </summary>
        private void UpdateMainContainerLayout()
        {
            // Side by side counts only while the overlay is visible; otherwise the main container
            // is laid out alone.
            bool sideBySide = OverlayPosition == VideoOverlayPosition.sidebyside && OverlayContainer.Visibility == Visibility.Visible;
            double currentCanvasHeight = mainCanvas.ActualHeight;
            double currentCanvasWidth = mainCanvas.ActualWidth;
            double currentContainerHeight = MainContainer.ActualHeight;
            double currentContainerWidth = MainContainer.ActualWidth;
            // A pair is two equal widths plus a 10-pixel gap.
            double currentCombinedContainerWidth = sideBySide ? currentContainerWidth * 2 + 10 : currentContainerWidth ;  // width of sideBySide videoplayer container
            
            // Centres on the canvas, falling back to 0 when the container is larger or not yet
            // measured. Example: canvas 1000 wide with side-by-side containers 400 wide gives a
            // pair of 810 and a Left of 95.
            MainContainer.SetValue(Canvas.TopProperty, (currentCanvasHeight > currentContainerHeight && currentContainerHeight > 0) ? (currentCanvasHeight - currentContainerHeight) / 2 : 0.0);
            MainContainer.SetValue(Canvas.LeftProperty, (mainCanvas.ActualWidth > currentCombinedContainerWidth && currentCombinedContainerWidth > 0) ? (mainCanvas.ActualWidth - currentCombinedContainerWidth) / 2 : 0.0);

            // Sizing waits until the canvas and the container both have real sizes. Without
            // SetMainContainerHeight, the height follows the measured-ratio comparison: it is
            // cleared when the width was pinned, and set to the canvas height otherwise.
            if (currentCanvasWidth > 0.0 && currentCanvasHeight > 0.0 && currentContainerWidth > 0.0 && currentContainerHeight > 0.0)
            {
                double canvasAspectRatio = currentCanvasWidth / currentCanvasHeight;
                double mainContainerAspectratio = sideBySide ? (currentContainerWidth * 2 + 10) / currentContainerHeight : (currentContainerWidth / currentContainerHeight);

                // A canvas narrower in shape than the container pins the width to the canvas
                // width, or to half the canvas less 5 for a pair, so that 2 × (W/2 − 5) + 10
                // equals W. Example: canvas 1000x500 and pair 810x300 give 2.7 > 2, so Width is
                // 495; otherwise the width is cleared.
                if (canvasAspectRatio < mainContainerAspectratio)
                    MainContainer.Width = sideBySide ? (currentCanvasWidth / 2) - 5 : currentCanvasWidth;
                else
                    MainContainer.ClearValue(WidthProperty);

                // check the maincanvas height and make sure it ill not exceed canvaswidth/(answidth/ansheight)

                if (SetMainContainerHeight)
                {
                    // The recorder ratio doubles for a pair. Example: a canvas of 800x800 with
                    // ratio 1.333333 gives 1 ≤ 1.333333, so Height is 800 / 1.333333 + 10, about
                    // 610; a wider canvas gets its full height.
                    mainContainerAspectratio = RecorderAspectRatio * (sideBySide ? 2 : 1);
                    MainContainer.Height = (canvasAspectRatio <= mainContainerAspectratio) ? currentCanvasWidth / mainContainerAspectratio + 10 : currentCanvasHeight;
                }
                else if (canvasAspectRatio < mainContainerAspectratio)
                    MainContainer.ClearValue(HeightProperty);
                else
                    MainContainer.Height = currentCanvasHeight;
            }
        }

        private void UpdateOverlayContainerLayout()
        {
            // -1 marks an edge or width as not set; any other value, 0 included, is applied below.
            double top = -1;
            double bottom = -1;
            double left = -1;
            double right = -1;
            double width = -1;
            bool sideBySide = OverlayPosition == VideoOverlayPosition.sidebyside && OverlayContainer.Visibility == Visibility.Visible;

            double mainContainerTop = (double)MainContainer.GetValue(Canvas.TopProperty);
            double mainContainerLeft = (double)MainContainer.GetValue(Canvas.LeftProperty);
            double mainContainerActualHeight = MainContainer.ActualHeight;
            double mainContainerActualWidth = MainContainer.ActualWidth;
            double overlayContainerActualHeight = OverlayContainer.ActualHeight;
            double overlayContainerActualWidth = OverlayContainer.ActualWidth;
            double canvasActualHeight = mainCanvas.ActualHeight;
            double canvasActualWidth = mainCanvas.ActualWidth;

            // Corners sit 15 pixels inside the main container at a third of its width. Right and
            // bottom offsets reuse the main container's Left and Top, which equal its far margins
            // when it is centred. Positions not listed, such as full, leave every edge and the
            // width unset.
            switch (OverlayPosition)
            {
                case VideoOverlayPosition.topright:
                    top = mainContainerTop + 15;
                    right = mainContainerLeft + 15;
                    width = mainContainerActualWidth / 3;
                    break;
                case VideoOverlayPosition.topleft:
                    top = mainContainerTop + 15;
                    left = mainContainerLeft + 15;
                    width = mainContainerActualWidth / 3;
                    break;
                case VideoOverlayPosition.middleright:
                    // Centres the overlay vertically on the main container.
                    top = mainContainerTop + (mainContainerActualHeight - overlayContainerActualHeight) / 2;
                    right = mainContainerLeft + 15;
                    width = mainContainerActualWidth / 3;
                    break;
                case VideoOverlayPosition.bottomleft:
                    bottom = mainContainerTop + 15;
                    left = mainContainerLeft + 15;
                    width = mainContainerActualWidth / 3;
                    break;
                case VideoOverlayPosition.bottomright:
                    bottom = mainContainerTop + 15;
                    right = mainContainerLeft + 15;
                    width = mainContainerActualWidth / 3;
                    break;
                case VideoOverlayPosition.sidebyside:
                    // Places the overlay at the right end of the pair, so its right margin equals
                    // the main container's left margin; for example, canvas 1000 and overlay 400
                    // give 95. The width is copied from the main container so both halves match.
                    double overlayWidth = overlayContainerActualWidth * 2 + 10;
                    top = (canvasActualHeight > overlayContainerActualHeight) ? (canvasActualHeight - overlayContainerActualHeight) / 2 : 0.0;
                    right = (canvasActualWidth > overlayWidth) ? (canvasActualWidth - overlayWidth) / 2 : 0.0;
                    width = mainContainerActualWidth;
                    break;
            }

            // UnsetValue removes an edge's local value, so an overlay moved from a left to a right
            // position loses its old Canvas.Left.
            OverlayContainer.SetValue(Canvas.TopProperty, (top > -1) ? (object)top : DependencyProperty.UnsetValue);
            OverlayContainer.SetValue(Canvas.BottomProperty, (bottom > -1) ? (object)bottom : DependencyProperty.UnsetValue);
            OverlayContainer.SetValue(Canvas.LeftProperty, (left > -1) ? (object)left : DependencyProperty.UnsetValue);
            OverlayContainer.SetValue(Canvas.RightProperty, (right > -1) ? (object)right : DependencyProperty.UnsetValue);

            // Example: an actual width of 200 and ratio 1.333333 give a height of (200 + 10) /
            // 1.333333, about 157.5, and the width is cleared. Otherwise a positive width is set
            // and the height cleared; with neither, nothing changes.
            if (SetOverlayContainerHeight &&
                RecorderAspectRatio > 0 &&
                overlayContainerActualWidth > 0)
            {
                OverlayContainer.SetValue(HeightProperty, (overlayContainerActualWidth + 10) / RecorderAspectRatio);
                OverlayContainer.ClearValue(WidthProperty);
            }
            else if (width > 0)
            {
                OverlayContainer.SetValue(WidthProperty, width);
                OverlayContainer.ClearValue(HeightProperty);
            }
        }

        /// <summary>
        /// Re-running the layout on container size changes lets the overlay pick up the main
        /// container's new ActualWidth after a layout pass.
        /// </summary>
        private void sourceContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCompositionLayout();
        }

        private void studentContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCompositionLayout();
        }


    }
}
