using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using FocusBox.Controls;
using FocusBox.Controls.Todo;
using FocusBox.Data;
using FocusBox.Data.Todo;
using FocusBox.Dependencies;
using FocusBox.Model;
using FocusBox.ViewModel;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FocusBox
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("TodoBindingsPage.xaml")]
    public partial class TodoBindingsPage
    {
        /// <summary>
        /// Read from the running App on every access rather than cached; the ?. yields null when
        /// Application.Current is not an App.
        /// </summary>
        public DashboardModel Dashboard => 
            (Application.Current as App)?.AppData.Dashboard;
        public AppData AppData => 
            (Application.Current as App)?.AppData;
        public ContextModel Context { get; }
        public ObservableCollection<TodoList> TodoLists { get; set; }

        public TodoBindingsPage(ContextModel context)
        {
            Context = context;
            Title = Context.Name;
            TodoLists = new ObservableCollection<TodoList>();
            // Must run before the loop, since MainContainer and MainGrid are created by the XAML
            // loader.
            InitializeComponent();
            foreach (var todoProvider in TodoProvider.All.Values)
                MainContainer.Children.Add(new TodoBindingControl(Context, todoProvider, MainGrid));
            DependencyService.Get<IFirebase>().SetScreenView(GetType().Name);
        }

        public void SetBackground()
        {
            Color startColor;
            Color endColor;
            // With productivity enabled, both gradient ends derive from the current absolute
            // productivity; otherwise fixed idle colors are used.
            if (AppData.CurrentLevel.EnabledProductivity)
            {
                startColor = Converters.ProductivityColorConverter.GetColor(Dashboard.Current.ProductivityAbsolute, false);
                endColor = Converters.ProductivityColorConverter.GetAltColor(Dashboard.Current.ProductivityAbsolute);
            }
            else
            {
                startColor = Colors.IdleColor;
                endColor = Colors.IdleColorAlt;
            }
            MainContainer.StartColor = startColor;
            MainContainer.EndColor = endColor;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Recomputed on each appearance so that returning to the page shows the latest
            // productivity.
            SetBackground();
        }
    }
}
