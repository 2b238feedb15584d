using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FocusBox.ViewModel;

namespace FocusBox.Data
{
    public interface IFocusBoxDatabase
    {
        bool Initialized { get; }

        bool AuthRunning { get; }

        Task EnsureDataBaseExists();

        void SetMobileServiceAuthenticationProvider(MobileServiceAuthenticationProviderExtended mobileServiceAuthenticationProvider);

        MobileServiceAuthenticationProviderExtended GetMobileServiceAuthenticationProvider();

        Task<AuthorizationResult> Authenticate();

        Task Logout();

        void CancelSync();

        Task PushAsync();

        Task PullAsync();

        Task<List<Context>> GetAllContexts();

        Task SaveContext(ContextModel context);

        Task DeleteContext(Context context);

        Task<Settings> GetSettings();

        Task<Settings> CreateDefaultSettings();

        Task UpdateSettings(SettingsModel settings);

        Task<DeviceState> GetThisDeviceState();

        /// <summary>
        /// pnsHandle defaults to null, so a device state can be created before any push handle is
        /// known.
        /// </summary>
        Task<DeviceState> CreateNewDeviceState(string pnsHandle = null);

        /// <summary>
        /// The caller passes the current device state so the store can tell which state is the
        /// current one.
        /// </summary>
        Task ClearDeviceStates(DeviceState currentDeviceState);

        Task UpdateDeviceStateLocal(DeviceState deviceState, bool timerStateChanged);

        Task<DeviceState> GetLastActiveDeviceFromCloud();

        Task<DeviceState> GetMostRecentlyActiveDevice();

        Task<int> GetDeviceCountPerLastWeek();

        Task<List<Chunk>> GetChunks(DateTime dateFrom, DateTime dateTo);

        Task SaveChunk(Chunk chunk);

        Task DeleteChunk(Chunk chunk);

        Task UpgradeChunk(string chunkId);

        Task MoveChunkToContextUnbindTodo(string chunkId, string newContextId);

        Task<Chunk> GetLastChunk(string contextId);

        Task<Chunk> GetFirstChunk();

        Task<DateTime?> GetLastChunkEndTime();

        /// <summary>
        /// Each filter defaults to null, so a call with no arguments counts every chunk, and any
        /// mix of type, context and time range narrows it.
        /// </summary>
        Task<int> GetChunksCount(ChunkType? chunkType = null, string contextId = null, DateTime? from = null, DateTime? to = null);

        /// <summary>
        /// from and to have no defaults, so a caller that wants an open range passes null
        /// explicitly.
        /// </summary>
        Task<int> GetDordalia(string contextId, DateTime? from, DateTime? to);

        Task<int> GetTotalDordalia();

        Task<int> GetLastThirtyDaysDordalia();

        Task<Dictionary<string, Step>> GetCompletedStepsAsync(DateTime dateFrom, DateTime dateTo);

        Task<Step> GetStep(string stepId);

        Task SaveStep(Step step);

        Task DeleteStep(Step step);

        Task<List<TodoItem>> GetTodoItems(DateTime date, string contextId);

        Task<TodoItem> GetTodoItem(string todoItemId);

        Task SaveTodoItem(TodoItem todoItem);

        Task DeleteTodoItem(TodoItem todoItem);

        Task DeleteProviderTodoItems(string providerName);

        Task<IDictionary<string, TodoItem>> GetAllTodoTasks();

        /// <summary>
        /// Connectivity is supplied by the caller rather than detected by the store.
        /// </summary>
        Task SaveErrorLog(Exception exception, bool isInternetConnected);

        Task<List<ErrorLog>> GetAllErrors();
    }
}
