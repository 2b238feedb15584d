using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FocusBox.Data;

namespace FocusBox.ViewModel
{
    public class ContextModel : INotifyPropertyChanged
    {
        private string name;
        private DateTime? lastActivityTime;
        private string mostRecentDeviceName;
        private Step currentStep;
        private TodoItem currentTodoItem;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Current copies the dashboard's start date and period type, so both compare items over
        /// the same window. Total has no end and accepts every item.
        /// </summary>
        private ContextModel(DashboardModel dashboard)
        {
            Current = new ProgressModel(dashboard.Current.DateFrom, dashboard.Current.PeriodType);
            Total = new ProgressModel(DateTime.MinValue, PeriodType.Total);
        }

        public static ContextModel CreateDefault(DashboardModel dashboard)
        {
            // Differs from CreateEmpty only in starting with the default context name; an empty
            // context has a null name.
            return new ContextModel(dashboard) { Name = AppData.DefaultContextName };
        }

        public static ContextModel CreateEmpty(DashboardModel dashboard)
        {
            return new ContextModel(dashboard);
        }

        public string Id { get; set; }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged();
            }
        }

        public ProgressModel Current { get; }

        public ProgressModel Total { get; }

        public TimeSpan IncompleteIdleTime { get; set; }

        public DateTime? LastActivityTime
        {
            get => lastActivityTime;
            set
            {
                lastActivityTime = value;
                OnPropertyChanged();
                // InactiveMessage is derived from this value, so it is notified here as well.
                OnPropertyChanged(nameof(InactiveMessage));
            }
        }

        public DateTime? CreatedAt { get; internal set; }

        public string MostRecentDeviceName
        {
            get => mostRecentDeviceName;
            set
            {
                mostRecentDeviceName = value;
                OnPropertyChanged();
            }
        }

        public Step CurrentStep
        {
            get => currentStep;
            set
            {
                currentStep = value;
                OnPropertyChanged();
            }
        }

        public TodoItem CurrentTodoItem
        {
            get => currentTodoItem;
            set
            {
                currentTodoItem = value;
                OnPropertyChanged();
            }
        }

        public List<TodoBinding> TodoBindings { get; set; }

        public List<TodoItem> TodoItems { get; set; }

        public EventHandler TodoBindingsChanged { get; set; }

        public EventHandler TodoTasksChanged { get; set; }

        /// <summary>
        /// True only when a scheduled context exists and its id equals this Id, ignoring case. A
        /// null Id never matches a non-null scheduled id.
        /// </summary>
        public bool IsScheduledContext => DeviceParameters.IsScheduledContextExists
            && string.Equals(DeviceParameters.ScheduledContextId, Id, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Shown instead of the progress when the context has no dordalia in the dashboard period
        /// </summary>
        public string InactiveMessage => LastActivityTime?.ToString("d") ?? string.Empty;

        /// <summary>
        /// Changes only the window of Current; items already summed are not recounted.
        /// </summary>
        public void UpdateCurrentProgressDates(DateTime dateFrom, DateTime dateTo)
        {
            Current.SetDates(dateFrom, dateTo);
        }

        /// <summary>
        /// IsScheduledContext reads device parameters, not fields of this object, so it raises no
        /// event by itself. Its change must be announced through this method.
        /// </summary>
        public void InvokeIsScheduledContextPropertyChanged()
        {
            OnPropertyChanged(nameof(IsScheduledContext));
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
