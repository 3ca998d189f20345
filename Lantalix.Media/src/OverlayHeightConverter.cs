/*
 * Derives the overlay height from its width plus 10, divided by a ratio, and only while the third,
 * boolean value is true; for example, width 310 with ratio 2 gives 160.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class OverlayHeightConverter : IMultiValueConverter {
        public OverlayHeightConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            try {
                double width = (double) values[0];
                double ratio = (double) values[1];
                if ((bool) values[2]) {
                    return (width + 10) / ratio;
                }
            }
            catch { }
            // A false flag or a value of the wrong type leaves the height unset.
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
