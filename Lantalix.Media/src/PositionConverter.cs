/*
 * Turns a boxed double into a Thickness for one-way bindings. The value becomes the left edge and
 * the bottom is fixed at 20; input of any other type yields DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lantalix.Media
{
    public class PositionConverter : IValueConverter
    {

        public PositionConverter()
        {
        }

        #region member IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                Thickness newThickness = new Thickness((double)value, 0, 0, 20);
                return newThickness;
            }
            catch { }

            // Reached when the unboxing cast fails, for example on null or a boxed int.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion //member IValueConverter
    }
}
