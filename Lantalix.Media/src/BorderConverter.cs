/*
 * Picks a uniform border thickness from two bound sizes: 5 on every side when both exceed 10,
 * otherwise 0.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class BorderConverter : IMultiValueConverter {
        public BorderConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            try {
                double width = (double) values[0];
                double height = (double) values[1];
                return new Thickness(width > 10 && height > 10 ? 5 : 0);
            }
            catch { }
            // Reached when a value is missing, null or not a boxed double, because the unboxing
            // cast then throws; the border then defaults to 5.
            return new Thickness(5);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
