using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

using FocusBox.ViewModel;
using FocusBox.Data;

namespace FocusBox.Controls.Todo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TodoListControl : Frame
    {

        Grid dashboardGrid;
        /// <summary>
        /// Copied into each new item's DueDate; null leaves new items without a due date.
        /// </summary>
        private readonly DateTime? _date;
        /// <summary>
        /// Stays null until the name first becomes empty, then is reused, which is why every use is
        /// null-checked.
        /// </summary>
        private Label _validationLabel;

        public string Title { get; set; }

        public AppData AppData => (Application.Current as App)?.AppData;
        public ContextModel Context { get; }
        public TodoListControl(ContextModel context, DateTime? date, string title, Grid dashboardGrid)
        {
            this._date = date;
            this.Title = title;
            this.Context = context;
            this.dashboardGrid = dashboardGrid;

            this.InitializeComponent();
        }

        void OnCreateTodoItem(object sender, EventArgs e)
        {
            this.AddCreateTodoButton.IsVisible = false;
            if (this._validationLabel != null)
            {
                this._validationLabel.IsVisible = false;
            }
            this.TodoItemForm.IsVisible = true;
            this.TodoItemName.Focus();
        }

        async void SaveTodoItem(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TodoItemName.Text))
            {
                return;
            }

            var sortOrder = this.TodoItemsList.Children.Count > 0
                ? ((this.TodoItemsList.Children[this.TodoItemsList.Children.Count - 1]).BindingContext as TodoItem).SortOrder + 1
                : 1;

            var todoItem = new TodoItem
            {
                Name = TodoItemName.Text,
                CreateDate = AppData.Now,
                DueDate = _date,
                ContextId = Context.Id,
                SortOrder = sortOrder
            };

            // The row appears before the save runs, and the form stays open for the next entry.
            TodoItemsList.Children.Add(new TodoListItemControl(Context, todoItem, dashboardGrid));
            this.TodoItemName.Text = "";
            if (this._validationLabel != null)
            {
                this._validationLabel.IsVisible = false;
            }

            // The local save finishes before the remote push starts.
            await AppData.SaveLocal(todoItem: todoItem);
            await AppData.PushRemoteMetaData();
        }

        void OnTodoNameChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                this.TodoItemName.FontAttributes = FontAttributes.Bold;

                if (this._validationLabel == null)
                {
                    this._validationLabel = new Label
                    {
                        Text = Resx.AppResources.TodoList_Todo_Item_Note,
                        TextColor = Color.Red,
                    };

                    // Index 2 requires the form to have at least two children already.
                    this.TodoItemForm.Children.Insert(2, this._validationLabel);
                }

                this._validationLabel.IsVisible = true;
            }
            else
            {
                this.TodoItemName.FontAttributes = FontAttributes.None;

                if (this._validationLabel != null)
                {
                    this._validationLabel.IsVisible = false;
                }
            }
        }

        void CancelTodoItem(object sender, EventArgs e)
        {
            this.AddCreateTodoButton.IsVisible = true;
            this.TodoItemForm.IsVisible = false;
        }

        public void RenderTodoItem(TodoItem todoItem)
        {
            // Nothing is persisted here, unlike SaveTodoItem.
            TodoItemsList.Children.Add(new TodoListItemControl(Context, todoItem, dashboardGrid
));
        }
    }
}
