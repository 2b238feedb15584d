// Stand-in for Xamarin.Forms (not served here): Xamarin.Forms.OnPlatform<T>, the element form of OnPlatform in XAML;
// its value is the first On whose Platform lists Device.RuntimePlatform, else Default, else default(T).
using System.Collections.Generic;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        T @default;
        bool hasDefault;

        public IList<On> Platforms { get; } = new List<On>();

        public T Default
        {
            get => @default;
            set
            {
                hasDefault = true;
                @default = value;
            }
        }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
                if (on.Platform != null && on.Platform.Contains(Device.RuntimePlatform))
                    return (T)XamlConverter.Convert(on.Value, typeof(T));
            return onPlatform.hasDefault ? onPlatform.@default : default(T);
        }
    }
}
