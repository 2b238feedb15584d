using FocusBox.Resx;

namespace FocusBox.Data.Todo
{
    public class TodoList
    {
        public string ExternalId { get; set; }
        public string Title { get; set; }
        public bool Connected { get; set; }

        /// <summary>
        /// A null or empty provider title becomes the localized TaskList_Noname text; Connected is
        /// not set and stays false.
        /// </summary>
        public static TodoList FromGoogleTodoList(Providers.GoogleTasks.TodoList googleTodoList)
        {
            return new TodoList
            {
                Title = string.IsNullOrEmpty(googleTodoList.title)
                    ? AppResources.TaskList_Noname
                    : googleTodoList.title,
                ExternalId = googleTodoList.id
            };
        }

        /// <summary>
        /// Same mapping, reading the provider's name field instead of title.
        /// </summary>
        public static TodoList FromMicrosoftTodoList(Providers.MicrosoftTodo.TodoList microsoftTodoList)
        {
            return new TodoList
            {
                Title = string.IsNullOrEmpty(microsoftTodoList.name)
                    ? AppResources.TaskList_Noname
                    : microsoftTodoList.name,
                ExternalId = microsoftTodoList.id
            };
        }

        public static TodoList FromTodoistTodoList(Providers.TodoistTodo.TodoList todoistProject)
        {
            return new TodoList
            {
                Title = string.IsNullOrEmpty(todoistProject.name)
                    ? AppResources.TaskList_Noname
                    : todoistProject.name,
                ExternalId = todoistProject.id
            };
        }
    }
}
