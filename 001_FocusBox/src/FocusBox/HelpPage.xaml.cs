/*
 * Shows the help page and keeps a log-collection flag in step with storage: the stored value is
 * loaded into a bindable property, each toggle writes it back and scrolls down when switched on,
 * and collected logs are pushed only while the stored flag is set.
 */
using Plugin.Settings;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FocusBox.Resx;
using FocusBox.Data;
using FocusBox.ViewModels;
using FocusBox.Dependencies;
using FocusBox.Helpers;


namespace FocusBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HelpPage : ContentPage
    {
        private readonly IStorage storage;
        private bool isCollectLogs;

        private App CurrentApp => Xamarin.Forms.Application.Current as App;
        private ILogTracer tracer => CurrentApp.AppData.LogTracer;

        public bool IsCollectLogs
        {
            get => isCollectLogs;
            set
            {
                // Skipping equal values avoids redundant change notifications, including when the
                // constructor loads the stored flag.
                if (value != isCollectLogs)
                {
                    isCollectLogs = value;
                    OnPropertyChanged(nameof(IsCollectLogs));
                }
            }
        }

        public HelpPage ()
		{
			Title = AppResources.Help_Title;

			InitializeComponent ();

			DependencyService.Get<IFirebase> ().SetScreenView (GetType ().Name);
            storage = Startup.ServiceProvider.GetService<IStorage>();
            IsCollectLogs = storage.IsCollectLogs;
        }

        private async void OnCollectLogsSwitcher(object sender, ToggledEventArgs e)
        {
            // Saves the page property rather than e.Value.
            storage.IsCollectLogs = IsCollectLogs;

            if (IsCollectLogs)
            {                
                await Scroll.ScrollToAsync(
                        0,
                        Sp.Height,
                        true);
            }
        }

        private void OnSendCollectedLogs(object sender, EventArgs e)
        {
            // Reads the stored flag, so nothing is pushed until the toggle handler has saved the
            // choice.
            if (storage.IsCollectLogs)
            {
                tracer.PushCollectedLog();
            }
        }
    }
}
