/*
 * Computes the overlay's right offset: 15 units beyond the main video's left offset for the
 * right-hand positions, or, in side-by-side mode, a centring offset for the pair of videos. Other
 * positions give UnsetValue.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class OverlayRightConverter : IMultiValueConverter {
        public OverlayRightConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            double right = -1;
            try {
                VideoOverlayPosition pos = (VideoOverlayPosition) values[0];
                double mainLeft = (double) values[1];
                switch (pos) {
                    case VideoOverlayPosition.topright:
                    case VideoOverlayPosition.bottomright:
                    case VideoOverlayPosition.middleright:
                        right = mainLeft + 15;
                        break;
                    case VideoOverlayPosition.sidebyside:
                        // Only the side-by-side case reads the third and fourth values, so the
                        // other positions need just two bound values.
                        double width = (double) values[2];
                        double availableWidth = (double) values[3];
                        double overlaywidth = width * 2 + 10;
                        // For example, width 400 and available width 1000 give an overlay span of
                        // 810 and a right offset of 95, the same as MainLeftConverter's left
                        // offset; the offset is 0 if the pair does not fit.
                        right = availableWidth > overlaywidth ? (availableWidth - overlaywidth) / 2 : 0;
                        break;

                }
            }
            catch { }
            return right > -1 ? right : DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
