/*
 * Maps a chunk type to its localized label for one-way bindings.
 */
using FocusBox.Data;
using FocusBox.Resx;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class ChunkStateToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast to ChunkType? turns null or any value that is not a ChunkType into null,
            // which falls to the default branch and gives an empty string.
            switch (value as ChunkType?)
            {
                case ChunkType.Focused:
                    return XAMLResources.ChunkType_Focused;
                case ChunkType.Distracted:
                    return XAMLResources.ChunkType_Distracted;
                case ChunkType.Idle:
                    return XAMLResources.ChunkType_Idle;
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
