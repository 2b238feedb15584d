/*
 * Maps an absolute productivity onto a four-step colour scale, used by bindings and by code such
 * as the app's accent colour. GetColor and GetAltColor share the same thresholds and differ only
 * in the shade they return.
 */
using FocusBox.Data;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class ProductivityColorConverter : IValueConverter
    {
        private const string LightIdleParameter = "lightIdle";

        /// <summary>
        /// Colour of a productivity (1 = daily target reached); lightIdle gives a lighter colour for no productivity
        /// </summary>
        public static Color GetColor(double productivityAbsolute, bool lightIdle)
        {
            // Zero or negative means no productivity; the light variant is the neutral colour.
            if (productivityAbsolute <= 0)
            {
                return lightIdle ? Colors.NeutralColor : Colors.IdleColor;
            }
            // Example: 0.2 gives bad, 0.5 gives packing, and both 0.75 and 1.4 give the focus
            // colour.
            if (productivityAbsolute < 0.25)
            {
                return Colors.BadColor;
            }
            if (productivityAbsolute < 0.75)
            {
                return Colors.PackingColor;
            }
            return Colors.FocusColor;
        }

        /// <summary>
        /// Uses the same thresholds as GetColor but returns the alternate shade of each colour, and
        /// has no light-idle option.
        /// </summary>
        public static Color GetAltColor(double productivityAbsolute)
        {
            if (productivityAbsolute <= 0)
            {
                return Colors.IdleColorAlt;
            }
            if (productivityAbsolute < 0.25)
            {
                return Colors.BadColorAlt;
            }
            if (productivityAbsolute < 0.75)
            {
                return Colors.PackingColorAlt;
            }
            return Colors.FocusColorAlt;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The light idle colour is chosen only when the parameter equals the string
            // "lightIdle"; the value must be a boxed double.
            return GetColor((double)value, Equals(parameter, LightIdleParameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
