/*
 * Dashboard view model holding the list of contexts, progress for the current day and for all
 * time, and the flags and page the dashboard uses. AppendToProgressModels pushes chunks and
 * dordalia items into the dashboard's two progress models and the context's two, and each addition
 * may raise the stored level. StartNewDayIfPassed moves the day window when the app clock leaves
 * the shown day. GetContextModel turns database contexts into context models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FocusBox.Data;
using FocusBox.Logic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FocusBox.ViewModel
{
    public class DashboardModel : INotifyPropertyChanged
    {
        private ContextModel notCompletedContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<ContextModel> FocusContexts { get; } = new ObservableCollection<ContextModel>();

        /// <summary>
        /// Starts on today's date as a one-day window, and StartNewDayIfPassed moves it forward.
        /// </summary>
        public ProgressModel Current { get; } = new ProgressModel(AppData.Now.Date, PeriodType.Day);

        public ProgressModel Total { get; } = new ProgressModel(DateTime.MinValue, PeriodType.Total);

        public ContextModel NotCompletedContext
        {
            get => notCompletedContext;
            set
            {
                notCompletedContext = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasNotCompletedContext));
            }
        }

        public bool HasNotCompletedContext => NotCompletedContext != null;

        /// <summary>
        /// Set by the dashboard page while it is blocked with BlockType.Syncing
        /// </summary>
        public bool IsSyncRunning { get; set; }

        /// <summary>
        /// Set by the dashboard page while it is blocked with BlockType.Loading
        /// </summary>
        public bool IsDataLoading { get; set; }

        public int LastThirtyDaysDordalia { get; set; }

        public DashboardPage Page { get; set; }

        public ContextModel GetContextModel(Context dbContext)
        {
            var context = ContextModel.CreateEmpty(this);
            context.Id = dbContext.Id;
            context.Name = dbContext.Name;
            // The stored idle time is in seconds, and the creation time is converted to local
            // time.
            context.IncompleteIdleTime = TimeSpan.FromSeconds(dbContext.IncompleteIdleTimeSeconds);
            context.LastActivityTime = dbContext.LastActivityTime;
            context.CreatedAt = dbContext.CreatedAt?.ToLocalTime();
            context.TodoBindings = string.IsNullOrEmpty(dbContext.TodoBindings)
                ? null
                : JsonConvert.DeserializeObject<List<TodoBinding>>(dbContext.TodoBindings);
            return context;
        }

        public void AppendToProgressModels(Chunk chunk, ContextModel context, bool isSum, Step step = null, TodoItem todoItem = null)
        {
            AppendToProgressModels(DordaliaItem.FromChunk(chunk, step, todoItem), context, isSum);
        }

        /// <summary>
        /// Adds (isSum) or removes the item in the dashboard and context progress models whose period contains it
        /// </summary>
        public void AppendToProgressModels(DordaliaItem dordaliaItem, ContextModel context, bool isSum)
        {
            // Each model filters by its own period, so an item outside today changes only the
            // Total models. A null context updates just the dashboard's models.
            Current.Append(dordaliaItem, isSum);
            Total.Append(dordaliaItem, isSum);
            context?.Current.Append(dordaliaItem, isSum);
            context?.Total.Append(dordaliaItem, isSum);

            // Levels are checked only on additions, so removing items never lowers the stored
            // level.
            if (isSum)
            {
                RaiseLevelIfReached();
            }
        }

        /// <summary>
        /// Moves the day period to the app's current day when its clock has left the shown day, reloads that day's boxes and redraws the dashboard
        /// </summary>
        public async Task StartNewDayIfPassed()
        {
            var appData = (Application.Current as App)?.AppData;
            // Nothing happens when the app or its AppData is missing, or when the shown day is
            // still today.
            if (appData == null || Current.DateFrom == AppData.Now.Date)
            {
                return;
            }

            // The day window becomes today through tomorrow before the reload and redraw.
            Current.SetDates(AppData.Now.Date, AppData.Now.Date.AddDays(1));
            await appData.LoadCurrentProgressModels();
            Page?.InitDashboardControls();
        }

        public void EasterEggActivateDebugMode()
        {
            DeviceParameters.IsDebugMode = true;
        }

        private void RaiseLevelIfReached()
        {
            var appData = (Application.Current as App)?.AppData;
            var currentLevel = appData?.Settings.CurrentLevel;
            // Without an app, AppData or stored level, no check is made.
            if (currentLevel == null)
            {
                return;
            }

            // The level is taken from all-time dordalia and can only rise; for example, a stored
            // order 3 with a computed order 2 stays at 3. The settings save is started without
            // being awaited.
            var level = Level.GetForDordalia(Total.Dordalia);
            if (level.Order > currentLevel.Order)
            {
                appData.Settings.CurrentLevel = level;
                _ = appData.UpdateSettingsLocal(true);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
