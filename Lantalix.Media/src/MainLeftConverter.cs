/*
 * Centres the main video horizontally by returning half the spare width, counting side-by-side
 * mode as two videos with a 10-unit gap between them.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Lantalix.Media {
    public class MainLeftConverter : IMultiValueConverter {
        public MainLeftConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            try {
                bool sbs = ((Visibility) values[2] == Visibility.Visible) ? ((VideoOverlayPosition) values[3] == VideoOverlayPosition.sidebyside) : false;

                double act_width = (double) values[0];
                // For example, a width of 400 in side-by-side mode becomes 400 * 2 + 10 = 810, and
                // with act_width 1000 the left offset is 95.
                double vid_width = (double) values[1] * (sbs ? 2 : 1) + (sbs ? 10 : 0);

                // The offset is 0 when the video has no positive width or is at least as wide as
                // the space.
                double left = act_width > vid_width && vid_width > 0 ? (act_width - vid_width) / 2 : 0;
                return left;
            }
            catch { }
            return 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            return null;
        }
    }
}
