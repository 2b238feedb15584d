/*
 * True for any chunk type other than Focused; null or a value that is not a ChunkType gives false,
 * which keeps the element hidden.
 */
using FocusBox.Data;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class NoneFocusedChunkToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ChunkType chunkType && chunkType != ChunkType.Focused;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
