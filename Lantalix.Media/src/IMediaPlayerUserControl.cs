using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lantalix.Common;

namespace Lantalix.Media
{

    public delegate void MouseDownHandler(UserControl control, Point pos, bool rmc);

    public interface IMediaPlayerUserControl
    {
        event EventHandler OnVideoResize;

        bool ContainsVideo { get; }
        DesktopData DesktopData { get; }
        
        void SetParent(Window parent);
        void Initialize(RecordingMetadata metadata, string sourceFile);
        /// <summary>
        /// slices is optional and defaults to null, so implementations must handle calls that pass
        /// only path, studentPosition and changingTrack.
        /// </summary>
        void InitializeMediaFile(string path, int studentPosition, bool changingTrack, List<RecordingSlice> slices = null);
        
        void MoveVideoTo(Decorator container);

        void RestoreVideoDisplay();
        void Stop();
        void Hide();
        void HideFor(int studentPosition);
        void Close();
    }
}
