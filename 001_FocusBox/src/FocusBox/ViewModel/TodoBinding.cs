/*
 * Holds four settable values with no logic; nothing here validates or relates them.
 */
namespace FocusBox.ViewModel
{
    public class TodoBinding
    {
        public string ProviderKeyName { get; set; }
        public string ExternalName { get; set; }
        public string ExternalId { get; set; }
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        public bool IsTodayAndOverdueTasks { get; set; }
    }
}
