using FocusBox.Controls;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class PercentHeightConverter : IValueConverter
    {
        /// <summary>
        /// Height of the chart row; the bars take it without the title row and the number above the highest bar
        /// </summary>
        public static readonly GridLength DefaultChartHeight = new GridLength(160);

        private const double TitleRowHeight = 22;

        private const double NumberHeight = 20;

        internal static double GetBarHeight(double dordaliaRelative, SimpleCol column)
        {
            if (column.MaxDordaliaRelative <= 0)
            {
                return 0;
            }
            return dordaliaRelative / column.MaxDordaliaRelative * (DefaultChartHeight.Value - TitleRowHeight - NumberHeight);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetBarHeight((double)value, (SimpleCol)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
