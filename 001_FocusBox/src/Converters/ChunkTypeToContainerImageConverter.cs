/*
 * Picks the container image for a chunk type: focused chunks get the packing image and distracted
 * chunks get the focus image, while idle and any other value get the idle image.
 * GetImageSourceForChunkType is static, so code outside bindings can use it.
 */
using FocusBox.Data;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FocusBox.Converters
{
    public class ChunkTypeToContainerImageConverter : IValueConverter
    {
        public static string GetImageSourceForChunkType(ChunkType chunkType)
        {
            switch (chunkType)
            {
                case ChunkType.Focused:
                    return ImageSourceName.PackingImageSource;
                case ChunkType.Distracted:
                    return ImageSourceName.FocusImageSource;
                default:
                    return ImageSourceName.IdleImageSource;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a ChunkType; the unboxing cast throws for null or any other type.
            return GetImageSourceForChunkType((ChunkType)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
