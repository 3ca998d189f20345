/*
 * Maps a value from 0 to 100 to a brush whose color moves linearly from RGB (51, 69, 128) at 0 to
 * (253, 157, 53) at 100; e.g. 50 gives (152, 113, 90) after rounding. ConvertBack returns null, so
 * the converter suits one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace Lantalix.Media
{
    public class ValueToColorConverter : IValueConverter
    {

        public ValueToColorConverter()
        {
        }

        #region member IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // These stay as the color when value is not a boxed double, because the cast in the
            // try block then throws.
            byte red = 0xa6;
            byte green = 0xcf;
            byte blue = 0x39;
            try
            {
                double relPos = ((double)value) / 100.0;
                double alt = 1.0 - relPos;
                red = (byte)Math.Round((1 - relPos) * 51 + relPos * 253);
                green = (byte)Math.Round(alt * 69 + relPos * 157);
                blue = (byte)Math.Round(alt * 128 + relPos * 53);
            }
            catch
            {
            }
            return new SolidColorBrush(Color.FromRgb(red, green, blue));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion //member IValueConverter
    }
}
