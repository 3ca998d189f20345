/*
 * Lays out two video containers on a canvas, one filling the main area and the other floating over
 * it, and lets the user drag the floating one to a corner, to a side, or onto the centre to swap
 * the two. MainWindowContainsSource decides which container has which role, and every assignment
 * to it rebuilds the data bindings that size and place both containers. A drag runs in a fixed
 * order: MouseDown records a start point, and the first MouseMove past the system drag threshold
 * calls StartDrag. StartDrag freezes the bound geometry into local values, stores the clamp and
 * trigger limits, and captures the mouse. Each later move shifts the overlay and re-evaluates the
 * drop target. MouseUp then calls EndDrag, which applies the chosen layout and restores the
 * overlay bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Lantalix.Media
{
    /// <summary>
    /// Interaction logic for VideoCanvas.xaml
    /// </summary>
    public partial class VideoCanvas : UserControl
    {
        #region Mouse position properties

        /// <summary>
        /// Mouse-down point in LayoutRoot coordinates. It is set only when the press lands on the
        /// container that currently holds the overlay role, so pressing the main video never starts
        /// a drag.
        /// </summary>
        private Point? _dragStart = null;
        /// <summary>
        /// Reference point for drag deltas once the drag threshold has been passed. A non-null
        /// value means a drag is in progress. It is normally the mouse-down point, or the overlay
        /// centre when a side-by-side layout was snapped out.
        /// </summary>
        private Point? _dragTrigger;
        
        #endregion
        
        #region Boundary properties

        /// <summary>
        /// Clamp range for the overlay's anchored offsets during a drag. The range is taken from
        /// the main container's left/top and its size minus the overlay's size, and the same range
        /// is applied to Left and Right (and to Top and Bottom) offsets alike.
        /// </summary>
        private double _minVertical;
        private double _maxVertical;
        private double _minHorizontal;
        private double _maxHorizontal;
        
        /// <summary>
        /// Quarter and three-quarter lines of the main container in LayoutRoot coordinates.
        /// UpdateTriggerZone compares the overlay's edges against these to choose a drop target.
        /// </summary>
        private double _triggerZoneLeftX;
        private double _triggerZoneRightX;
        private double _triggerZoneTopY;
        private double _triggerZoneBottomY;

        /// <summary>
        /// Overlay Canvas offsets captured at drag start. Only the pair matching the current anchor
        /// (for example Right and Top for topright) is refreshed, so the other pair may hold values
        /// from an earlier drag.
        /// </summary>
        private double _overlayContainerLeftOffset;
        private double _overlayContainerRightOffset;
        private double _overlayContainerTopOffset;
        private double _overlayContainerBottomOffset;
        
        #endregion
        
        #region topOverlay Properties

        /// <summary>
        /// Drop target chosen while dragging. It is applied to OverlayPosition only in
        /// EndDrag.
        /// </summary>
        private VideoOverlayPosition _targetOverlayPosition;
        
        #endregion
        
        #region Attached properties

        /// <summary>
        /// These are registered as attached properties but read and written through the instance
        /// wrappers below. The layout multi-bindings watch them with Source = this, so changing one
        /// re-runs the converters.
        /// </summary>
        public static readonly DependencyProperty OverlayPositionProperty =
            DependencyProperty.RegisterAttached("OverlayPosition", typeof(VideoOverlayPosition), typeof(VideoCanvas));
        public static readonly DependencyProperty SetMainContainerHeightProperty =
            DependencyProperty.RegisterAttached("SetMainContainerHeight", typeof(bool), typeof(VideoCanvas));
        public static readonly DependencyProperty SetOverlayContainerHeightProperty =
            DependencyProperty.RegisterAttached("SetOverlayContainerHeight", typeof(bool), typeof(VideoCanvas));
        public static readonly DependencyProperty RecorderAspectRatioProperty =
            DependencyProperty.RegisterAttached("RecorderAspectRatio", typeof(double), typeof(VideoCanvas), new PropertyMetadata(1.333333));
        

        public VideoOverlayPosition OverlayPosition
        {
            get { return (VideoOverlayPosition)GetValue(OverlayPositionProperty); }
            set { SetValue(OverlayPositionProperty, value); }
        }

        public bool SetMainContainerHeight
        {
            get { return (bool)GetValue(SetMainContainerHeightProperty); }
            set { SetValue(SetMainContainerHeightProperty, value); }
        }

        public bool SetOverlayContainerHeight
        {
            get { return (bool)GetValue(SetOverlayContainerHeightProperty); }
            set { SetValue(SetOverlayContainerHeightProperty, value); }
        }

        public double RecorderAspectRatio
        {
            get { return (double)GetValue(RecorderAspectRatioProperty); }
            set { SetValue(RecorderAspectRatioProperty, value); }
        }

        #endregion



        /// <summary>
        /// Plays source recording
        /// </summary>
        public Decorator SourceContainer => sourceContainer;
        /// <summary>
        /// plays Student Recording
        /// </summary>
        public Decorator StudentContainer => studentContainer;
        
        /// <summary>
        /// The role is recomputed from MainWindowContainsSource on every access. Code that must act
        /// on the container in its old role has to read it before the flag changes.
        /// </summary>
        public Decorator MainContainer => MainWindowContainsSource ? sourceContainer : studentContainer;
        
        public Decorator OverlayContainer => MainWindowContainsSource ? studentContainer : sourceContainer;

        private bool _mediaFoundationUsed;

        /// <summary>
        /// Setting this recomputes both height flags. Each flag is true when its role's container
        /// is empty or Media Foundation is in use, and the flags feed MainHeightConverter and
        /// OverlayHeightConverter as their last input.
        /// </summary>
        public bool MediaFoundationUsed
        {
            get { return _mediaFoundationUsed; }
            set
            {
                _mediaFoundationUsed = value;
                SetOverlayContainerHeight = _overlayContainerIsEmpty || _mediaFoundationUsed;
                SetMainContainerHeight = _mainContainerIsEmpty || _mediaFoundationUsed;
            }
        }

        private bool _mainContainerIsEmpty;
        /// <summary>
        /// These flags describe the main and overlay roles, not the source and student containers,
        /// so after a role swap the caller must refresh them for the new occupants.
        /// </summary>
        public bool MainContainerIsEmpty
        {
            get { return _mainContainerIsEmpty; }
            set
            {
                _mainContainerIsEmpty = value;
                SetMainContainerHeight = _mainContainerIsEmpty || _mediaFoundationUsed;
            }
        }

        private bool _overlayContainerIsEmpty;
        public bool OverlayContainerIsEmpty
        {
            get { return _overlayContainerIsEmpty; }
            set
            {
                _overlayContainerIsEmpty = value;
                SetOverlayContainerHeight = _overlayContainerIsEmpty || _mediaFoundationUsed;
            }
        }

        private bool _showSourceOnMainWindow;

        /// <summary>
        /// The user's preferred arrangement for recordings that have two videos.
        /// MainWindowContainsSource is the arrangement actually shown, which single-video media
        /// types and UpdateContainerVisibility can override.
        /// </summary>
        public bool ShowSourceOnMainWindow
        {
            get { return _showSourceOnMainWindow; }
            private set { _showSourceOnMainWindow = value; }
        }
        
        private bool _mainWindowContainsSource;
        
        /// <summary>
        /// Every assignment tears down and rebuilds the role bindings, even when the value does not
        /// change.
        /// </summary>
        public bool MainWindowContainsSource
        {
            get { return _mainWindowContainsSource; }
            private set
            {
                // These two calls must come before the flag changes: they read MainContainer and
                // OverlayContainer and so act on the containers in their outgoing roles. The main
                // container loses its layout bindings, and the overlay is pinned at its current
                // on-screen geometry.
                RemoveMainContainerBindings();
                FreezeOverlayPosition();
                _mainWindowContainsSource = value;
                // With the new roles in place, the new main container gets the layout bindings,
                // the new overlay gets the overlay bindings, and the drop targets are rebound to
                // the new sizes.
                SetLayoutBindings();
                SetOverlayContainerBindings();
                SetDropTargetBindings();
            
                // The overlay is drawn above the main video and shows a move cursor to signal that
                // it can be dragged.
                Panel.SetZIndex(MainContainer, 0);
                Panel.SetZIndex(OverlayContainer, 2);
                MainContainer.Cursor = Cursors.Arrow;
                OverlayContainer.Cursor = Cursors.SizeAll;
            }
        }

        public VideoCanvas()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only stores values. The OverlayPosition change reaches the layout through the existing
        /// bindings, while ShowSourceOnMainWindow is read later by Initialize,
        /// UpdateContainerVisibility and EndDrag, so call this before Initialize for the preference
        /// to count.
        /// </summary>
        internal void SetLayout(VideoOverlayPosition position, bool showSourceOnMainWindow)
        {
            OverlayPosition = position;
            ShowSourceOnMainWindow = showSourceOnMainWindow;
        }

        /// <summary>
        /// Chooses which containers are visible and which one is main for the given media type. A
        /// media type not listed leaves both flags false, so both containers are collapsed and the
        /// main role stays as it was.
        /// </summary>
        public void Initialize( RecordingMetadata.RecordingMediaType mediaType)
        {
            bool showSourcePlayer = false;
            bool showStudentPlayer = false;

            switch (mediaType)
            {
                // With only the source carrying video, the source always takes the main role
                // whatever the saved preference is.
                case RecordingMetadata.RecordingMediaType.SingleVideo:
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentAudio:
                    showSourcePlayer = true;
                    MainWindowContainsSource = true;
                    break;
                
                case RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo:
                    showStudentPlayer = true;
                    MainWindowContainsSource = false;
                    break;
                
                // Only here does the user's preference decide the roles, because both containers
                // show video.
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo:
                    showSourcePlayer = true;
                    showStudentPlayer = true;
                    MainWindowContainsSource = ShowSourceOnMainWindow;
                    break;
            }
            
            // Visibility is applied after the role assignment, so the bindings already point at
            // the right containers when they appear.
            SetContainerVisibility(SourceContainer, showSourcePlayer);
            SetContainerVisibility(StudentContainer, showStudentPlayer);
        }

        /// <summary>
        /// Shows or hides the student video while playback switches between source-only and both
        /// players.
        /// </summary>
        public void UpdateContainerVisibility(RecordingMetadata.RecordingMediaType mediaType, bool showingStudentPlayer)
        {
            switch (mediaType)
            {
                case RecordingMetadata.RecordingMediaType.SourceVideoStudentVideo:
                    if (showingStudentPlayer)
                    {
                        // For two videos, showing the student makes the student main unless the
                        // user pinned the source to main. Both roles are then made visible.
                        if (!ShowSourceOnMainWindow)
                        {
                            MainWindowContainsSource = false;
                        }

                        SetContainerVisibility(MainContainer, true);
                        SetContainerVisibility(OverlayContainer, true);
                    }
                    else
                    {
                        // Hiding the student first restores the source to the main role when it is
                        // not pinned. Either way the overlay role then holds the student
                        // container, so collapsing the overlay always hides the student.
                        if (!ShowSourceOnMainWindow)
                        {
                            MainWindowContainsSource = true;
                        }

                        SetContainerVisibility(OverlayContainer, false);
                    }
                    break;
                
                // With a student video and source audio, only the student container toggles. The
                // other media types need no change here.
                case RecordingMetadata.RecordingMediaType.SourceAudioStudentVideo:
                    SetContainerVisibility(StudentContainer, showingStudentPlayer);
                    break;
                
                default:
                    break;
            }
        }

        /// <summary>
        /// Changes visibility only when it actually differs, so repeated calls do nothing extra.
        /// </summary>
        private void SetContainerVisibility(Decorator container, bool showWindow)
        {
            if (showWindow)
            {
                if (container.Visibility != Visibility.Visible)
                {
                    container.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // The player's source is reset only on a visible-to-collapsed transition. An
                // already collapsed container, or a child that is not an IVideoPlayer, is left
                // untouched.
                if (container.Visibility == Visibility.Visible)
                {
                    if (container.Child is IVideoPlayer player)
                    {
                        player.SetSource("");
                    }

                    container.Visibility = Visibility.Collapsed;
                }
            }
        }
        
        /// <summary>
        /// Binds the main container's Canvas.Top, Canvas.Left, Width and Height to multi-bindings.
        /// Their inputs are the LayoutRoot size, the main container's own actual size, the
        /// overlay's actual height, the overlay position, the aspect ratio and the height flag, and
        /// any change among them re-runs the matching converter.
        /// </summary>
        private void SetLayoutBindings()
        {
            Binding containerLeftWidthBinding = new Binding("ActualWidth") { Source = LayoutRoot };
            Binding containerTopHeightBinding = new Binding("ActualHeight") { Source = LayoutRoot };

            Binding mainContainerSourceWidthBinding = new Binding("ActualWidth") { Source = MainContainer };
            Binding mainContainerSourceHeightBinding = new Binding("ActualHeight") { Source = MainContainer };

            Binding overlayContainerSourceHeightBinding = new Binding("ActualHeight") { Source = OverlayContainer };

            Binding overlayPositionBinding = new Binding(nameof(OverlayPosition)) { Source = this };
            Binding recorderAspectRatioBinding = new Binding(nameof(RecorderAspectRatio)) { Source = this };
            Binding setMainContainerHeightBinding = new Binding(nameof(SetMainContainerHeight)) { Source = this };
            
            MultiBinding mainContainerSourceTopBinding = new MultiBinding() { Converter = new MainTopConverter() };
            mainContainerSourceTopBinding.Bindings.Add(containerTopHeightBinding);
            mainContainerSourceTopBinding.Bindings.Add(mainContainerSourceHeightBinding);
            // Top depends only on the root height and the main container's own height.
            MainContainer.SetBinding(Canvas.TopProperty, mainContainerSourceTopBinding);
            
            MultiBinding mainContainerSourceLeftBinding = new MultiBinding() { Converter = new MainLeftConverter() };
            mainContainerSourceLeftBinding.Bindings.Add(containerLeftWidthBinding);
            mainContainerSourceLeftBinding.Bindings.Add(mainContainerSourceWidthBinding);
            mainContainerSourceLeftBinding.Bindings.Add(overlayContainerSourceHeightBinding);
            mainContainerSourceLeftBinding.Bindings.Add(overlayPositionBinding);
            // Left also takes the overlay height and position, so switching layouts such as
            // sidebyside can move the main video horizontally.
            MainContainer.SetBinding(Canvas.LeftProperty, mainContainerSourceLeftBinding);
            
            MultiBinding mainContainerSourceWidthMultiBinding = new MultiBinding() { Converter = new MainWidthConverter() };
            mainContainerSourceWidthMultiBinding.Bindings.Add(containerLeftWidthBinding);
            mainContainerSourceWidthMultiBinding.Bindings.Add(containerTopHeightBinding);
            mainContainerSourceWidthMultiBinding.Bindings.Add(mainContainerSourceWidthBinding);
            mainContainerSourceWidthMultiBinding.Bindings.Add(mainContainerSourceHeightBinding);
            mainContainerSourceWidthMultiBinding.Bindings.Add(overlayContainerSourceHeightBinding);
            mainContainerSourceWidthMultiBinding.Bindings.Add(overlayPositionBinding);
            MainContainer.SetBinding(WidthProperty, mainContainerSourceWidthMultiBinding);
            
            MultiBinding mainContainerSourceHeightMultiBinding = new MultiBinding() { Converter = new MainHeightConverter() };
            mainContainerSourceHeightMultiBinding.Bindings.Add(containerLeftWidthBinding);
            mainContainerSourceHeightMultiBinding.Bindings.Add(containerTopHeightBinding);
            mainContainerSourceHeightMultiBinding.Bindings.Add(mainContainerSourceWidthBinding);
            mainContainerSourceHeightMultiBinding.Bindings.Add(mainContainerSourceHeightBinding);
            mainContainerSourceHeightMultiBinding.Bindings.Add(overlayContainerSourceHeightBinding);
            mainContainerSourceHeightMultiBinding.Bindings.Add(overlayPositionBinding);
            mainContainerSourceHeightMultiBinding.Bindings.Add(recorderAspectRatioBinding);
            mainContainerSourceHeightMultiBinding.Bindings.Add(setMainContainerHeightBinding);
            // Height is the only value that receives RecorderAspectRatio and
            // SetMainContainerHeight, appended as the last two converter inputs.
            MainContainer.SetBinding(HeightProperty, mainContainerSourceHeightMultiBinding);
        }
        
        /// <summary>
        /// Binds all six overlay geometry properties. Top/Bottom and Left/Right are each bound, so
        /// the converters must decide which side anchors the overlay for each position. This is
        /// also how EndDrag hands the overlay back to automatic layout after a drag froze it.
        /// </summary>
        private void SetOverlayContainerBindings()
        {
            Binding overlayPositionBinding = new Binding(nameof(OverlayPosition)) { Source = this };

            Binding mainContainerTopBinding = new Binding("ActualHeight") { Source = MainContainer };
            Binding mainContainerLeftBinding = new Binding("ActualWidth") { Source = MainContainer };
            Binding mainContainerSourceWidthBinding = new Binding("ActualWidth") { Source = MainContainer };
            Binding mainContainerSourceHeightBinding = new Binding("ActualHeight") { Source = MainContainer };
            
            Binding overlayContainerSourceHeightBinding = new Binding("ActualHeight") { Source = OverlayContainer };
            Binding overlayContainerSourceWidthBinding = new Binding("ActualWidth") { Source = OverlayContainer };

            Binding containerLeftWidthBinding = new Binding("ActualWidth") { Source = LayoutRoot };
            Binding containerTopHeightBinding = new Binding("ActualHeight") { Source = LayoutRoot };

            Binding recorderAspectRatioBinding = new Binding(nameof(RecorderAspectRatio)) { Source = this };
            Binding setOverlayHeightBinding = new Binding(nameof(SetOverlayContainerHeight)) { Source = this };

            // Top receives the position, the main container's actual height (bound twice), the
            // overlay height and the root height, in that order. Converter argument order follows
            // the Add calls.
            MultiBinding overlayContainerSourceTopBinding = new MultiBinding() { Converter = new OverlayTopConverter() };
            overlayContainerSourceTopBinding.Bindings.Add(overlayPositionBinding);
            overlayContainerSourceTopBinding.Bindings.Add(mainContainerTopBinding);
            overlayContainerSourceTopBinding.Bindings.Add(mainContainerSourceHeightBinding);
            overlayContainerSourceTopBinding.Bindings.Add(overlayContainerSourceHeightBinding);
            overlayContainerSourceTopBinding.Bindings.Add(containerTopHeightBinding);
            OverlayContainer.SetBinding(Canvas.TopProperty, overlayContainerSourceTopBinding);
            
            MultiBinding overlayContainerSourceBottomBinding = new MultiBinding() { Converter = new OverlayBottomConverter() };
            overlayContainerSourceBottomBinding.Bindings.Add(overlayPositionBinding);
            overlayContainerSourceBottomBinding.Bindings.Add(mainContainerTopBinding);
            OverlayContainer.SetBinding(Canvas.BottomProperty, overlayContainerSourceBottomBinding);
            
            MultiBinding overlayContainerSourceLeftBinding = new MultiBinding() { Converter = new OverlayLeftConverter() };
            overlayContainerSourceLeftBinding.Bindings.Add(overlayPositionBinding);
            // Left needs only the position and the main container's actual width, while Right also
            // gets the overlay width and the root width.
            overlayContainerSourceLeftBinding.Bindings.Add(mainContainerLeftBinding);
            OverlayContainer.SetBinding(Canvas.LeftProperty, overlayContainerSourceLeftBinding);
            
            MultiBinding overlayContainerSourceRightBinding = new MultiBinding() { Converter = new OverlayRightConverter() };
            overlayContainerSourceRightBinding.Bindings.Add(overlayPositionBinding);
            overlayContainerSourceRightBinding.Bindings.Add(mainContainerLeftBinding);
            overlayContainerSourceRightBinding.Bindings.Add(overlayContainerSourceWidthBinding);
            overlayContainerSourceRightBinding.Bindings.Add(containerLeftWidthBinding);
            OverlayContainer.SetBinding(Canvas.RightProperty, overlayContainerSourceRightBinding);
            
            MultiBinding overlayContainerSourceWidthMultiBinding = new MultiBinding() { Converter = new OverlayWidthConverter() };
            overlayContainerSourceWidthMultiBinding.Bindings.Add(overlayPositionBinding);
            overlayContainerSourceWidthMultiBinding.Bindings.Add(mainContainerSourceWidthBinding);
            overlayContainerSourceWidthMultiBinding.Bindings.Add(mainContainerSourceHeightBinding);
            overlayContainerSourceWidthMultiBinding.Bindings.Add(recorderAspectRatioBinding);
            OverlayContainer.SetBinding(WidthProperty, overlayContainerSourceWidthMultiBinding);
            
            // Height is derived from the overlay's own actual width and the aspect ratio. The
            // SetOverlayContainerHeight flag is the third input.
            MultiBinding overlayContainerSourceHeightMultiBinding = new MultiBinding() { Converter = new OverlayHeightConverter() };
            overlayContainerSourceHeightMultiBinding.Bindings.Add(overlayContainerSourceWidthBinding);
            overlayContainerSourceHeightMultiBinding.Bindings.Add(recorderAspectRatioBinding);
            overlayContainerSourceHeightMultiBinding.Bindings.Add(setOverlayHeightBinding);
            OverlayContainer.SetBinding(HeightProperty, overlayContainerSourceHeightMultiBinding);
        }

        /// <summary>
        /// Binds the four corner targets and the full target to the main and overlay container
        /// sizes. The corner targets take the overlay's width and height, and the full target takes
        /// the main container's size. The left and right targets get no bindings here.
        /// </summary>
        private void SetDropTargetBindings()
        {
            Binding containerTopHeightBinding = new Binding("ActualHeight") { Source = MainContainer };
            Binding containerLeftWidthBinding = new Binding("ActualWidth") { Source = MainContainer };
            Binding mainContainerWidthBinding = new Binding("ActualWidth") { Source = MainContainer }; 
            Binding mainContainerHeightBinding = new Binding("ActualHeight") { Source = MainContainer };
            Binding overlayContainerWidthBinding = new Binding("ActualWidth") { Source = OverlayContainer };
            Binding overlayContainerHeightBinding = new Binding("ActualHeight") { Source = OverlayContainer };
            
            dropTargetTopLeft.SetBinding(Canvas.TopProperty, containerTopHeightBinding);
            dropTargetTopLeft.SetBinding(Canvas.LeftProperty, containerLeftWidthBinding);
            dropTargetTopLeft.SetBinding(WidthProperty, overlayContainerWidthBinding);
            dropTargetTopLeft.SetBinding(HeightProperty, overlayContainerHeightBinding);
            dropTargetTopRight.SetBinding(Canvas.TopProperty, containerTopHeightBinding);
            dropTargetTopRight.SetBinding(Canvas.RightProperty, containerLeftWidthBinding);
            dropTargetTopRight.SetBinding(WidthProperty, overlayContainerWidthBinding);
            dropTargetTopRight.SetBinding(HeightProperty, overlayContainerHeightBinding);
            dropTargetBottomLeft.SetBinding(Canvas.BottomProperty, containerTopHeightBinding);
            dropTargetBottomLeft.SetBinding(Canvas.LeftProperty, containerLeftWidthBinding);
            dropTargetBottomLeft.SetBinding(WidthProperty, overlayContainerWidthBinding);
            dropTargetBottomLeft.SetBinding(HeightProperty, overlayContainerHeightBinding);
            dropTargetBottomRight.SetBinding(Canvas.BottomProperty, containerTopHeightBinding);
            dropTargetBottomRight.SetBinding(Canvas.RightProperty, containerLeftWidthBinding);
            dropTargetBottomRight.SetBinding(WidthProperty, overlayContainerWidthBinding);
            dropTargetBottomRight.SetBinding(HeightProperty, overlayContainerHeightBinding);
            dropTargetFull.SetBinding(Canvas.TopProperty, containerTopHeightBinding);
            dropTargetFull.SetBinding(Canvas.LeftProperty, containerLeftWidthBinding);
            dropTargetFull.SetBinding(WidthProperty, mainContainerWidthBinding);
            dropTargetFull.SetBinding(HeightProperty, mainContainerHeightBinding);
        }
        
        /// <summary>
        /// Clears only Top, Left, Width and Height, the four properties SetLayoutBindings sets on
        /// the main role.
        /// </summary>
        private void RemoveMainContainerBindings()
        {
            var container = MainContainer;
            
            BindingOperations.ClearBinding(container, Canvas.TopProperty);
            BindingOperations.ClearBinding(container, Canvas.LeftProperty);
            BindingOperations.ClearBinding(container, WidthProperty);
            BindingOperations.ClearBinding(container, HeightProperty);
        }

        /// <summary>
        /// Copies the overlay's current placement into local values and drops its bindings. Drag
        /// code can then set offsets directly, and the role swap can rebind without the overlay
        /// jumping.
        /// </summary>
        private void FreezeOverlayPosition()
        {
            var container = OverlayContainer;

            var top = Canvas.GetTop(container);
            var bottom = Canvas.GetBottom(container);
            var left = Canvas.GetLeft(container);
            var right = Canvas.GetRight(container);
            var width = container.ActualWidth;
            var height = container.ActualHeight;
            
            BindingOperations.ClearBinding(container, Canvas.TopProperty);
            BindingOperations.ClearBinding(container, Canvas.BottomProperty);
            BindingOperations.ClearBinding(container, Canvas.LeftProperty);
            BindingOperations.ClearBinding(container, Canvas.RightProperty);
            BindingOperations.ClearBinding(container, WidthProperty);
            BindingOperations.ClearBinding(container, HeightProperty);

            // Canvas offsets read as NaN when unset. Only real values are copied back, so the
            // overlay stays anchored to the same sides, for example Right and Top for topright.
            if (!double.IsNaN(top))
            {
                Canvas.SetTop(container, top);
            }

            if (!double.IsNaN(bottom))
            {
                Canvas.SetBottom(container, bottom);
            }

            if (!double.IsNaN(left))
            {
                Canvas.SetLeft(container, left);
            }

            if (!double.IsNaN(right))
            {
                Canvas.SetRight(container, right);
            }

            // Width and Height are always fixed to the measured size, which is 0 if the container
            // was never laid out.
            container.Width = width;
            container.Height = height;
        }
        
        /// <summary>
        /// Only the overlay can be dragged. Pressing the source records a start point only when the
        /// source is not main, and the student handler below does the reverse.
        /// </summary>
        private void sourceContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = MainWindowContainsSource ? null : e.GetPosition(LayoutRoot);
        }

        private void studentContainer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = MainWindowContainsSource ? e.GetPosition(LayoutRoot) : null;
        }

        /// <summary>
        /// EndDrag runs only if the threshold was passed. A simple click just clears the start
        /// point, so no layout change happens.
        /// </summary>
        private void container_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragTrigger != null)
            {
                EndDrag();
            }

            _dragStart = null;
        }
        
        /// <summary>
        /// Both move handlers forward to DragOverlay only while the left button is held and a start
        /// point was recorded on the overlay.
        /// </summary>
        private void sourceContainer_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _dragStart != null)
            {
                DragOverlay(e.GetPosition(LayoutRoot));
            }
        }

        private void studentContainer_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _dragStart != null)
            {
                DragOverlay(e.GetPosition(LayoutRoot));
            }
        }

        /// <summary>
        /// Works in two phases: until the pointer has moved past the system drag distance on either
        /// axis it only checks the threshold. After that, each move shifts the overlay by the
        /// pointer delta from _dragTrigger.
        /// </summary>
        private void DragOverlay(Point mousePosition)
        {
            if (_dragTrigger == null)
            {
                if (Math.Abs(mousePosition.X - _dragStart.Value.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mousePosition.Y - _dragStart.Value.Y) >= SystemParameters.MinimumVerticalDragDistance)
                {
                    StartDrag();
                }

                // The move that starts the drag does not shift the overlay. A release right after
                // it ends the drag with the target StartDrag set.
                return; // not ready for moving the container yet
            }

            var container = OverlayContainer;

            switch (OverlayPosition)
            {
                // Left- and top-anchored offsets grow with the pointer delta. For example, left
                // offset 60, trigger X 300 and mouse X 340 give Left = 100 before clamping.
                case VideoOverlayPosition.topleft:
                    Canvas.SetLeft(container, ClampX(_overlayContainerLeftOffset + mousePosition.X - _dragTrigger.Value.X));
                    Canvas.SetTop(container, ClampY(_overlayContainerTopOffset + mousePosition.Y - _dragTrigger.Value.Y));
                    break;
                 
                case VideoOverlayPosition.topright:
                case VideoOverlayPosition.sidebyside:
                case VideoOverlayPosition.middleright:
                    // Right- and bottom-anchored offsets shrink as the pointer moves right or
                    // down, so the delta is subtracted. For example, right offset 20, trigger X
                    // 500 and mouse X 530 give Right = −10, which ClampX raises to _minHorizontal.
                    // Any position not listed moves nothing, but the drop target is still
                    // re-evaluated.
                    Canvas.SetRight(container, ClampX(_overlayContainerRightOffset + _dragTrigger.Value.X - mousePosition.X));
                    Canvas.SetTop(container, ClampY(_overlayContainerTopOffset + mousePosition.Y - _dragTrigger.Value.Y));
                    break;
                 
                case VideoOverlayPosition.bottomleft:
                    Canvas.SetLeft(container, ClampX(_overlayContainerLeftOffset + mousePosition.X - _dragTrigger.Value.X));
                    Canvas.SetBottom(container, ClampY(_overlayContainerBottomOffset + _dragTrigger.Value.Y - mousePosition.Y));
                    break;
                 
                case VideoOverlayPosition.bottomright:
                    Canvas.SetRight(container, ClampX(_overlayContainerRightOffset + _dragTrigger.Value.X - mousePosition.X));
                    Canvas.SetBottom(container, ClampY(_overlayContainerBottomOffset + _dragTrigger.Value.Y - mousePosition.Y));
                    break;
                
            }

            UpdateTriggerZone();
        }

        /// <summary>
        /// Clamps against the range from StoreDragBoundaries. For example, main Left 40, main width
        /// 600 and overlay width 200 give a range of 40 to 440. The max check runs last, so if the
        /// overlay is wider than the main container the max wins.
        /// </summary>
        private double ClampX(double x)
        {
            if (x < _minHorizontal)
            {
                x = _minHorizontal;
            }

            if (x > _maxHorizontal)
            {
                x = _maxHorizontal;
            }

            return x;
        }

        /// <summary>
        /// Same clamp as ClampX on the vertical range from StoreDragBoundaries, with the max check
        /// again applied last.
        /// </summary>
        private double ClampY(double y)
        {
            if (y < _minVertical)
            {
                y = _minVertical;
            }

            if (y > _maxVertical)
            {
                y = _maxVertical;
            }

            return y;
        }

        /// <summary>
        /// Prepares the drag. The overlay is frozen first, then the limits are stored from the
        /// frozen offsets, and the mouse is captured so move and up events keep reaching the
        /// overlay even when the pointer leaves it.
        /// </summary>
        private void StartDrag()
        {
            var mainContainer = MainContainer;
            var overlayContainer = OverlayContainer;

            Point? snapPoint = null;

            // A side-by-side overlay is first turned into a middleright overlay so it can float.
            // UpdateLayout forces the bindings to produce the new geometry before it is measured.
            if (OverlayPosition == VideoOverlayPosition.sidebyside)
            {
                OverlayPosition = VideoOverlayPosition.middleright;
                mainContainer.UpdateLayout();
                overlayContainer.UpdateLayout();

                // Converts the Right offset to the overlay's horizontal centre in LayoutRoot
                // coordinates. For example, root width 1400, Right 95 and overlay width 600 give
                // 1005.
                var left = LayoutRoot.ActualWidth - Canvas.GetRight(overlayContainer) - overlayContainer.ActualWidth / 2;
                var top = Canvas.GetTop(overlayContainer) + overlayContainer.ActualHeight / 2;
                snapPoint = new Point(left, top);

                var screenPoint = LayoutRoot.PointToScreen(snapPoint.Value);
                // The system cursor is moved to the overlay centre through Windows Forms, using
                // screen coordinates truncated to whole pixels. The later deltas are then measured
                // from where the overlay now is.
                System.Windows.Forms.Cursor.Position = new System.Drawing.Point((int)screenPoint.X, (int)screenPoint.Y);
            }

            FreezeOverlayPosition();
            ShowDropTargets(true);
            StoreDragBoundaries();
            // The snap point replaces the mouse-down point as the drag reference, because the
            // overlay moved under the pointer when its layout changed.
            _dragTrigger = snapPoint.HasValue ? snapPoint : _dragStart;
            // Starting from the current position means a release before any drag move keeps the
            // current layout. For example, a snapped middleright drop with the source on main goes
            // back to sidebyside.
            _targetOverlayPosition = OverlayPosition;

            overlayContainer.CaptureMouse();
        }
        
        /// <summary>
        /// Ends the drag and applies _targetOverlayPosition. The overlay bindings are
        /// re-established at the end because FreezeOverlayPosition cleared them.
        /// </summary>
        private void EndDrag()
        {
            // Clearing the trigger ends the drag phase. MouseUp then clears the start point, so
            // later moves do nothing until the next press.
            OverlayContainer.ReleaseMouseCapture();
            _dragTrigger = null;
            ShowDropTargets(false);

            // Corner targets become the new overlay position directly. The full, left and right
            // targets depend on the current roles, and any other target leaves the position as it
            // is before the rebinding below.
            switch (_targetOverlayPosition)
            {
                case VideoOverlayPosition.topleft:
                case VideoOverlayPosition.topright:
                case VideoOverlayPosition.bottomright:
                case VideoOverlayPosition.bottomleft:
                    OverlayPosition = _targetOverlayPosition;
                    break;
                
                // Dropping on the centre swaps which video is main. A snapped side-by-side overlay
                // becomes topright first, because the swapped overlay should not stay in
                // middleright.
                case VideoOverlayPosition.full:
                    if (OverlayPosition == VideoOverlayPosition.middleright)
                    {
                        OverlayPosition = VideoOverlayPosition.topright;
                    }
                    
                    // The preference and the actual state are updated together, so later
                    // UpdateContainerVisibility calls keep the swapped arrangement.
                    ShowSourceOnMainWindow = !ShowSourceOnMainWindow;
                    MainWindowContainsSource = ShowSourceOnMainWindow;
                    break;

                // Dropping at the left while the student is main puts the source on main and the
                // student beside it. OverlayPosition is set before the role change, so the
                // rebinding inside the setter already sees sidebyside.
                case VideoOverlayPosition.left:
                    if (!ShowSourceOnMainWindow)
                    {
                        OverlayPosition = VideoOverlayPosition.sidebyside;

                        // Show source on main window but dont invalidate overlay position change
                        ShowSourceOnMainWindow = true;
                        MainWindowContainsSource = ShowSourceOnMainWindow;
                    }
                    else if (OverlayPosition == VideoOverlayPosition.middleright)
                    {
                        OverlayPosition = VideoOverlayPosition.sidebyside;
                    }
                    break;
                
                // Dropping at the right, or releasing an unmoved snapped overlay, returns to side
                // by side only when the source is already main.
                case VideoOverlayPosition.right:
                case VideoOverlayPosition.middleright:
                    if (ShowSourceOnMainWindow)
                    {
                        OverlayPosition = VideoOverlayPosition.sidebyside;
                    }
                    break;
            }

            // Always rebinds the overlay, even when the role swap above already did, so no drop
            // leaves it frozen at its dragged offsets.
            SetOverlayContainerBindings();
        }

        /// <summary>
        /// Must run after FreezeOverlayPosition so the Canvas offsets read here are
        /// concrete values rather than NaN from cleared bindings.
        /// </summary>
        private void StoreDragBoundaries()
        {
            var mainContainer = MainContainer;
            var overlayContainer = OverlayContainer;
            
            // Get current overlay offsets
            switch (OverlayPosition)
            {
                case VideoOverlayPosition.topleft:
                    // Only the offsets that the current anchor uses are read, matching the pairs
                    // DragOverlay adds its deltas to.
                    _overlayContainerTopOffset = Canvas.GetTop(overlayContainer);
                    _overlayContainerLeftOffset = Canvas.GetLeft(overlayContainer);
                    break;
 
                case VideoOverlayPosition.topright:
                case VideoOverlayPosition.sidebyside:
                case VideoOverlayPosition.middleright:
                    _overlayContainerTopOffset = Canvas.GetTop(overlayContainer);
                    _overlayContainerRightOffset = Canvas.GetRight(overlayContainer);
                    break;
 
                case VideoOverlayPosition.bottomleft:
                    _overlayContainerBottomOffset = Canvas.GetBottom(overlayContainer);
                    _overlayContainerLeftOffset = Canvas.GetLeft(overlayContainer);
                    break;
                 
                case VideoOverlayPosition.bottomright:
                    _overlayContainerBottomOffset = Canvas.GetBottom(overlayContainer);
                    _overlayContainerRightOffset = Canvas.GetRight(overlayContainer);
                    break;
            }

            // Set static boundaries
            _minHorizontal = Canvas.GetLeft(mainContainer);
            // The maximum lets the overlay's far edge reach the main container's far edge. For
            // example, main top 20, height 400 and overlay height 150 give a vertical range of 20
            // to 270.
            _maxHorizontal = _minHorizontal + mainContainer.ActualWidth - overlayContainer.ActualWidth;

            _minVertical = Canvas.GetTop(mainContainer);
            _maxVertical = _minVertical + mainContainer.ActualHeight - overlayContainer.ActualHeight;

            // Set trigger boundaries
            _triggerZoneLeftX = Canvas.GetLeft(mainContainer) + mainContainer.ActualWidth * (1f / 4f);
            // The trigger lines sit at 25% and 75% of the main container. For example, main Left
            // 40 and width 600 give X lines at 190 and 490.
            _triggerZoneRightX = Canvas.GetLeft(mainContainer) + mainContainer.ActualWidth * (3f / 4f);

            _triggerZoneTopY = Canvas.GetTop(mainContainer) + mainContainer.ActualHeight * (1f / 4f);
            _triggerZoneBottomY = Canvas.GetTop(mainContainer) + mainContainer.ActualHeight * (3f / 4f);
        }

        /// <summary>
        /// Collapsed hides all seven targets when no drag is running. During a drag,
        /// UpdateTriggerZone switches them between Visible and Hidden instead.
        /// </summary>
        private void ShowDropTargets(bool visible)
        {
            Visibility value = visible ? Visibility.Visible : Visibility.Collapsed;
            
            dropTargetTopLeft.Visibility = value;
            dropTargetTopRight.Visibility = value;
            dropTargetBottomLeft.Visibility = value;
            dropTargetBottomRight.Visibility = value;
            dropTargetFull.Visibility = value;
            dropTargetLeft.Visibility = value;
            dropTargetRight.Visibility = value;
        }

        /// <summary>
        /// Turns the overlay's anchored offsets into its four edges in LayoutRoot coordinates. It
        /// then classifies the edges against the trigger lines into one drop target and highlights
        /// that target.
        /// </summary>
        private void UpdateTriggerZone()
        {
            double top = 0;
            double bottom = 0;
            double left = 0;
            double right = 0;

            var container = OverlayContainer;

            switch (OverlayPosition)
            {
                case VideoOverlayPosition.topleft:
                    left = Canvas.GetLeft(container);
                    right = left + container.ActualWidth;
                    top = Canvas.GetTop(container);
                    bottom = top + container.ActualHeight;
                    break;
                
                case VideoOverlayPosition.topright:
                case VideoOverlayPosition.sidebyside:
                case VideoOverlayPosition.middleright:
                    // Right-anchored offsets are measured from the root's right edge. For example,
                    // root width 1400, Right 95 and overlay width 200 give right = 1305 and left =
                    // 1105.
                    right = LayoutRoot.ActualWidth - Canvas.GetRight(container);
                    left = right - container.ActualWidth;
                    top = Canvas.GetTop(container);
                    bottom = top + container.ActualHeight;
                    break;
                
                case VideoOverlayPosition.bottomleft:
                    left = Canvas.GetLeft(container);
                    right = left + container.ActualWidth;
                    bottom = LayoutRoot.ActualHeight - Canvas.GetBottom(container);
                    top = bottom - container.ActualHeight;
                    break;
                
                case VideoOverlayPosition.bottomright:
                    right = LayoutRoot.ActualWidth - Canvas.GetRight(container);
                    left = right - container.ActualWidth;
                    bottom = LayoutRoot.ActualHeight - Canvas.GetBottom(container);
                    top = bottom - container.ActualHeight;
                    break;
            }

            // The left side is tested before the right and corners before plain sides, so an
            // overlay crossing both left and right lines counts as left. For example, with lines X
            // 190/490 and Y 120/320, left 100 and top 30 give topleft; left 100 and top 150 give
            // left; and an overlay inside all four lines gives full.
            if (left < _triggerZoneLeftX && top < _triggerZoneTopY)
            {
                _targetOverlayPosition = VideoOverlayPosition.topleft;
            }
            else if (left < _triggerZoneLeftX && bottom > _triggerZoneBottomY)
            {
                _targetOverlayPosition = VideoOverlayPosition.bottomleft;
            }
            else if (left < _triggerZoneLeftX)
            {
                _targetOverlayPosition = VideoOverlayPosition.left;
            }
            else if (right > _triggerZoneRightX && top < _triggerZoneTopY)
            {
                _targetOverlayPosition = VideoOverlayPosition.topright;
            }
            else if (right > _triggerZoneRightX && bottom > _triggerZoneBottomY)
            {
                _targetOverlayPosition = VideoOverlayPosition.bottomright;
            }
            else if (right > _triggerZoneRightX)
            {
                _targetOverlayPosition = VideoOverlayPosition.right;
            }
            else
            {
                _targetOverlayPosition = VideoOverlayPosition.full;
            }

            // Hidden rather than Collapsed keeps the targets in the layout while only the chosen
            // one shows.
            dropTargetTopLeft.Visibility = _targetOverlayPosition == VideoOverlayPosition.topleft ? Visibility.Visible : Visibility.Hidden;
            dropTargetTopRight.Visibility = _targetOverlayPosition == VideoOverlayPosition.topright ? Visibility.Visible : Visibility.Hidden;
            dropTargetBottomLeft.Visibility = _targetOverlayPosition == VideoOverlayPosition.bottomleft ? Visibility.Visible : Visibility.Hidden;
            dropTargetBottomRight.Visibility = _targetOverlayPosition == VideoOverlayPosition.bottomright ? Visibility.Visible : Visibility.Hidden;
            dropTargetFull.Visibility = _targetOverlayPosition == VideoOverlayPosition.full ? Visibility.Visible : Visibility.Hidden;
            // The left and right targets are highlighted only when the drop would actually produce
            // a side-by-side layout, matching the conditions in EndDrag.
            dropTargetLeft.Visibility = _targetOverlayPosition == VideoOverlayPosition.left && !ShowSourceOnMainWindow ? Visibility.Visible : Visibility.Hidden;
            dropTargetRight.Visibility = _targetOverlayPosition == VideoOverlayPosition.right && ShowSourceOnMainWindow ? Visibility.Visible : Visibility.Hidden;
        }
        
        /// <summary>
        /// Only the container in the main role reacts to its size changes, and a zero width, as
        /// when collapsed, is ignored. The overlay width is then set, and the main container is
        /// centred on both axes.
        /// </summary>
        private void sourceContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (MainWindowContainsSource)
            {
                if (e.NewSize.Width > 0)
                {
                    SetOverlaySize(e.NewSize.Width);
                    SetMainWindowTopPosition();
                    SetMainWindowLeftPosition();
                }
            }
        }

        /// <summary>
        /// Mirror of the source handler: it runs only while the student container is main.
        /// </summary>
        private void studentContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!MainWindowContainsSource)
            {
                if (e.NewSize.Width > 0)
                {
                    SetOverlaySize(e.NewSize.Width);
                    SetMainWindowTopPosition();
                    SetMainWindowLeftPosition();
                }
            }
        }

        /// <summary>
        /// Corner and middleright overlays get one third of the main width (600 gives 200). Side by
        /// side gets the full main width, and any other position keeps its width.
        /// </summary>
        private void SetOverlaySize(double width)
        {
            switch (OverlayPosition)
            {
                case VideoOverlayPosition.topleft:
                case VideoOverlayPosition.topright:
                case VideoOverlayPosition.bottomright:
                case VideoOverlayPosition.bottomleft:
                case VideoOverlayPosition.middleright:
                    OverlayContainer.Width = width / 3;
                    break;
                case VideoOverlayPosition.sidebyside:
                    OverlayContainer.Width =  width;
                    break;
            }
        }

        /// <summary>
        /// Centres the main video horizontally, counting the visible side-by-side partner and a
        /// 10-unit gap as part of the content.
        /// </summary>
        private void SetMainWindowLeftPosition()
        {
            var overlayVisible = OverlayPosition == VideoOverlayPosition.sidebyside && OverlayContainer.Visibility == Visibility.Visible;
            var mainWindowActualWidth = LayoutRoot.ActualWidth;
            // For example, main width 600 side by side gives content 1210, and with root width
            // 1400 Left becomes 95.
            var contentWidth = overlayVisible ? MainContainer.ActualWidth * 2 + 10 : MainContainer.ActualWidth;

            // If the content is as wide as the root or wider, or the main container has no width
            // yet, Left keeps its previous value.
            if (mainWindowActualWidth > contentWidth && contentWidth > 0)
            {
                MainContainer.SetValue(Canvas.LeftProperty, (mainWindowActualWidth - contentWidth) / 2);
            }
        }

        /// <summary>
        /// Centres the main container vertically. For example, root height 800 and main height 450
        /// give Top 175.
        /// </summary>
        private void SetMainWindowTopPosition()
        {
            var mainWindowActualHeight = LayoutRoot.ActualHeight;
            var mainContainerHeight = MainContainer.ActualHeight;

            // Nothing is set when the main container has no height yet or fills the root height.
            if (mainWindowActualHeight > mainContainerHeight && mainContainerHeight > 0d)
            {
                MainContainer.SetValue(Canvas.TopProperty, (mainWindowActualHeight - mainContainerHeight) / 2);
            }
        }

        
    }
}
