/*
 * Turns a bool into a Visibility that hides the element when the value is true and shows it when
 * false. Any non-bool value, null included, gives Collapsed. Converting back throws, so only
 * one-way bindings can use it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace DataGenerator.Common.Converters
{
    public class BoolToOppositeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return ((bool)value) ? Visibility.Collapsed : Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
