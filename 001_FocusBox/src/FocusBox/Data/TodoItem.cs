using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace FocusBox.Data
{
    public class TodoItem : INotifyPropertyChanged
    {
        private bool isCompleted;
        private int lengthSeconds;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public string ExternalId { get; set; }
        public string ExternalListId { get; set; }
        public string ProviderKeyName { get; set; }
        public string ContextId { get; set; }
        public string Name { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? CompleteDate { get; set; }
        public TodoTaskStatus TaskStatus { get; set; }
        public bool IsRecurring { get; set; }
        public int SortOrder { get; set; }
        public bool? deleted { get; set; }

        public bool IsCompleted
        {
            get => isCompleted;
            set { isCompleted = value; OnPropertyChanged(); }
        }

        public int LengthSeconds
        {
            get => lengthSeconds;
            // TimePassed is computed from LengthSeconds, so its change is raised here as well; for
            // example, 90 seconds gives 1 minute 30.
            set { lengthSeconds = value; OnPropertyChanged(); OnPropertyChanged(nameof(TimePassed)); }
        }

        [JsonIgnore]
        public TimeSpan TimePassed => TimeSpan.FromSeconds(LengthSeconds);

        /// <summary>
        /// The same task of a todo provider: same provider and external id.
        /// </summary>
        public static IEqualityComparer<TodoItem> ExternalComparer { get; } = new ExternalIdComparer();

        /// <summary>
        /// Copies the provider's values (second) into the stored item (first).
        /// </summary>
        public static Action<TodoItem, TodoItem> CopyAction { get; } = (target, source) =>
        {
            target.Name = source.Name;
            target.DueDate = source.DueDate;
            target.IsRecurring = source.IsRecurring;
            // Id, ContextId, SortOrder, LengthSeconds and the other local fields stay as they are.
            // IsCompleted goes through its setter, so bound views are notified.
            target.IsCompleted = source.IsCompleted;
        };

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private class ExternalIdComparer : IEqualityComparer<TodoItem>
        {
            public bool Equals(TodoItem x, TodoItem y)
            {
                // Two items with a null ExternalId are never equal, not even one instance compared
                // with itself. Case is ignored for both the id and the provider.
                return x != null && y != null && x.ExternalId != null
                    && string.Equals(x.ExternalId, y.ExternalId, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(x.ProviderKeyName, y.ProviderKeyName, StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(TodoItem obj)
            {
                // Hashes only the lower-cased external id, which agrees with the case-insensitive
                // Equals; items that differ only in provider share a hash, and Equals tells them
                // apart.
                return (obj.ExternalId ?? string.Empty).ToLowerInvariant().GetHashCode();
            }
        }
    }
}
