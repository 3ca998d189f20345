/*
 * Centres the main video vertically by returning half the spare height; for example, a container
 * height of 600 and a video height of 400 give 100.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class MainTopConverter : IMultiValueConverter {
        public MainTopConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            try {
                double act_height = (double) values[0];
                double vid_height = (double) values[1];

                // The offset is 0 when the video height is not positive or does not fit; the catch
                // path also returns 0.
                double top = act_height > vid_height && vid_height > 0 ? (act_height - vid_height) / 2 : 0;
                return top;
            }
            catch { }
            return 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
