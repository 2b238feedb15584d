using FocusBox.Data;
using FocusBox.Helpers;
using FocusBox.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox.Controls.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContextListItem : StackLayout
    {
        Grid dashboardGrid;
        ContextDetails details;

        public ContextModel FocusContext { get; private set; }
        
        public AppData AppData => (Application.Current as App)?.AppData;

        public ContextListItem(ContextModel focusContext, Grid dashboardGrid)
        {
            this.dashboardGrid = dashboardGrid;
            FocusContext = focusContext;

            InitializeComponent();
        }

        void StartContext(object sender, EventArgs args)
        {
            AppData.SetCurrentContext(FocusContext, null);
        }

        async void ToggleContextDetails(object sender, EventArgs args)
        {
            if (details == null)
            {
                // Only the date part of AppData.Now is passed, so the items loaded are today's for
                // this context's Id.
                FocusContext.TodoItems = await AppData.GetTodoItems(AppData.Now.Date, FocusContext.Id);
                // Another tap during the await may already have built the details, so returning
                // here keeps a single details view.
                if (details != null)
                    return;
                // Created hidden so that the toggle below shows it on this first tap.
                details = new ContextDetails(FocusContext, dashboardGrid) { IsVisible = false };
                MainContainer.Children.Add(details);
            }
            details.IsVisible = !details.IsVisible;
        }

        public void UpdateScheduledContextBindings()
        {
            OnPropertyChanged("FocusContext");
            // "t" is the current culture's short time pattern, and an unset scheduled start time
            // clears the label.
            ScheduledContextStartTimeLabel.Text = DeviceParameters.ScheduledContextStartTime.HasValue ? DeviceParameters.ScheduledContextStartTime.Value.ToString("t") : "";
            FocusContext.InvokeIsScheduledContextPropertyChanged();
        }
    }
}
