/*
 * Computes the overlay's top offset from its position, the main video's top offset, the main
 * height, the overlay height and the container height. The bottom corners and any position not
 * matched leave the top unset through UnsetValue.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class OverlayTopConverter : IMultiValueConverter {
        public OverlayTopConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            double overlaytop = -1;
            try {
                VideoOverlayPosition pos = (VideoOverlayPosition) values[0];
                double mainTop = (double) values[1];
                double height = (double) values[2];
                double overlayheight = (double) values[3];
                // All five values are cast before the switch, so a missing or mistyped value gives
                // UnsetValue even for the corner positions, which use only two of them.
                double ActualHeight = (double) values[4];

                switch (pos) {
                    case VideoOverlayPosition.topleft:
                    case VideoOverlayPosition.topright:
                        overlaytop = mainTop + 15;
                        break;
                    case VideoOverlayPosition.middleright:
                        // Middle-right centres the overlay against the main height; for example,
                        // mainTop 20, height 400 and an overlay of 100 give 170. A result of -1 or
                        // below becomes UnsetValue.
                        overlaytop = mainTop + (height - overlayheight) / 2;
                        break;
                    case VideoOverlayPosition.sidebyside:
                        // Side-by-side centres the overlay in the whole container and clamps the
                        // offset at 0 when it does not fit.
                        overlaytop = ActualHeight > overlayheight ? (ActualHeight - overlayheight) / 2 : 0;
                        break;
                }
            }
            catch { }
            return overlaytop > -1 ? overlaytop : DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
