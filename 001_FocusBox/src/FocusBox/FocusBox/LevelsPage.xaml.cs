/*
 * Lets the user page through levels one at a time, starting at the app's current level.
 * ShowLevelDesc handles every change: it stores the shown level in _visibleLevel, swaps the scroll
 * view's content, toggles the buttons and current-level info, and reports the view to analytics.
 * ShowNext and ShowPrev follow the shown level's Next or Previous link, then scroll back to the
 * top.
 */
using FocusBox.Converters;
using FocusBox.Dependencies;
using FocusBox.Logic;
using FocusBox.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LevelsPage : ContentPage
    {
        public ViewModel.DashboardModel Dashboard => (App.Current as App)?.AppData.Dashboard;
        public ViewModel.SettingsModel Settings => (App.Current as App)?.AppData.Settings;
        public Level CurrentLevel => (App.Current as App)?.AppData.CurrentLevel;

        Level _visibleLevel;

        public LevelsPage()
        {
            if (CurrentLevel.EnabledProductivity)
            {
                App.SetAccentColor(ProductivityColorConverter.GetColor(Dashboard.Current.ProductivityAbsolute, false), 100);
            }

            Title = AppResources.Levels_Title;
            // ShowLevelDesc must run after InitializeComponent, since it sets the named controls
            // created here.
            InitializeComponent();

            ShowLevelDesc(CurrentLevel);
            App.TraceCustomEvent("LevelsOpened");

            DependencyService.Get<IFirebase>().SetScreenView(this.GetType().Name);
        }

        void ShowNext(object sender, EventArgs e)
        {
            ShowLevelDesc(_visibleLevel.Next);

            Main.ScrollToAsync(0, 0, true);
        }

        void ShowPrev(object sender, EventArgs e)
        {
            ShowLevelDesc(_visibleLevel.Previous);

            Main.ScrollToAsync(0, 0, true);
        }

        void ShowLevelDesc(Level level)
        {
            // A missing neighbour leaves the page as it was.
            if (level is null)
                return;

            _visibleLevel = level;

            // Levels later than the current one get only the short description, so with current
            // Order 2, level 3 shows short and levels 1–2 show full.
            if (CurrentLevel.Order < level.Order)
                Main.Content = new Controls.Levels.ShortLevelDescriptionControl(level);
            else
                Main.Content = level.GetControl();

            NextButton.IsVisible = level.Next != null;
            PrevButton.IsVisible = level.Previous != null;

            LevelTitle.Text = level.HelpTitle;
            CurrentLevelInfo.IsVisible = _visibleLevel == CurrentLevel;
            CurrentLevelPoints.Text = level.PointsToNextLevel.ToString();

            App.TraceCustomEvent($"Level_{level.Order}_Opened");

            // Appends the order, giving names such as "LevelsPage3".
            DependencyService.Get<IFirebase>().SetScreenView(this.GetType().Name + level.Order);
        }
    }
}
