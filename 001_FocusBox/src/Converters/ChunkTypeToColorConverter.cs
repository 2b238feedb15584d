/*
 * Gives each chunk type a colour: focused and distracted each have their own, while idle and any
 * undefined enum value fall back to the idle colour. GetColor is static, so code outside bindings
 * can share the same mapping.
 */
using FocusBox.Data;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class ChunkTypeToColorConverter : IValueConverter
    {
        public static Color GetColor(ChunkType chunkType)
        {
            switch (chunkType)
            {
                case ChunkType.Focused:
                    return Colors.FocusColor;
                case ChunkType.Distracted:
                    return Colors.BadColor;
                default:
                    return Colors.IdleColor;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a ChunkType; the unboxing cast throws for null or any other type.
            return GetColor((ChunkType)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
