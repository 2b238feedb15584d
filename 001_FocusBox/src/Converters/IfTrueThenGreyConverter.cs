/*
 * True gives light gray; false gives the Color passed as converter parameter, or black when the
 * parameter is missing or not a Color. The value must be a bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class IfTrueThenGreyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return Color.LightGray;
            }
            return parameter is Color color ? color : Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
