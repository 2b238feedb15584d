/*
 * Shows a snapshot of the app's session events as a list. Tapping a row's layout toggles extra
 * detail labels for that event, and typing in a search bar highlights events whose titles match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FocusBox.Data;
using Xamarin.Forms;

namespace FocusBox
{
    public partial class SessionEventsPage
    {
        public ViewModel.AppData AppData => (Application.Current as App)?.AppData;
        
        public ViewModel.DashboardModel Dashboard => (Application.Current as App)?.AppData.Dashboard;
        
        public SessionEventsPage()
        {
            Title = Resx.AppResources.Errors;

            // The collection copies the events at construction time, so events recorded later do
            // not appear until the page is recreated. It is filled before InitializeComponent so
            // it is already set when the page's markup loads.
            SessionEvents = new ObservableCollection<SessionEvent>(ViewModel.AppData.SessionEvents);

            InitializeComponent();
        }

        public ObservableCollection<SessionEvent> SessionEvents { get; set; }


        /// <summary>
        /// Tapping a row toggles its details: if any marked labels are present they are all
        /// removed, otherwise five are appended. The sender must be a StackLayout or nothing
        /// happens.
        /// </summary>
        private void ToggleErrorMessage(object sender, EventArgs e)
        {
            var selectedItem = (sender as StackLayout);
            if (selectedItem == null) return;
            
            // Detail labels are recognised only by this StyleId marker, which every label added
            // below carries.
            var labels = selectedItem.Children.Where(x => x.StyleId == "sessionEventMessage").ToList();
            if (labels.Any())
            {
                // labels are shown, so remove them.
                foreach (var item in labels)
                {
                    selectedItem?.Children.Remove(item);
                }
            }
            else
            {
                // no labels are shown, so show them for this item
                var selectedEvent = selectedItem.BindingContext as SessionEvent;
                if (selectedEvent != null)
                {
                    {
                        // The order is caller member, file path, line number, message, then stack
                        // trace.
                        selectedItem.Children.Add(new Xamarin.Forms.Label()
                            { Text = selectedEvent.CallerMemberName, FontSize = 11, StyleId = "sessionEventMessage" });
                        selectedItem.Children.Add(new Xamarin.Forms.Label()
                            { Text = selectedEvent.CallerFilePath, FontSize = 11, StyleId = "sessionEventMessage" });
                        selectedItem.Children.Add(new Xamarin.Forms.Label()
                            { Text = selectedEvent.CallerLineNumber.ToString(), FontSize = 11, StyleId = "sessionEventMessage" });
                        selectedItem.Children.Add(new Xamarin.Forms.Label()
                            { Text = selectedEvent.Message, FontSize = 11, StyleId = "sessionEventMessage" });
                        selectedItem.Children.Add(new Xamarin.Forms.Label()
                            { Text = selectedEvent.StackTrace, FontSize = 11, StyleId = "sessionEventMessage" });
                    }
                }
            }
            
            (selectedItem.Parent as ViewCell)?.ForceUpdateSize();
        }

        
        private void OnTextChanged(object sender, EventArgs e)
        {
            var searchbar = (SearchBar) sender;

            foreach (var item in SessionEvents)
            {
                // A match needs at least three typed characters and a case-insensitive substring
                // hit. For example, "NET" marks "Network error" red. Shorter text resets every
                // item to white.
                if ( searchbar.Text.Length >= 3 && item.Title.ToLowerInvariant().Contains(searchbar.Text.ToLowerInvariant()) )
                {
                    item.BackgroundColor = Color.Red;
                }
                else
                {
                    item.BackgroundColor = Color.White;
                }
            }
        }
    }
}
