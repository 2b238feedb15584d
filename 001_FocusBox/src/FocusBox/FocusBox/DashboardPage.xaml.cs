/*
 * Code-behind for the dashboard. It builds the context list and dynamics chart once, then
 * refreshes the parts that depend on the current level each time the page appears. BlockUI and
 * UnblockUI copy the block type into the dashboard model's sync and loading flags before the base
 * class handles the frame. The boxes history panel opens and closes in place, and a
 * background-sync spinner is shown or hidden on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FocusBox.Controls;
using FocusBox.Controls.Dashboard;
using FocusBox.Converters;
using FocusBox.Data;
using FocusBox.Dependencies;
using FocusBox.Logic;
using FocusBox.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BasePageWithUIBlocker
    {
        private ContextList contextList;
        private DynamicsChart dynamicsChart;

        public DashboardModel Dashboard => AppData.Dashboard;
        public Level CurrentLevel => AppData.CurrentLevel;

        public DashboardPage()
        {
            // The model receives the page reference before the XAML controls exist.
            Dashboard.Page = this;
            InitializeComponent();
            InitDashboardControls();

            DependencyService.Get<IFirebase>()?.SetScreenView(GetType().Name);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            InitLevelDependentControls();
            await Dashboard.StartNewDayIfPassed();
        }

        public override void BlockUI(BlockType blockType)
        {
            // The |= operator can only set a flag, so a Loading block leaves an active sync flag
            // set; each flag is cleared only by the matching UnblockUI.
            Dashboard.IsSyncRunning |= blockType == BlockType.Syncing;
            Dashboard.IsDataLoading |= blockType == BlockType.Loading;
            base.BlockUI(blockType);
        }

        public override void UnblockUI(BlockType blockType)
        {
            Dashboard.IsSyncRunning &= blockType != BlockType.Syncing;
            // For example, Block(Syncing), then Block(Loading), then Unblock(Syncing) makes
            // IsSyncRunning false while IsDataLoading stays true.
            Dashboard.IsDataLoading &= blockType != BlockType.Loading;
            base.UnblockUI(blockType);
        }

        public void InitDashboardControls()
        {
            // The controls are built only on the first call. Later calls re-render the contexts,
            // close the history panel and refresh the level-dependent parts.
            if (contextList == null)
            {
                contextList = new ContextList(MainGrid);
                ContextListContainer.Content = contextList;
                dynamicsChart = new DynamicsChart(AppData);
                ChartContainer.Content = dynamicsChart;
            }

            contextList.RenderContexts();
            HideBoxes();
            // OnAppearing also runs this, so the level-dependent parts refresh on every
            // appearance.
            InitLevelDependentControls();
        }

        public void InitLevelDependentControls()
        {
            contextList.ReorderContexts();
            contextList.UpdateContextBackground();
            LevelsContainer.Content = new LevelsExplanationV2(AppData);
            ChartContainer.IsVisible = CurrentLevel.EnabledProductivity;
            // Charts update only when they are visible and there are Dordalia items to draw.
            if (ChartContainer.IsVisible && Dashboard.Current.DordaliaItems != null)
            {
                dynamicsChart.UpdateCharts();
            }

            SetBackground();
            if (!CurrentLevel.WelcomeScreenShown)
            {
                ShowLevelWelcome();
            }
        }

        private void SetBackground()
        {
            if (CurrentLevel.EnabledProductivity)
            {
                // Both ends of the gradient come from the absolute productivity value; levels
                // without productivity use the idle colours.
                MainContainer.StartColor = ProductivityColorConverter.GetColor(Dashboard.Current.ProductivityAbsolute, false);
                MainContainer.EndColor = ProductivityColorConverter.GetAltColor(Dashboard.Current.ProductivityAbsolute);
            }
            else
            {
                MainContainer.StartColor = Colors.IdleColor;
                MainContainer.EndColor = Colors.IdleColorAlt;
            }
        }

        private async void ShowLevelWelcome()
        {
            var level = CurrentLevel;
            // The level is marked shown before the modal opens, not after it closes.
            level.SetWelcomeScreenShown();
            await Navigation.PushModalAsync(new Controls.Levels.WelcomeLevelPage(level));
        }

        public void HideTooltip(Tooltip tooltip)
        {
            MainGrid.Children.Remove(tooltip);
        }

        private void ToggleBoxes(object sender, EventArgs e)
        {
            if (HistoryContainer.IsVisible)
            {
                HideBoxes();
                return;
            }

            // Sorted newest first; a null item list gives an empty history instead of an error.
            var dordaliaItems = Dashboard.Current.DordaliaItems?.OrderByDescending(x => x.Time).ToList() ?? new List<DordaliaItem>();
            HistoryContainer.Content = new DordaliaHistory(dordaliaItems, this, MainGrid);
            HistoryContainer.IsVisible = true;
        }

        public void HideBoxes()
        {
            HistoryContainer.IsVisible = false;
            // Dropping the content means the history is rebuilt from current items each time it
            // opens.
            HistoryContainer.Content = null;
        }

        public void ShowBackgroundSync()
        {
            BackgroundSyncIndicator.IsVisible = true;
            BackgroundSyncIndicator.IsRunning = true;
        }

        public void HideBackgroundSync()
        {
            BackgroundSyncIndicator.IsVisible = false;
            BackgroundSyncIndicator.IsRunning = false;
        }
    }
}
