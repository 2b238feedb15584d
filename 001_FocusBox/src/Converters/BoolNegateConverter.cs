/*
 * Inverts a bool in both directions, so a two-way binding stays inverted; a null or non-bool value
 * makes the cast throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class BoolNegateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
