/*
 * Converts a bound value to true when there is something to show: any non-string object, or a
 * string that contains non-whitespace characters.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ProjectHoursApp.Utilities
{
    public class TextToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is not caught here and falls through to the string check, where it yields
            // false.
            if (value != null && !(value is string))
                return true;
            return string.IsNullOrWhiteSpace(value as string) ? false : true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
