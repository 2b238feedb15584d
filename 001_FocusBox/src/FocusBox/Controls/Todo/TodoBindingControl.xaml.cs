using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using FocusBox.Data;
using FocusBox.Data.Todo;
using FocusBox.Helpers;
using FocusBox.Logic;
using FocusBox.Resx;
using FocusBox.ViewModel;

namespace FocusBox.Controls.Todo
{
    public partial class TodoBindingControl : Frame
    {
        #region Data

        /// <summary>
        /// Grid passed to the feature tooltip check so the tooltip has a place to appear.
        /// </summary>
        private readonly Grid mainGrid;

        public DashboardModel Dashboard => (Application.Current as App)?.AppData.Dashboard;

        public AppData AppData => (Application.Current as App)?.AppData;

        public ContextModel Context { get; }

        public TodoProvider TodoProvider { get; set; }

        public ObservableCollection<TodoList> TodoLists { get; set; }

        #endregion

        public TodoBindingControl(ContextModel context, TodoProvider todoProvider, Grid mainGrid)
        {
            Context = context;
            TodoProvider = todoProvider;
            this.mainGrid = mainGrid;
            TodoLists = new ObservableCollection<TodoList>();

            InitializeComponent();
        }

        private async void ConnectExternalLists(object sender, System.EventArgs e)
        {
            // Lists are loaded only when the tooltip check returns true, or when the provider's
            // name is "TestTodoProvider" in any letter case.
            if (AppData.CheckAndShowFeatureTooltip(Feature.Tasks, mainGrid, true) ||
                TodoProvider.Name.Equals("TestTodoProvider", System.StringComparison.InvariantCultureIgnoreCase))
            {
                SignInLabel.IsVisible = true;
                SignInIndicator.IsVisible = true;
                SignInIndicator.IsRunning = true;

                // ShowTodoLists is handed to the provider as a callback and hides the spinner
                // itself; a null result means no callback will come, so the spinner is hidden
                // here.
                if (await TodoProvider.GetLists(ShowTodoLists) == null)
                    HideListLoadingProgress();

                App.TraceCustomEvent("ProviderSelected");
            }
        }

        private void HideListLoadingProgress()
        {
            SignInLabel.IsVisible = false;
            SignInIndicator.IsVisible = false;
            SignInIndicator.IsRunning = false;
        }

        private void ShowTodoLists(System.Collections.Generic.IEnumerable<TodoList> lists)
        {
            this.HideListLoadingProgress();

            this.TodoListsView.IsVisible = true;
            this.SaveButton.IsVisible = true;
            this.DisconnectButton.IsVisible = true;

            // The switch starts on if any binding for this provider has the overdue flag, because
            // on save the one switch value is applied to every connected list of the provider.
            OverdueSwitch.IsToggled = Context.TodoBindings != null && Context.TodoBindings.Any(x => x.IsTodayAndOverdueTasks && x.ProviderKeyName.Equals(TodoProvider.Name, System.StringComparison.CurrentCultureIgnoreCase));

            foreach (var externalTodoList in lists)
            {
                // A list shows as connected when a binding with the same ExternalId and provider
                // name exists in this context.
                var toggle = Context.TodoBindings != null &&
                             Context.TodoBindings.Any(x => x.ExternalId == externalTodoList.ExternalId &&
                                                           x.ProviderKeyName.Equals(TodoProvider.Name, System.StringComparison.CurrentCultureIgnoreCase));

                externalTodoList.Connected = toggle;
                this.TodoLists.Add(externalTodoList);
            }
        }

        private async void OnBindingsSaved(object sender, System.EventArgs e)
        {
            foreach (var todoList in TodoLists)
            {
                // Finds this list's binding, if any; null when the context has no bindings yet.
                TodoBinding todoBinding = Context.TodoBindings?.FirstOrDefault(x => x.ExternalId == todoList.ExternalId && x.ProviderKeyName == TodoProvider.Name);
                if (todoList.Connected)
                {
                    if (todoBinding == null)
                    {
                        if (Context.TodoBindings == null)
                            Context.TodoBindings = new System.Collections.Generic.List<TodoBinding>();

                        Context.TodoBindings.Add(new TodoBinding { ExternalId = todoList.ExternalId, ExternalName = todoList.Title, ProviderKeyName = TodoProvider.Name, IsTodayAndOverdueTasks = OverdueSwitch.IsToggled });

                        App.TraceCustomEvent("ConnectedTodoList");
                    }
                    else
                    {
                        // An already bound list keeps its binding and only takes the current
                        // overdue switch value.
                        todoBinding.IsTodayAndOverdueTasks = OverdueSwitch.IsToggled;
                    }
                }
                else
                {
                    if (todoBinding != null)
                    {
                        Context.TodoBindings.Remove(todoBinding);
                        App.TraceCustomEvent("RemovedTodoList");
                    }
                }
            }

            if (Context.TodoBindings != null)
            {
                // Bindings missing a provider, id or name are dropped for every provider, and an
                // emptied list is stored as null to match the null checks above.
                Context.TodoBindings.RemoveAll(x => x.ProviderKeyName == null || x.ExternalId == null || x.ExternalName == null);

                if (!Context.TodoBindings.Any())
                    Context.TodoBindings = null;
            }

            // The context is saved locally before the metadata push, and listeners are notified
            // only after both finish.
            await AppData.SaveLocal(null, Context);
            await AppData.PushRemoteMetaData();

            App.TraceCustomEvent("TodoBindingsSaved");

            Context.TodoBindingsChanged?.Invoke(this, System.EventArgs.Empty);

            await NavigateBack();
        }

        private async void OnBindingsDisconnect(object sender, System.EventArgs args)
        {
            TodoProvider.ClearAuthorization();
            await AppData.DeleteProviderDataLocal(TodoProvider);
            App.TraceCustomEvent("TodoProviderDisconnected");

            await NavigateBack();
        }

        private async System.Threading.Tasks.Task NavigateBack()
        {
            // A modal is popped first if present; otherwise the top pushed page is popped, and
            // with both stacks empty nothing happens.
            if (Navigation.ModalStack.Count > 0)
                await Navigation.PopModalAsync();
            else if (Navigation.NavigationStack.Count > 0)
                await Navigation.PopAsync();
        }
    }
}
