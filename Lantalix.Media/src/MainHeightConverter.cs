/*
 * Computes a size for the main video from the available width, the video width and height, the
 * container height, the overlay's visibility and position, a fixed ratio and a flag forcing that
 * ratio. It applies the same ratio test as MainWidthConverter.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class MainHeightConverter : IMultiValueConverter {
        public MainHeightConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            try {
                double maxwidth = (double) values[0];
                double vidwidth = (double) values[1];
                double vidheight = (double) values[2];
                double ActualHeight = (double) values[3];

                // Side-by-side applies only while the overlay is visible and its position is
                // sidebyside.
                bool issbs = (((Visibility) values[4] == Visibility.Visible) ? ((VideoOverlayPosition) values[5] == VideoOverlayPosition.sidebyside) : false);

                double vidratio = (double) values[6];
                bool forceRatio = (bool) values[7];
                if (maxwidth > 0 && vidwidth > 0 && vidheight > 0 && ActualHeight > 0) {
                    double ratio = maxwidth / vidwidth;
                    // Side-by-side doubles the height and adds a 10-unit gap; for example ratio =
                    // 800 / 400 = 2 compared with (300 * 2 + 10) / 610 = 1.
                    double videoRatio = issbs ? (((vidheight * 2) + 10) / ActualHeight) : (vidheight / ActualHeight);

                    if (forceRatio) {
                        // With the forced ratio 1.5 in side-by-side mode, videoRatio is 3; a ratio
                        // of 2 is below it, so the result is 800 / 3 + 10.
                        videoRatio = vidratio * (issbs ? 2 : 1);

                        if (ratio <= videoRatio)
                            return maxwidth / videoRatio + 10;

                        return vidwidth;
                    }
                    if (ratio >= videoRatio)
                        return vidwidth;
                }
            }
            catch { }
            // UnsetValue makes the binding use its fallback or default value; this covers
            // non-positive inputs, failed casts, and an unforced ratio below videoRatio.
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
