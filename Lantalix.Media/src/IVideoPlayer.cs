/*
 * Extends the media player contract with WPF display members: routed open and end events, an
 * exception callback, size and drop events, layout queries and a Decorator container. SetContainer
 * and MoveContainer both take a Decorator, and MoveContainer also takes a PlayStatus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lantalix.ITF;

namespace Lantalix.Media
{
    /// <summary>
    /// Signature used by the VideoFailed event, which hands listeners the exception directly.
    /// </summary>
    public delegate void ExceptionHandler(Exception ex);

    /// <summary>
    /// undefined is the first member, so default(VideoOverlayPosition) is undefined.
    /// </summary>
    public enum VideoOverlayPosition { undefined, topleft, topright, bottomright, bottomleft, sidebyside, left, right, middleright, full }

    public interface IVideoPlayer : IMediaPlayer
    {
        event RoutedEventHandler MediaOpened;
        event RoutedEventHandler MediaEnded;
        event ExceptionHandler VideoFailed;
        event SizeChangedEventHandler SizeChanged;
        event DragEventHandler Drop;

        string Name { get; set; }
        double ActualWidth { get; }
        double ActualHeight { get; }
        bool AllowDrop { get; set; }
        string AudioRenderer { get; set; }

        Decorator Container { get; }
        Point TranslatePoint(Point point, UIElement relativeTo);
        void SetContainer(Decorator container);
        void MoveContainer(Decorator container, PlayStatus status);
        /// <summary>
        /// Close is also declared on IMediaPlayer; one public Close method on an implementing class
        /// satisfies both.
        /// </summary>
        void Close();
        void Initialize();
    }
}
