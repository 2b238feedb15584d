namespace FocusBox.Data.Todo.Providers.TodoistTodo
{
    public class TodoList
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
