/*
 * Immutable holder for a window or screen handle and its position and size, all fixed by the
 * constructor.
 */
using System;
namespace Lantalix.Common
{
    public class DesktopData
    {
        public DesktopData(IntPtr handle, int x, int y, int width, int height)
        {
            this.Handle = handle;
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public IntPtr Handle { get; private set; }

        public int X { get; private set; }

        public int Y { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }
    }
}
