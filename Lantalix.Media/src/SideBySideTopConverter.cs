/*
 * Returns half the difference of two bound doubles as a vertical offset; for example, 600 and 400
 * give 100.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class SideBySideTopConverter : IMultiValueConverter {
        public SideBySideTopConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            try {
                double width = (double) values[0];
                double height = (double) values[1];
                // Unlike MainTopConverter, this does not clamp, so a larger second value yields a
                // negative offset.
                double top = (width - height) / 2;
                return top;
            }
            catch { }
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            return null;
        }
    }
}
