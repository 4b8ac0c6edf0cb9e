/*
 * Converts a bool to a fixed highlight colour when true and to transparent when false, and
 * converts back by comparing against that highlight.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ProjectHoursApp.Utilities
{
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? Color.FromHex("#b5be21") : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any colour other than the highlight, including transparent, converts back to false.
            return (Color)value == Color.FromHex("#b5be21");
        }
    }
}
