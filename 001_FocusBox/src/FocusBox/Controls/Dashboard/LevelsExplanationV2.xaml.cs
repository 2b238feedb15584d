/*
 * Shows level progress from the given app data, opens the levels page when the tooltip is tapped,
 * and re-raises the remaining-points value whenever a label's property changes.
 */
using System;
using System.ComponentModel;
using FocusBox.Logic;
using FocusBox.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LevelsExplanationV2 : Frame
    {
        public AppData AppData { get; private set; }

        public Level CurrentLevel => AppData?.CurrentLevel;

        /// <summary>
        /// Level threshold minus the dashboard total, e.g. 500 - 320 gives 180.
        /// </summary>
        public int PointsToEndLevel => CurrentLevel.PointsToNextLevel - AppData.Dashboard.Total.Dordalia;

        public LevelsExplanationV2(AppData appData)
        {
            AppData = appData;
            InitializeComponent();
        }

        private void OnDashboardLevelTooltipTapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new LevelsPage());
            App.TraceCustomEvent("OnDashboardLevelTooltip");
        }

        private void NotVisibleLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A computed property never raises its own change notice, so this makes bindings read
            // it again.
            OnPropertyChanged(nameof(PointsToEndLevel));
        }
    }
}
