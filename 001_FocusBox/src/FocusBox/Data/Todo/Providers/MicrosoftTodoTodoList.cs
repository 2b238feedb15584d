namespace FocusBox.Data.Todo.Providers.MicrosoftTodo
{
    /// <summary>
    /// Shape of one task folder in the "value" array.
    /// </summary>
    public class TodoList
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
