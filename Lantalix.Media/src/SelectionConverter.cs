/*
 * Maps a bool selection flag to a background brush for one-way bindings: true gives one fixed
 * colour and false gives another.
 */
namespace Lantalix.Media {
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    public class SelectionConverter : IValueConverter {

        public SelectionConverter() {
        }

        public object Convert(Object value, System.Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            try {
                return new System.Windows.Media.SolidColorBrush((bool)value ? System.Windows.Media.Color.FromRgb(219, 236, 176) : System.Windows.Media.Color.FromRgb(238, 238, 239));
            } catch { }
            // A null or non-bool value makes the cast throw. The exception is swallowed, and
            // UnsetValue lets the binding fall back to its default.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(Object value, System.Type targetType, Object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }


    }
}
