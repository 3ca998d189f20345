/*
 * Gives the overlay's bottom offset, 15 units beyond the main video's top offset, for the two
 * bottom corners only; every other position gives UnsetValue.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class OverlayBottomConverter : IMultiValueConverter {
        public OverlayBottomConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // -1 is the "no value" marker; the final test turns it into UnsetValue, so any
            // computed bottom of -1 or less is dropped as well.
            double bottom = -1;
            try {
                VideoOverlayPosition pos = (VideoOverlayPosition) values[0];
                double mainTop = (double) values[1];
                switch (pos) {
                    case VideoOverlayPosition.bottomleft:
                    case VideoOverlayPosition.bottomright:
                        bottom = mainTop + 15;
                        break;
                }
            }
            catch { }
            return bottom > -1 ? bottom : DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
