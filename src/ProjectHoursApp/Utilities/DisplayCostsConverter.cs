/*
 * Binding converter that ignores the bound value and parameter and returns the app-wide
 * organisation setting SpecifyCostsPerMaterialEntry.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ProjectHoursApp.Utilities
{
    public class DisplayCostsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ProjectHours.App.Organisation.SpecifyCostsPerMaterialEntry;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way use is supported, so a binding that writes back through this converter
            // throws.
            throw new NotImplementedException();
        }
    }
}
