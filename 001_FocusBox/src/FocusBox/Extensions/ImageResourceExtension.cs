/*
 * XAML markup extension that turns an embedded resource name into an ImageSource, looked up in the
 * assembly that contains App. A null Source gives null.
 */
using System;
using Xamarin.Forms;

namespace FocusBox.Extensions
{
    /// <summary>
    /// Расширитель подстановки изображений на основе хранимых ресурсов
    /// </summary>
    [ContentProperty("Source")]
    public class ImageResourceExtension : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }

            return ImageSource.FromResource(Source, typeof(App));
        }
    }
}
