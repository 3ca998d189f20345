/*
 * Returns the main video's width using the same inputs and ratio test as MainHeightConverter,
 * without the forced-ratio values, and leaves the width unset in every other case.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class MainWidthConverter : IMultiValueConverter {
        public MainWidthConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            try {
                double maxwidth = (double) values[0];
                double vidwidth = (double) values[1];
                double vidheight = (double) values[2];
                double ActualHeight = (double) values[3];

                bool issbs = (((Visibility) values[4] == Visibility.Visible) ? ((VideoOverlayPosition) values[5] == VideoOverlayPosition.sidebyside) : false);

                if (maxwidth > 0 && vidwidth > 0 && vidheight > 0 && ActualHeight > 0) {
                    double ratio = maxwidth / vidwidth;
                    // Side-by-side counts two stacked heights plus a 10-unit gap, matching
                    // MainHeightConverter so both converters agree on the case.
                    double videoRatio = issbs ? (((vidheight * 2) + 10) / ActualHeight) : (vidheight / ActualHeight);

                    // In side-by-side mode, half the width minus 5 leaves room for two videos and
                    // the gap; for example, maxwidth 810 gives 400 each.
                    if (ratio < videoRatio)
                        return issbs ? maxwidth / 2 - 5 : maxwidth;
                }
            }
            catch { }
            // Non-positive inputs, failed casts or a ratio not below videoRatio give UnsetValue,
            // so the binding's fallback applies.
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
