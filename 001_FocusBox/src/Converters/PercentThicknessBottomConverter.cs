/*
 * Turns a bar's relative value into a bottom margin as tall as the bar height from
 * PercentHeightConverter, raising an element by that height; the parameter must be the bar's
 * SimpleCol.
 */
using FocusBox.Controls;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class PercentThicknessBottomConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new Thickness(0, 0, 0, PercentHeightConverter.GetBarHeight((double)value, (SimpleCol)parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
