/*
 * Sizes the overlay from the main video width: a third of it in any corner or in middle-right, the
 * full width in side-by-side mode, and UnsetValue for a non-positive width or any other position.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class OverlayWidthConverter : IMultiValueConverter {
        public OverlayWidthConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            double overlaywidth = -1;
            try {
                VideoOverlayPosition pos = (VideoOverlayPosition) values[0];
                double width = (double) values[1];
                double height = (double) values[2];
                double ActualHeight = (double) values[3];
                // A width of 0 or less keeps the -1 marker, so the result is UnsetValue regardless
                // of position.
                if (width > 0) {
                    switch (pos) {
                        case VideoOverlayPosition.topleft:
                        case VideoOverlayPosition.topright:
                        case VideoOverlayPosition.bottomright:
                        case VideoOverlayPosition.bottomleft:
                        case VideoOverlayPosition.middleright:
                            // For example, a main width of 900 gives a 300-wide overlay.
                            overlaywidth = width / 3;
                            break;
                        case VideoOverlayPosition.sidebyside:
                            // The full width matches the doubled width plus 10 that the main-left
                            // and overlay-right converters assume for side-by-side mode.
                            overlaywidth = width;
                            break;
                    }
                }
            }
            catch { }
            return overlaywidth > -1 ? overlaywidth : DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
