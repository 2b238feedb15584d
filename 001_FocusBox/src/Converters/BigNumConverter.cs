/*
 * Shortens numbers for display with at most one decimal: 1,240 becomes "1.2k" and 2,000,000
 * becomes "2M", while values below 1,000 are shown in full. Binding is one-way, because
 * ConvertBack returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class BigNumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = System.Convert.ToDouble(value);
            // Abs lets negative values shorten as well: -1,500 gives "-1.5k".
            if (Math.Abs(number) >= 1000000)
            {
                return (number / 1000000).ToString("0.#", culture) + "M";
            }
            if (Math.Abs(number) >= 1000)
            {
                return (number / 1000).ToString("0.#", culture) + "k";
            }
            return number.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
