using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FocusBox.ViewModel;
using FocusBox.Data.Todo;
using Microsoft.Extensions.Logging;

namespace FocusBox.Controls.Todo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TodoInTimer : StackLayout
    {
        public ITimerModel Timer
        {
            // Looked up through Application.Current on every get, and null when the current
            // application isn't an App.
            get => (Application.Current as App)?.AppData.Timer;
        }

        public ContextModel CurrentContext
        {
            // Unlike Timer, this has no null-conditional, so a null Timer throws here.
            get => Timer.CurrentContext;
        }

        private TimerPage _timerPage
        {
            get
            {
                return Timer.Page;
            }
        }

        public DashboardModel Dashboard
        {
            get => (Application.Current as App)?.AppData.Dashboard;
        }

        public AppData AppData
        {
            get { return (Application.Current as App)?.AppData; }
        }

        public ObservableCollection<TodoList> TodoLists { get; set; }

        public TodoInTimer()
        {
            // Created before InitializeComponent, so the collection already exists while the
            // XAML-defined children are built.
            TodoLists = new ObservableCollection<TodoList>();
            InitializeComponent();
        }

        private void CompleteTodoItem(object sender, EventArgs args)
        {
            // Both sender and args are ignored; the handler only toggles the tooltip on the
            // timer's page.
            _timerPage.ToggleCompleteTaskTooltip();
        }
    }
}
