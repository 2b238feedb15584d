/*
 * A dashboard frame that shows a list of history items and can swap that list for an add-items
 * panel, which is created only on first use. The constructor sizes the list from the item count
 * and wraps the items in a model that the edit page also receives. The two toggle methods flip the
 * title colors and the visibility of the list and panel in opposite directions. After items are
 * added, the dashboard refreshes its level-dependent controls and the model binding is raised
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FocusBox.Dependencies;
using FocusBox.Data;
using FocusBox.Logic;
using FocusBox.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DordaliaHistory : Frame
    {
        private readonly DashboardPage dashboardPage;
        private readonly Grid dashboardGrid;

        public double HistoryListViewHeight { get; set; }
        public double HistoryListViewRowHeight { get { return 33; } }

        public AppData AppData { get { return App.Current as App == null ? null : (App.Current as App).AppData; } }

        private AddBoxes addBoxes;

        public DordaliaHistoryModel DordaliaHistoryModel { get; set; }

        /// <summary>
        /// Childcontrol of DashboardPage
        /// </summary>
        /// <param name="dordaliaItems"></param>
        /// <param name="dashboardPage"></param>
        public DordaliaHistory(List<DordaliaItem> dordaliaItems, DashboardPage dashboardPage, Grid dashboardGrid)
        {
            var minHeight = dordaliaItems.Count * HistoryListViewRowHeight;
            // The height is the item count times 33, capped at 100 rows: 5 items give 165, and 200
            // items give 3300.
            HistoryListViewHeight = Math.Min(minHeight, 100 * HistoryListViewRowHeight);
            this.dashboardPage = dashboardPage;
            this.dashboardGrid = dashboardGrid;
            DordaliaHistoryModel = new DordaliaHistoryModel(dordaliaItems);
            InitializeComponent();

            DependencyService.Get<IFirebase>().SetScreenView(GetType().Name);
            App.TraceCustomEvent("DordaliaHistoryOpened");
            
            DordaliaItemsListView.Scrolled += DordaliaItemsListView_Scrolled;
        }


        private void OnChunkSelected(object sender, EventArgs e)
        {
            // Clearing the selection means a tapped row does not stay selected and can be tapped
            // again.
            DordaliaItemsListView.SelectedItem = null;
        }


        private async void OnEditChunk(object sender, EventArgs e)
        {
            DordaliaItemsListView.SelectedItem = null;
            // The tapped control's BindingContext is the row's item, and the shared model is
            // passed so the edit page works on the same collection.
            var dordaliaItem = ((BindableObject)sender).BindingContext as DordaliaItem;
            await Navigation.PushAsync(new ChunkPage(dordaliaItem, DordaliaHistoryModel));
        }


        private async void OnDeleteChunk(object sender, EventArgs e)
        {
            DordaliaItemsListView.SelectedItem = null;
            var dordaliaItem = ((BindableObject)sender).BindingContext as DordaliaItem;
            // The item is removed only when the user confirms, so cancelling leaves the list
            // unchanged.
            if (await App.DisplayAppConfirmAlert(Resx.AppResources.Box_Delete_Title, Resx.AppResources.Undone_operation, Resx.AppResources.Delete, Resx.AppResources.Cancel, nameof(OnDeleteChunk)))
            {
                DordaliaHistoryModel.DeleteItem(dordaliaItem);
            }
        }

        private void HideBoxes(object sender, EventArgs e)
        {
            this.dashboardPage.HideBoxes();
        }
        
        void DordaliaItemsListView_Scrolled(object sender, ScrolledEventArgs e)
        {
            // The height is recomputed from the current count, so the list follows deletions; for
            // example, 3 items at a row height of 33 give 99.
            var actualHeight = DordaliaHistoryModel.DordaliaItems.Count * DordaliaItemsListView.RowHeight;

            if (actualHeight != this.DordaliaItemsListView.Height)
            {
                this.DordaliaItemsListView.HeightRequest = actualHeight;
            }
        }

        public void ToggleHistory(object sender, EventArgs e)
        {
            // This runs only while the add panel exists and is showing, so tapping the history
            // title while the history is already shown does nothing.
            if (addBoxes == null || !addBoxes.IsVisible) return;
            addBoxes.IsVisible = !addBoxes.IsVisible;
            NoBoxesLabel.IsVisible = DordaliaHistoryModel.NoChunks;
            HistoryTitle.TextColor = Color.Black;
            AddBoxesTitle.TextColor = Color.Gray;
            DordaliaItemsListView.IsVisible = true;
        }

        /// <summary>
        /// Called from DashboardPage after adding Boxes
        /// </summary>
        public void ToggleHistoryAfterAddBoxes()
        {
            dashboardPage.InitLevelDependentControls();
            // Raising the change for the model property makes its bindings read it again.
            OnPropertyChanged("DordaliaHistoryModel");
        }

        void ToggleAddBoxes(object sender, EventArgs e)
        {
            // Nothing changes when the feature check returns false.
            if (!AppData.CheckAndShowFeatureTooltip(Feature.ManualAddChunk, dashboardGrid, true)) return;

            if (addBoxes == null)
            {
                // The panel is built once, starts hidden, and is inserted at index 2 of the main
                // stack; later calls reuse it.
                addBoxes = new AddBoxes(this) { IsVisible = false };
                MainStack.Children.Insert(2, addBoxes);
            }

            if (addBoxes.IsVisible) return;

            addBoxes.IsVisible = !addBoxes.IsVisible;
            HistoryTitle.TextColor = Color.Gray;
            AddBoxesTitle.TextColor = Color.Black;
            DordaliaItemsListView.IsVisible = false;
            NoBoxesLabel.IsVisible = false;
        }
    }
}
