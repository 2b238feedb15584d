/*
 * A task list with the id and title that the Google Tasks API uses.
 */
namespace FocusBox.Data.Todo.Providers.GoogleTasks
{
    public class TodoList
    {
        public string id { get; set; }
        public string title { get; set; }
    }
}
