/*
 * Makes text bold when the bound int is non-zero: 3 gives Bold and 0 gives None. The value must be
 * a boxed int.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class DordaliaFontBoldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)value != 0 ? FontAttributes.Bold : FontAttributes.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
