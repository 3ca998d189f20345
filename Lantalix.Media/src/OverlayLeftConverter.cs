/*
 * Places the overlay 15 units in from the main video's left offset in the two left-hand corners;
 * every other position returns UnsetValue.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class OverlayLeftConverter : IMultiValueConverter {
        public OverlayLeftConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // -1 marks "no value" and becomes UnsetValue at the end, so a failed cast and an
            // unmatched position both leave the left edge unset.
            double left = -1;
            try {
                VideoOverlayPosition pos = (VideoOverlayPosition) values[0];
                double mainLeft = (double) values[1];
                switch (pos) {
                    case VideoOverlayPosition.topleft:
                    case VideoOverlayPosition.bottomleft:
                        left = mainLeft + 15;
                        break;
                }
            }
            catch { }
            return left > -1 ? left : DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
