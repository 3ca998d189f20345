/*
 * Scales a bound double by a factor passed as the ConverterParameter string, for example 200 with
 * "0.25" gives 50.
 */
using System;
using System.Windows.Data;

namespace Lantalix.Media {
    public class FractionConverter : IValueConverter {
        public FractionConverter() { }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                // Parsing with the invariant culture means the factor is always written with a
                // dot, whatever the UI culture.
                return ((double) value) * double.Parse((string) parameter, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch { }
            // A non-double value or a missing or unparsable parameter yields 0, boxed as an int.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
