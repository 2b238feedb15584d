// Stand-in for MediaManager.Forms (not served here): VideoView, not drawn; setting Source plays it through CrossMediaManager.Current.
using MediaManager.Video;
using Xamarin.Forms;

namespace MediaManager.Forms
{
    public class VideoView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(object), typeof(VideoView), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (newValue != null)
                        CrossMediaManager.Current.Play(newValue.ToString());
                });

        /// <summary>
        /// Stored only in this stub: nothing reads ShowControls or VideoAspect, while the real
        /// VideoView applies both to the native player view.
        /// </summary>
        public static readonly BindableProperty ShowControlsProperty =
            BindableProperty.Create(nameof(ShowControls), typeof(bool), typeof(VideoView), false);

        public static readonly BindableProperty VideoAspectProperty =
            BindableProperty.Create(nameof(VideoAspect), typeof(VideoAspectMode), typeof(VideoView), VideoAspectMode.AspectFit);

        public object Source
        {
            get => GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool ShowControls
        {
            get => (bool)GetValue(ShowControlsProperty);
            set => SetValue(ShowControlsProperty, value);
        }

        public VideoAspectMode VideoAspect
        {
            get => (VideoAspectMode)GetValue(VideoAspectProperty);
            set => SetValue(VideoAspectProperty, value);
        }
    }
}
