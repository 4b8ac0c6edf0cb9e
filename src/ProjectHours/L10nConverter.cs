using System;
using System.Globalization;
using Xamarin.Forms;

namespace ProjectHours
{
    /// <summary>
    /// The XAML resource "L10n": returns the text of the key given as ConverterParameter; the
    /// bound value is ignored.
    /// </summary>
    public class L10nConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = parameter as string;
            return key == null ? null : L10n.Localize(key);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
