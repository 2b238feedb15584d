using System;

using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Logic;
using FocusBox.ViewModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Levels
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WelcomeLevelPage : ContentPage
	{
        #region Private Fields

        /// <summary>
        /// Falling-images animation built at the end of the constructor; it is restarted each time
        /// the page appears and cancelled, then re-measured, when the layout size changes.
        /// </summary>
        private readonly FallingImagesAnimation animation;

        #endregion // Private Fields

        #region Public Properties

        public AppData AppData
		{
			// Yields null when the current application is not an App instance.
			get { return (Application.Current as App)?.AppData; }
		}

        public Level CurrentLevel { get; private set; }

        public DashboardModel Dashboard
		{
            // Reads the dashboard from the same AppData object that the AppData property returns.
            get { return (Application.Current as App)?.AppData.Dashboard; }
		}

		public SettingsModel Settings
		{
            get { return (Application.Current as App)?.AppData.Settings; }
		}

        #endregion // Public Properties

        #region Construction

        public WelcomeLevelPage(Level currentLevel)
		{
            CurrentLevel = currentLevel;

            Title = Resx.AppResources.WelcomeProductivity_Title;

            InitializeComponent();

            // DependencyService.Get returns null when no platform implementation is registered; in
            // that case the title bar color is left unchanged.
            var titleConfigurator = DependencyService.Get<Dependencies.ITitleBarConfigurator>();
            if (titleConfigurator != null)
            {
                var color = TimerStateToBackgroundColorConverter.GetColor(TimerState.Focused);
                // The converter's channels are doubles from 0 to 1, so R, G and B are scaled to
                // 0–255, while alpha is scaled by 100; for example, an opaque color with A = 1
                // passes 100.
                titleConfigurator.SetBackgroundColor((byte)(100 * color.A),
                    (byte)(255 * color.R), (byte)(255 * color.G), (byte)(255 * color.B));
            }

            // These embedded resources from the App assembly make up the pool of icons that fall.
            var images = new ImageSource[]
            {
                ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Arrow.png", typeof(App)),
                ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Cash.png", typeof(App)),
                ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Check.png", typeof(App)),
                ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Doc.png", typeof(App)),
                ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Smile.png", typeof(App)),
                ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Sun.png", typeof(App)),
                ImageSource.FromResource("FocusBox.Assets.Falling.Positive.ic16Wallet.png", typeof(App)),
            };

            // TimeSource and TimeTarget come from the XAML, so this must follow
            // InitializeComponent; the images are supplied through a delegate, and the second
            // delegate always returns false.
            animation = new FallingImagesAnimation(TimeSource, TimeTarget, () => images, () => false);
        }

        #endregion // Construction

        #region Public Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, and the condition passed always returns true.
            animation.StartFallingCycle(() => true);
        }

        #endregion // Public Methods

        #region Private Methods

        // Perform a recalculation of the target Y positions when the layout size changes
        private async void OnSizeChanged(object sender, EventArgs e)
        {
            // The field is set only at the end of the constructor, so a size change raised before
            // that sees null and is ignored.
            if (animation == null)
                return;

            // Pause the current animation cycle
            animation.CancelAllAnimations();

            // Need to reacquire the end positions since the screen changed size.
            await animation.CalculateFallingObjectsFinishY();
        }

        #endregion // Private Methods
    }
}
