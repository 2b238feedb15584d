using Microsoft.WindowsAzure.MobileServices.Query;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.DeviceInfo;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FocusBox.Dependencies;
using FocusBox.Controls.Tooltips;
using FocusBox.Helpers;
using FocusBox.Resx;
using FocusBox.ViewModel;
using Xamarin.Forms;

namespace FocusBox.Data
{
    /// <summary>
    /// Abstract because the interactive sign-in step, TryAuthenticate, is left to derived classes.
    /// Everything else here works against the shared MobileServiceClient and LocalStore.
    /// </summary>
    public abstract class FocusBoxDatabase : IFocusBoxDatabase
    {
        /// <summary>
        /// Guards two check-and-set flags: _syncConflictsHandling in HandleSyncConflicts and
        /// AuthRunning in Authenticate. Each check and its set happen together under this lock, so
        /// two callers cannot both see false.
        /// </summary>
        private object objectLocker = new Object();

        /// <summary>
        /// True while one HandleSyncConflicts call is draining _syncConflicts. Any later call only
        /// enqueues its errors and returns, leaving them to the running drain.
        /// </summary>
        protected bool _syncConflictsHandling;

        /// <summary>
        /// Push errors waiting to be resolved. They are enqueued before the handling flag is
        /// checked, so errors from a concurrent call are never lost: the active drain picks them
        /// up.
        /// </summary>
        protected readonly ConcurrentQueue<MobileServiceTableOperationError> _syncConflicts = new ConcurrentQueue<MobileServiceTableOperationError>();
        /// <summary>
        /// Token source of the remote action currently running in
        /// ExecuteRequestAgainstRemoteDatabase, or null when none is. CancelSync reads it to cancel
        /// only that action.
        /// </summary>
        protected CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Used as a 0/1 flag through Interlocked: 1 while some caller is draining
        /// syncRequestsQueue, and 0 otherwise.
        /// </summary>
        private double executeRequestAgainstLocker;

        /// <summary>
        /// Pending remote actions. Each receives the token of the CancellationTokenSource created
        /// for it when the drain loop runs it.
        /// </summary>
        private readonly ConcurrentQueue<Func<CancellationToken, Task>> syncRequestsQueue = new ConcurrentQueue<Func<CancellationToken, Task>>();

        /// <summary>
        /// Performs the interactive sign-in. The parameters come from CreateAuthParams and are null
        /// unless the provider is Google. The result is interpreted by HandleAuthorizationResult.
        /// </summary>
        protected abstract Task<AzureMobileServiceAuthResult> TryAuthenticate(IDictionary<string, string> parameters);

        protected internal MobileServiceAuthenticationProviderExtended MobileServiceAuthenticationProvider { get; set; }

        protected internal MobileServiceClient MobileServiceClient { get; protected set; }

        protected internal MobileServiceSQLiteStore LocalStore { get; protected set; }

        public bool Initialized { get; protected set; }

        /// <summary>
        /// Order matters: SetSyncSettings creates MobileServiceClient, which SetAuthCredential then
        /// reads. The tables are defined on the store here, ahead of the
        /// SyncContext.InitializeAsync call in EnsureDataBaseExists.
        /// </summary>
        public FocusBoxDatabase(string remoteDbPath)
        {
            SetSyncSettings(remoteDbPath);
            SetAuthCredential();

            InitLocalStore();
        }

        #region Region Initialization

        /// <summary>
        /// The tables must be defined before the sync context is initialized with this store. A
        /// table missing here cannot be used through the sync context later.
        /// </summary>
        private void InitLocalStore()
        {
            var fileHelper = DependencyService.Get<IFileHelper>();
            string localDbFileName = fileHelper.GetAbsoluteFilePath("FocusBoxSQLite.db3");

            LocalStore = new MobileServiceSQLiteStore(localDbFileName);
            LocalStore.DefineTable<Context>();
            LocalStore.DefineTable<Chunk>();
            LocalStore.DefineTable<Goal>();
            LocalStore.DefineTable<Settings>();
            LocalStore.DefineTable<DeviceState>();
            LocalStore.DefineTable<TodoItem>();
            LocalStore.DefineTable<Step>();
            LocalStore.DefineTable<ErrorLog>();
        }

        /// <summary>
        /// The shared AuthHandler instance is the HTTP handler of the new client. It gets
        /// back-references to both the client and this database, so every instance built afterwards
        /// repoints the same handler.
        /// </summary>
        private void SetSyncSettings(string remoteDbPath)
        {
            var authHandler = AuthHandler.Instance;

            MobileServiceClient = new MobileServiceClient(remoteDbPath, authHandler);
            authHandler.Client = MobileServiceClient;
            authHandler.Database = this;
          }

        public void SetMobileServiceAuthenticationProvider(MobileServiceAuthenticationProviderExtended mobileServiceAuthenticationProvider)
        {
            MobileServiceAuthenticationProvider = mobileServiceAuthenticationProvider;
        }

        /// <summary>
        /// Restores the saved sign-in into the client so requests carry the stored token without a
        /// new login. It does nothing when no user is logged in or when the client already has a
        /// user.
        /// </summary>
        protected void SetAuthCredential()
        {
            if (DeviceParameters.IsLoggedIn && MobileServiceClient.CurrentUser == null)
            {
                MobileServiceClient.CurrentUser = new MobileServiceUser(DeviceParameters.UserId)
                {
                    MobileServiceAuthenticationToken = DeviceParameters.AuthToken,
                };
            }
        }

        public MobileServiceAuthenticationProviderExtended GetMobileServiceAuthenticationProvider()
        {
            return MobileServiceAuthenticationProvider;
        }

        /// <summary>
        /// Runs once per instance, guarded by Initialized. It links the client's sync context to
        /// LocalStore and only then fetches the sync-table handles. Callers must await this before
        /// touching Contexts, Chunks and the other table properties.
        /// </summary>
        public async Task EnsureDataBaseExists()
        {
            if (!Initialized)
            {
                await MobileServiceClient.SyncContext.InitializeAsync(LocalStore);

                Contexts = MobileServiceClient.GetSyncTable<Context>();
                Chunks = MobileServiceClient.GetSyncTable<Chunk>();
                Settings = MobileServiceClient.GetSyncTable<Settings>();
                DeviceStates = MobileServiceClient.GetSyncTable<DeviceState>();
                ErrorLogs = MobileServiceClient.GetSyncTable<ErrorLog>();
                TodoItems = MobileServiceClient.GetSyncTable<TodoItem>();
                Steps = MobileServiceClient.GetSyncTable<Step>();

                Initialized = true;
            }
        }

        #endregion

        #region Properties

        public IMobileServiceSyncTable<Settings> Settings { get; protected set; }

        public IMobileServiceSyncTable<Chunk> Chunks { get; protected set; }

        public IMobileServiceSyncTable<Context> Contexts { get; protected set; }

        public IMobileServiceSyncTable<DeviceState> DeviceStates { get; protected set; }

        public IMobileServiceSyncTable<TodoItem> TodoItems { get; protected set; }

        public IMobileServiceSyncTable<Step> Steps { get; protected set; }

        public IMobileServiceSyncTable<ErrorLog> ErrorLogs { get; protected set; }

        #endregion

        #region GetData

        /// <summary>
        /// Skips soft-deleted contexts (deleted null or false) and returns the most recently active
        /// first.
        /// </summary>
        public async Task<List<Context>> GetAllContexts()
        {
            var items = await Contexts
                .Where(c => c.deleted == null || c.deleted == false).OrderByDescending(x => x.LastActivityTimeUTC)
                .ToListAsync();

            return items;
        }

        /// <summary>
        /// Several settings rows can exist after syncs from other devices. The one with the latest
        /// UpdateTime wins, and the result is null when the table is empty.
        /// </summary>
        public async Task<Settings> GetSettings()
        {
            var items = await Settings.OrderByDescending(s => s.UpdateTime).ToListAsync();
            var item = items.FirstOrDefault();

            return item;
        }

        /// <summary>
        /// Looks up the record keyed by this device's id, and returns null if none exists yet. A
        /// missing DisplayName is filled from the platform device name and saved with
        /// timerStateChanged false, so UpdateTime stays as it was.
        /// </summary>
        public async Task<DeviceState> GetThisDeviceState()
        {
            AppData.RegisterSessionEvent();
            var thisDeviceState = await DeviceStates.LookupAsync(DeviceParameters.DeviceId);

            if (thisDeviceState != null
                && thisDeviceState.DisplayName == null
                && CrossDeviceInfo.IsSupported)
            {
                thisDeviceState.DisplayName = CrossDeviceInfo.Current.DeviceName;
                await UpdateDeviceStateLocal(thisDeviceState, false);
            }

            return thisDeviceState;
        }

        /// <summary>
        /// Pulls only the DeviceStates table, passing pushOtherTables false, then answers from the
        /// local store. If the connection check fails or the pull is skipped or fails, the result
        /// is still the best local answer.
        /// </summary>
        public async Task<DeviceState> GetLastActiveDeviceFromCloud()
        {
            if (CheckInternetConnection())
            {
                await ExecuteRequestAgainstRemoteDatabase(async cancellationToken =>
                {
                    await DeviceStates.PullAsync("DeviceStates", DeviceStates.CreateQuery(), pushOtherTables: false, cancellationToken: cancellationToken);
                }, callerMemberName: nameof(GetLastActiveDeviceFromCloud));
            }

            var lastActiveDevice = await GetMostRecentlyActiveDevice();

            return lastActiveDevice;
        }

        /// <summary>
        /// Because only UpdateDeviceStateLocal with timerStateChanged true moves UpdateTime, "most
        /// recent" here means the last device whose timer state changed.
        /// </summary>
        public async Task<DeviceState> GetMostRecentlyActiveDevice()
        {
            var items = await DeviceStates.OrderByDescending(x => x.UpdateTime).ToListAsync();
            var deviceState = items.FirstOrDefault();
            return deviceState;
        }

        /// <summary>
        /// Counts distinct display names among device states updated in the last seven days,
        /// measured from SQLite's 'now'. Two devices sharing a name count once. The result is 0
        /// when the query returns null.
        /// </summary>
        public async Task<int> GetDeviceCountPerLastWeek()
        {
            var query = new StringBuilder($"select displayname from devicestate where updatetime >= strftime('%s',date('now','-7 day')) group by displayname");
            var jdevices = await LocalStore.ExecuteQueryAsync("DeviceState", query.ToString(), new Dictionary<string, object>());
            AppData.RegisterSessionEvent($"GetDeviceCountPerLastWeek: {jdevices?.Count}");
            return jdevices == null ? 0 : jdevices.Count;
        }

        #endregion

        #region Save and delete

        /// <summary>
        /// A model without an Id is inserted with a new 32-character N-format GUID. That id is
        /// written back into the model so the caller can keep using it.
        /// </summary>
        public async Task SaveContext(ContextModel context)
        {
            if (context.Id == null)
            {
                context.Id = Guid.NewGuid().ToString("N");
                Context c = new Context()
                {
                    Id = context.Id,
                    Name = context.Name,
                    LastActivityTime = AppData.Now.KindUtc(),
                    LastActivityTimeUTC = AppData.Now.KindUtc().ToUniversalTime()
                };

                await Contexts.InsertAsync(c);
            }
            else
            {
                Context c = new Context()
                {
                    Id = context.Id,
                    Name = context.Name,
                    IncompleteIdleTimeSeconds = (int) context.IncompleteIdleTime.TotalSeconds,
                    TodoBindings = JsonConvert.SerializeObject(context.TodoBindings)
                };
                // Activity times are copied only when the model has one. Otherwise they are left
                // unset on the record passed to UpdateAsync.
                if (context.LastActivityTime != null)
                {
                    c.LastActivityTime = context.LastActivityTime?.KindUtc();
                    c.LastActivityTimeUTC = context.LastActivityTime?.ToUniversalTime();
                }

                await Contexts.UpdateAsync(c);
            }
        }

        public async Task SaveAfterResume(IEnumerable<Chunk> chunks, ContextModel context, TodoItem todoItem, Step step)
        {
            foreach (var chunk in chunks)
            {
                await Chunks.InsertAsync(chunk);
            }

            var c = new Context()
            {
                Id = context.Id,
                Name = context.Name,
                IncompleteIdleTimeSeconds = (int) context.IncompleteIdleTime.TotalSeconds,
                TodoBindings = JsonConvert.SerializeObject(context.TodoBindings)
            };
            if (context.LastActivityTime != null)
            {
                c.LastActivityTimeUTC = context.LastActivityTime?.ToUniversalTime();
                c.LastActivityTime = context.LastActivityTime?.KindUtc();
            }

            await Contexts.UpdateAsync(c);

            if (context.CurrentTodoItem != null)
            {
                await SaveTodoItem(context.CurrentTodoItem);
            }
        }

        public async Task SaveChunk(Chunk chunk)
        {
            await Chunks.InsertAsync(chunk);
        }

        /// <summary>
        /// The record id is set to the object's own DeviceId, so the record is keyed by a device
        /// id, the same kind of key GetThisDeviceState passes to LookupAsync.
        /// </summary>
        public async Task<DeviceState> CreateNewDeviceState(string pnsHandle = null)
        {
            AppData.RegisterSessionEvent();
            DeviceState newDeviceState = DeviceState.CreateNew();
            newDeviceState.Id = newDeviceState.DeviceId;
            newDeviceState.PushHubPnsHandle = pnsHandle;
            await DeviceStates.InsertAsync(newDeviceState);

            return newDeviceState;
        }

        public async Task DeleteTodoItem(TodoItem todoItem)
        {
            await TodoItems.DeleteAsync(todoItem);
        }

        /// <summary>
        /// A null or empty provider name deletes nothing. Otherwise each matching item is deleted
        /// through DeleteTodoItem, one at a time.
        /// </summary>
        public async Task DeleteProviderTodoItems(string providerName)
        {
            if (string.IsNullOrEmpty(providerName))
            {
                return;
            }
            var todoItems = await TodoItems.Where(x => x.ProviderKeyName == providerName).ToListAsync();
            foreach (var todoItem in todoItems)
            {
                await this.DeleteTodoItem(todoItem);
            }
        }

        /// <summary>
        /// Cancels only the remote action currently running. Actions still in syncRequestsQueue are
        /// not affected, and nothing happens when no action is running.
        /// </summary>
        public void CancelSync()
        {
            if (_cancellationTokenSource != null)
            {
                if (_cancellationTokenSource.Token.CanBeCanceled)
                {
                    _cancellationTokenSource.Cancel();
                }
            }
        }


        /// <summary>
        /// UpdateTime moves only when timerStateChanged is true, which decides the result of
        /// GetMostRecentlyActiveDevice. Saves that only fill in details leave the device's recency
        /// untouched.
        /// </summary>
        public async Task UpdateDeviceStateLocal(DeviceState deviceState, bool timerStateChanged)
        {
            if(timerStateChanged)
            {
                deviceState.UpdateTime = AppData.Now;
            }

            // The stored sid counts as changed when it is empty or differs from
            // DeviceParameters.UserId, compared without regard to case.
            bool isSidChanged = string.IsNullOrEmpty(deviceState.AzureUserSid) ||
                                !deviceState.AzureUserSid.Equals(DeviceParameters.UserId, StringComparison.InvariantCultureIgnoreCase);
            // The name lookup is awaited before SetUserProfileInfo, so the profile is stamped only
            // after DeviceParameters have been refreshed.
            if (DeviceParameters.IsLoggedIn && isSidChanged)
            {
                TraceUserSidChanging(deviceState.AzureUserSid);

                await UpdateUserNameDeviceParametersFromAzureService();
                deviceState.SetUserProfileInfo();
            }

            var asString = JsonConvert.SerializeObject(deviceState);
            AppData.RegisterSessionEvent("Save device state", asString);

            await DeviceStates.UpdateAsync(deviceState);
        }

        /// <summary>
        /// Logs an AzureUserSidChangedException only when both ids are present and the user is not
        /// a debug user. A device record being stamped for the first time, with an empty sid,
        /// therefore logs nothing.
        /// </summary>
        private void TraceUserSidChanging(string newUserSid)
        {
            bool userIdIsEmpty = string.IsNullOrEmpty(DeviceParameters.UserId) || string.IsNullOrEmpty(newUserSid);
            if (DeviceParameters.IsDebugUser || userIdIsEmpty)
            {
                return;
            }

            AzureUserSidChangedException exception = new AzureUserSidChangedException(
                "AccessToken refresh changed userId: " + DeviceParameters.UserId + " -> " + newUserSid);

            App.TraceCustomEvent("AzureUserSid_Changed");
            CurrentApp.LogError(exception, "", sync: true);
        }

        /// <summary>
        /// Maps the view model onto a full Settings row and saves it under the model's Id. A null
        /// CurrentLevel falls back to the first level's order. Setting UpdateTime to now makes this
        /// row the one GetSettings returns.
        /// </summary>
        public async Task UpdateSettings(SettingsModel settings)
        {
            var settingsToSave = new Settings
            {
                Id = settings.Id,
                BreakChunkMinutes = settings.BreakChunkMinutes,
                LongBreakChunkMinutes = settings.LongBreakChunkMinutes,
                ShortBreaksCount = settings.ShortBreaksCount,
                DistractedChunkPercent = settings.DistractedChunkPercent,
                FocusedChunkMinutes = settings.FocusedChunkMinutes,
                TargetDailyFocusedHours = settings.TargetDailyFocusedHours,
                PackingChunkMinutes = settings.PackingChunkMinutes,
                IdleReminder = settings.IdleReminder,
                SoundOnStartFocus = settings.IsSoundStartFocusEnabled,
                FocusReminder = settings.FocusReminder,
                NotifyBreakFinished = settings.IsNotifyBreakFinishedEnabled,
                SoundOnPackedBox = settings.IsSoundPackedBoxEnabled,
                NotifyBrokenBox = settings.IsNotifyBrokenBoxEnabled,
                SoundOnInterruptFocus = settings.IsSoundInterruptFocusEnabled,
                SoundsOnNotifyBox = settings.IsNotifySoundsEnabled,
                IsSyncDeviceStateEnabled = settings.IsSyncDeviceStateEnabled,
                Level = settings.CurrentLevel?.Order ?? Logic.Level.FirstLevel.Order,
                UpdateTime = AppData.Now,
                IsFlowWithoutBreaks = settings.IsNoPomodoroFlow
            };
            await Settings.UpdateAsync(settingsToSave);
        }

        /// <summary>
        /// Inserts a default settings row under a fresh N-format GUID and returns it, so the caller
        /// gets the saved id.
        /// </summary>
        public async Task<Settings> CreateDefaultSettings()
        {
            Settings settingsToSave = FocusBox.Data.Settings.GetDefault();
            settingsToSave.Id = Guid.NewGuid().ToString("N");
            await Settings.InsertAsync(settingsToSave);
            return settingsToSave;
        }

        /// <summary>
        /// Builds the WHERE clause only from the filters that are given. With all filters null it
        /// counts every row that is not soft-deleted. COUNT(*) always yields one row, so reading
        /// index 0 is safe even when nothing matches.
        /// </summary>
        public async Task<int> GetChunksCount(ChunkType? chunkType = null, string contextId = null,
            DateTime? from = null, DateTime? to = null)
        {
            var query = new StringBuilder("SELECT COUNT(*) as Count FROM Chunk WHERE (deleted is null or deleted = 0)");
            var parameters = new Dictionary<string, object>();

            if (chunkType != null)
            {
                query.Append(" AND ChunkType = @chunkType");
                parameters.Add("@chunkType", chunkType.Value.ToString());
            }

            if (contextId != null)
            {
                query.Append(" AND ContextId = @contextId");
                parameters.Add("@contextId", contextId);
            }

            // BeginTime is read as Unix seconds and turned into "yyyy-MM-dd HH:MM:SS" text, which
            // is compared as a string against the minute-precision parameter. A chunk starting
            // exactly at the from minute yields text longer than the parameter and equal to it up
            // to that point, so it sorts after the parameter and passes >=.
            if (from != null)
            {
                query.Append(" AND datetime(BeginTime, 'unixepoch') >= @from");
                parameters.Add("@from", from.Value.ToString("yyyy-MM-dd HH:mm"));
            }

            // By the same string comparison, a chunk starting exactly at the to minute sorts after
            // the parameter and is excluded, which makes the range half-open. The parameters are
            // formatted as given, with no time zone conversion.
            if (to != null)
            {
                query.Append(" AND datetime(BeginTime, 'unixepoch') < @to");
                parameters.Add("@to", to.Value.ToString("yyyy-MM-dd HH:mm"));
            }

            var countData = await LocalStore.ExecuteQueryAsync("Chunk", query.ToString(), parameters);
            return (int)countData[0]["Count"];
        }

        /// <summary>
        /// Has the same filter rules as GetChunksCount, but counts rows of the Step table.
        /// </summary>
        public async Task<int> GetStepsCount(string contextId = null, DateTime? from = null, DateTime? to = null)
        {
            var query = new StringBuilder("SELECT COUNT(*) as Count FROM Step WHERE (deleted is null or deleted = 0)");
            var parameters = new Dictionary<string, object>();

            if (contextId != null)
            {
                query.Append(" AND ContextId = @contextId");
                parameters.Add("@contextId", contextId);
            }

            if (from != null)
            {
                query.Append(" AND datetime(BeginTime, 'unixepoch') >= @from");
                parameters.Add("@from", from.Value.ToString("yyyy-MM-dd HH:mm"));
            }

            if (to != null)
            {
                query.Append(" AND datetime(BeginTime, 'unixepoch') < @to");
                parameters.Add("@to", to.Value.ToString("yyyy-MM-dd HH:mm"));
            }

            var countData = await LocalStore.ExecuteQueryAsync("Step", query.ToString(), parameters);
            return (int)countData[0]["Count"];
        }

        public async Task<int> GetTotalDordalia()
        {
            return await GetDordalia(null, null, null);
        }

        /// <summary>
        /// Covers the 30 days before AppData.Now, up to but not including the current minute as
        /// formatted.
        /// </summary>
        public async Task<int> GetLastThirtyDaysDordalia()
        {
            return await GetDordalia(null, AppData.Now.AddDays(-30), AppData.Now);
        }

        /// <summary>
        /// Adds a per-chunk sum and a per-step sum, filtered the same way. Chunks are dated by
        /// BeginTime, while steps are dated by CompleteTime.
        /// </summary>
        public async Task<int> GetDordalia(string contextId, DateTime? from, DateTime? to)
        {
            // Each chunk contributes by type: a Focused chunk of 1500 s adds 1500/12 = 125, a
            // Distracted chunk of 1800 s adds 1800/36 = 50, an Idle chunk always adds 10, and any
            // other type adds 0.
            var query = new StringBuilder("SELECT " +
                "SUM(CASE ChunkType " +
                " WHEN 'Focused'     THEN (LengthSeconds / 12)" +
                " WHEN 'Distracted'  THEN (LengthSeconds / 36)" +
                " WHEN 'Idle'        THEN 10 ELSE 0 END)" +
                "  AS Dordalia " +
                "FROM Chunk WHERE (deleted is null or deleted = 0)");
            // Steps carry their own stored Dordalia value, which is summed as is.
            var stepsQuery = new StringBuilder("SELECT SUM(Dordalia)  AS Dordalia FROM Step WHERE (deleted is null or deleted = 0)");
            var parameters = new Dictionary<string, object>();

            if (contextId != null)
            {
                query.Append(" AND ContextId = @contextId");
                stepsQuery.Append(" AND ContextId = @contextId");
                parameters.Add("@contextId", contextId);
            }

            if (from != null)
            {
                query.Append(" AND datetime(BeginTime, 'unixepoch') >= @from");
                stepsQuery.Append(" AND datetime(CompleteTime, 'unixepoch') >= @from");
                parameters.Add("@from", from.Value.ToString("yyyy-MM-dd HH:mm"));
            }

            if (to != null)
            {
                query.Append(" AND datetime(BeginTime, 'unixepoch') < @to");
                stepsQuery.Append(" AND datetime(CompleteTime, 'unixepoch') < @to");
                parameters.Add("@to", to.Value.ToString("yyyy-MM-dd HH:mm"));
            }

            // SUM returns null when no rows match, and the int? cast with ?? 0 turns that into 0.
            // The same parameter dictionary serves both queries, because both use the same
            // placeholder names.
            var dordaliaData = await LocalStore.ExecuteQueryAsync("Chunk", query.ToString(), parameters);
            var dordaliaFromChunks = (int?)dordaliaData[0]["Dordalia"] ?? 0;

            dordaliaData = await LocalStore.ExecuteQueryAsync("Step", stepsQuery.ToString(), parameters);
            var dordaliaFromSteps = (int?)dordaliaData[0]["Dordalia"] ?? 0;

            return dordaliaFromChunks + dordaliaFromSteps;
        }

        /// <summary>
        /// Total chunk length in seconds under the same optional filters. It returns 0 when nothing
        /// matches, because SUM is null then.
        /// </summary>
        public async Task<int> GetChunksLengthSeconds(string contextId = null, DateTime? from = null, DateTime? to = null)
        {

            var query = new StringBuilder("SELECT SUM(LengthSeconds) as LengthSeconds FROM Chunk WHERE (deleted is null or deleted = 0)");
            var parameters = new Dictionary<string, object>();

            if (contextId != null)
            {
                query.Append(" AND ContextId = @contextId");
                parameters.Add("@contextId", contextId);
            }

            if (from != null)
            {
                query.Append(" AND datetime(BeginTime, 'unixepoch') >= @from");
                parameters.Add("@from", from.Value.ToString("yyyy-MM-dd HH:mm"));
            }

            if (to != null)
            {
                query.Append(" AND datetime(BeginTime, 'unixepoch') < @to");
                parameters.Add("@to", to.Value.ToString("yyyy-MM-dd HH:mm"));
            }

            var chunksData = await LocalStore.ExecuteQueryAsync("Chunk", query.ToString(), parameters);
            var lengthSeconds = (int?)chunksData[0]["LengthSeconds"] ?? 0;

            return lengthSeconds;
        }

        /// <summary>
        /// Uses the UTC begin time, half-open from dateFrom to dateTo, skips soft-deleted rows and
        /// returns the newest first.
        /// </summary>
        public async Task<List<Chunk>> GetChunks(DateTime dateFrom, DateTime dateTo)
        {
            var items = await Chunks
                .Where(x => x.BeginTimeUTC >= dateFrom && x.BeginTimeUTC < dateTo && (x.deleted == null || x.deleted == false))
                .OrderByDescending(x => x.BeginTimeUTC)
                .ToListAsync();

            return items;
        }

        /// <summary>
        /// Takes the latest endtime across all chunk rows. On an empty table max() is null, the
        /// text is empty, and the method returns null rather than parsing.
        /// </summary>
        public async Task<DateTime?> GetLastChunkEndTime()
        {
            var query = "select " +
                        "datetime(max(endtime),'unixepoch') as date " +
                        "from chunk";

            var res = await LocalStore.ExecuteQueryAsync("Chunk", query, new Dictionary<string, object>());
            return res != null && !string.IsNullOrEmpty(res[0]["date"].ToString())
                ? Convert.ToDateTime(res[0]["date"].ToString())
                : default(DateTime?);
        }

        /// <summary>
        /// Returns items due on exactly this date plus every incomplete item whatever its due date,
        /// minus soft-deleted ones. The context filter applies only when contextId is not null.
        /// </summary>
        public async Task<List<TodoItem>> GetTodoItems(DateTime date, string contextId)
        {
            var items = TodoItems.Where(x => (x.deleted == null || x.deleted == false)
                                             && (x.DueDate == date || x.IsCompleted == false));

            if (contextId != null)
            {
                items = items.Where(x => x.ContextId == contextId);
            }

            var result = await items.ToListAsync();
            return result;
        }

        /// <summary>
        /// An item without an Id is inserted under a new N-format GUID assigned to the object
        /// itself. Otherwise it is updated in place.
        /// </summary>
        public async Task SaveTodoItem(TodoItem todoItem)
        {
            if (todoItem.Id == null)
            {
                todoItem.Id = Guid.NewGuid().ToString("N");
                await TodoItems.InsertAsync(todoItem);
            }
            else
            {
                await TodoItems.UpdateAsync(todoItem);
            }
        }

        public async Task<TodoItem> GetTodoItem(string todoItemId)
        {
            return await TodoItems.LookupAsync(todoItemId);
        }

        /// <summary>
        /// Follows the same insert-or-update rule as SaveTodoItem, keyed on whether Id is null.
        /// </summary>
        public async Task SaveStep(Step step)
        {
            if (step.Id == null)
            {
                step.Id = Guid.NewGuid().ToString("N");
                await Steps.InsertAsync(step);
            }
            else
            {
                await Steps.UpdateAsync(step);
            }
        }

        /// <summary>
        /// Has no soft-delete filter, unlike GetCompletedStepsAsync.
        /// </summary>
        public async Task<List<Step>> GetNotCompletedSteps(ContextModel contextModel)
        {
            return await Steps.Where(x => x.ContextId == contextModel.Id && x.IsCompleted == false).ToListAsync();
        }

        /// <summary>
        /// Keys the result by Id without regard to case. Two steps whose ids differ only by case
        /// would make ToDictionary throw.
        /// </summary>
        public async Task<Dictionary<string, Step>> GetCompletedStepsAsync(DateTime dateFrom, DateTime dateTo)
        {
            return (await Steps.Where(x => x.CompleteTimeUTC >= dateFrom && x.CompleteTimeUTC < dateTo
                    && (x.deleted == null || x.deleted == false))
                .OrderByDescending(x => x.CompleteTimeUTC)
                .ToEnumerableAsync())
                .ToDictionary(x => x.Id, x => x, StringComparer.OrdinalIgnoreCase);
        }

        public async Task<Step> GetStep(string stepId)
        {
            return await Steps.LookupAsync(stepId);
        }

        public async Task DeleteStep(Step step)
        {
            await Steps.DeleteAsync(step);
        }

        /// <summary>
        /// Deletes this device's record, then pushes so the delete can reach the server, then
        /// force-purges the local DeviceStates table. When offline the push is skipped, and the
        /// forced purge drops the pending delete along with the table.
        /// </summary>
        public async Task ClearDeviceStates(DeviceState currentDeviceState)
        {
            await DeviceStates.DeleteAsync(currentDeviceState);
            await PushAsync();
            await DeviceStates.PurgeAsync(force: true);
        }

        /// <summary>
        /// Single quotes in the id are doubled so it stays one OData string literal. For example,
        /// a'b becomes 'a''b' inside the filter.
        /// </summary>
        public async Task DeleteContext(Context context)
        {
            var contextId = context.Id?.Replace("'", "''");

            var query = MobileServiceTableQueryDescription.Parse("Chunk", $"$filter=ContextId eq '{contextId}'");
            await LocalStore.DeleteAsync(query);

            query = MobileServiceTableQueryDescription.Parse("Step", $"$filter=ContextId eq '{contextId}'");
            await LocalStore.DeleteAsync(query);

            query = MobileServiceTableQueryDescription.Parse("TodoItem", $"$filter=ContextId eq '{contextId}'");
            await LocalStore.DeleteAsync(query);

            await Contexts.DeleteAsync(context);
        }

        /// <summary>
        /// Returns quietly without Internet access. Otherwise it queues a push of every pending
        /// local operation through the shared request queue.
        /// </summary>
        public async Task PushAsync()
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                return;
            }

            await ExecuteRequestAgainstRemoteDatabase(async cancellationToken =>
            {
                await MobileServiceClient.SyncContext.PushAsync(cancellationToken);
            }, "PushAsync");
        }

        /// <summary>
        /// The running Application cast to App. The many LogError calls in this class go through
        /// it.
        /// </summary>
        protected App CurrentApp
        {
            get
            {
                return Application.Current as App;
            }
        }

        /// <summary>
        /// Only one caller resolves conflicts at a time. A second caller adds its errors to the
        /// shared queue and returns at once, and the running loop keeps dequeuing until the queue
        /// is empty, so it handles those errors too.
        /// </summary>
        protected async Task HandleSyncConflicts(MobileServicePushFailedException ex)
        {
            foreach (var error in ex.PushResult.Errors)
            {
                _syncConflicts.Enqueue(error);
            }

            lock (objectLocker)
            {
                if (_syncConflictsHandling)
                {
                    return;
                }

                _syncConflictsHandling = true;
            }
            try
            {
                while (!_syncConflicts.IsEmpty)
                {
                    if (_syncConflicts.TryDequeue(out var error))
                    {
                        try
                        {
                            if ((bool?)error.Result?.SelectToken("deleted") == true)
                            {
                                //in other devices the chunk was deleted
                                await error.CancelAndDiscardItemAsync();
                            }
                            else if (error.Result != null && error.OperationKind == MobileServiceTableOperationKind.Delete)
                            {
                                // The server still has the item the client tried to delete, so the
                                // delete operation is kept and updated with the client's item.
                                await error.UpdateOperationAsync(error.Item);
                            }
                            else
                            {
                                // In every other case the operation is cancelled and the local
                                // item is overwritten with the client's version.
                                await error.CancelAndUpdateItemAsync(error.Item);
                            }

                            // A resolved conflict is still logged as an exception, with both the
                            // client and the server item, so every case leaves a record.
                            var solvedException = new SolvedSyncConflictException(
                                $"Solved sync conflict ({error.OperationKind} {error.TableName} {error.Status}): client {error.Item} - server {error.Result}");

                            CurrentApp.LogError(solvedException);
                        }
                        catch (Exception exception1)
                        {
                            var exception = new UnsolvedSyncConflictException(
                                $"Unsolvable sync conflict ({error.OperationKind} {error.TableName} {error.Status}): client {error.Item} - server {error.Result}",
                                exception1);

                            CurrentApp.LogError(exception);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                CurrentApp.LogError(exception);
            }
            finally
            {
                // Reset without the lock. Once this is false, the next HandleSyncConflicts call
                // starts a new drain.
                _syncConflictsHandling = false;
            }
        }

        public async Task PullAsync()
        {
            if (!CheckInternetConnection())
            {
                return;
            }

            await ExecuteRequestAgainstRemoteDatabase(async cancellationToken =>
            {
                App.TraceCustomEvent("SyncFlowStarted");
                await this.Settings.PullAsync("Settings", Settings.CreateQuery(), cancellationToken: cancellationToken);
                await Contexts.PullAsync("Contexts", Contexts.CreateQuery(), cancellationToken: cancellationToken);
                await Chunks.PullAsync("Chunks", Chunks.CreateQuery(), cancellationToken: cancellationToken);
                await TodoItems.PullAsync("TodoItems", TodoItems.CreateQuery(), cancellationToken: cancellationToken);
                await Steps.PullAsync("Steps", Steps.CreateQuery(), cancellationToken: cancellationToken);

            }, "PullAsync");
        }

        /// <summary>
        /// Throws for a logged-out user and does nothing for a debug user. Otherwise it queues the
        /// action. The first caller to flip the flag from 0 to 1 drains the queue. Any caller
        /// finding the flag already at 1 returns at once, and its action runs later inside the
        /// other caller's loop.
        /// </summary>
        protected virtual async Task ExecuteRequestAgainstRemoteDatabase(Func<CancellationToken, Task> remoteDbAction, [CallerMemberName]string callerMemberName = null, bool repeatedAfterRefresh = false)
        {
            if (!DeviceParameters.IsLoggedIn)
            {
                throw new HandledException(IssuesTextResources.Auth_Issue_Message);
            }

            if (DeviceParameters.IsDebugUser)
            {
                AppData.RegisterSessionEvent($"RemoteDbCall skipped for DebugUser ({callerMemberName})");

                return;
            }

            AppData.RegisterSessionEvent($"RemoteDbCall started ({callerMemberName})");

            // The check compares delegate instances, so only the same delegate object is kept from
            // being queued twice. A new lambda built on each call is always added.
            if (!syncRequestsQueue.Contains(remoteDbAction))
            {
                syncRequestsQueue.Enqueue(remoteDbAction);
            }
            if (Interlocked.CompareExchange(ref executeRequestAgainstLocker, 1d, 0d) != 0d)
            {
                return;
            }

            try
            {
                
                while (syncRequestsQueue.TryDequeue(out var action))
                {
                    // A fresh token source per action is published in the field so that CancelSync
                    // can cancel the action in flight. The using statement disposes it once the
                    // action ends.
                    using (_cancellationTokenSource = new CancellationTokenSource())
                    {
                        try
                        {                            
                            try
                            {
                                await action(_cancellationTokenSource.Token);
                                AppData.RegisterSessionEvent($"RemoteDbCall succeeded ({callerMemberName})");
                            }
                            catch (TaskCanceledException)
                            {
                                throw new HandledException(IssuesTextResources.Sync_Cancelled);
                            }
                            catch (HttpRequestException e)
                            {
                                CurrentApp.LogError(e, sync: true);
                                throw new NoInternetConnectionException(IssuesTextResources.Sync_NotAvailable_Message);
                            }
                            catch (MobileServiceInvalidOperationException e) when (e.Response.StatusCode == HttpStatusCode.Forbidden && e.Response.ReasonPhrase.Equals("site disabled", StringComparison.OrdinalIgnoreCase))
                            {
                                throw new HandledException($"{IssuesTextResources.Sync_Maintenance}{IssuesTextResources.IfYouSeeThat}{IssuesTextResources.CheckUpdatesForIssueResolving}");
                            }
                            catch (MobileServicePushFailedException ex)
                            {
                                if (CheckInternetConnection())
                                {
                                    await HandleSyncConflicts(ex);
                                    AppData.RegisterSessionEvent($"RemoteDbCall Push failed ({callerMemberName})");
                                    continue;
                                }
                            }
                            catch (Exception e)
                            {
                                CurrentApp.LogError(e, sync: true);
                                throw new HandledException($"{IssuesTextResources.UnexpectedError}{IssuesTextResources.IfYouSeeThat}{TooltipControl.Support_Contacts.ToLowerInvariant()}");
                            }
                        }
                        finally
                        {
                            // Set to null after each action so that CancelSync has nothing to
                            // cancel between actions.
                            _cancellationTokenSource = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CurrentApp.LogError(e, sync: true);
            }
            finally
            {
                // Releases the flag so the next call can start a new drain.
                Interlocked.Exchange(ref executeRequestAgainstLocker, 0d);
            }
        }

        /// <summary>
        /// The calling method's name is passed on to the checker along with the two message texts.
        /// </summary>
        private bool CheckInternetConnection([CallerMemberName]string callerMemberName = null)
        {
            var result = InternetChecker.IsInternetConnected(IssuesTextResources.NoInetConnection,
                                                             IssuesTextResources.Operation_Failed_InetRequired,
                                                             callerMemberName);
            return result;
        }

        /// <summary>
        /// The logout request is sent with the current token in X-ZUMO-AUTH. Whatever fails, the
        /// stored auth data is cleared in the finally block.
        /// </summary>
        public async Task Logout()
        {
            try
            {
                await MobileServiceClient.LogoutAsync();
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("X-ZUMO-AUTH", DeviceParameters.AuthToken);
                    var baseUri = MobileServiceClient.MobileAppUri;
                    await client.GetAsync($"{baseUri}.auth/logout?post_logout_redirect_uri=fbox://");
                }
            }
            catch (Exception ex)
            {
                CurrentApp.LogError(ex, sync: true);
            }
            finally
            {
                DeviceParameters.ClearAuthData();
            }
        }

        /// <summary>
        /// Set only under objectLocker, and reset when Authenticate finishes.
        /// </summary>
        public bool AuthRunning { get; protected set; }

        /// <summary>
        /// A concurrent call returns InProgress right away. Otherwise it first tries to refresh the
        /// saved token and, if the user is still logged in, reports success without any sign-in UI.
        /// Only then does it run TryAuthenticate. Any exception is logged, triggers Logout, and
        /// ends in Failure.
        /// </summary>
        public virtual async Task<AuthorizationResult> Authenticate()
        {
            lock (objectLocker)
            {
                if (AuthRunning)
                {
                    return AuthorizationResult.InProgress;
                }

                AuthRunning = true;
            }
            try
            {
                try
                {
                    await TryRefreshUserAuthToken();
                    if (DeviceParameters.IsLoggedIn)
                    {
                        return AuthorizationResult.Successful;
                    }

                    var authParams = CreateAuthParams();
                    var authResult = await TryAuthenticate(authParams);
                    var result = await HandleAuthorizationResult(authResult);

                    return result;
                }
                catch (Exception e)
                {
                    CurrentApp.LogError(e, sync: true);

                    await Logout();
                }
            }
            finally
            {
                AuthRunning = false;
            }

            return AuthorizationResult.Failure;
        }

        /// <summary>
        /// The checks run in order. A user id equal to the fixed sid literal, or an
        /// unfinished-authorization exception, clears the auth data and returns
        /// UnfinishedAuthorization. Any other exception clears it and returns Failure. A user is
        /// stored and the name looked up, giving Successful. Anything else is Failure.
        /// </summary>
        private async Task<AuthorizationResult> HandleAuthorizationResult(AzureMobileServiceAuthResult azureMobileServiceAuthResult)
        {
            var isZeroSidUser = azureMobileServiceAuthResult.MobileServiceUser?.UserId.Equals(
                "sid:00000000000000000000000000000000", StringComparison.InvariantCultureIgnoreCase);
            if (isZeroSidUser == true)
            {
                LogZeroSid();
            }
            bool needClearData = IsUnfinishedAuthorization(azureMobileServiceAuthResult.AuthException);
            if (isZeroSidUser == true || needClearData)
            {
                DeviceParameters.ClearAuthData();
                return AuthorizationResult.UnfinishedAuthorization;
            }
            if (azureMobileServiceAuthResult.AuthException != null)
            {
                DeviceParameters.ClearAuthData();
                return AuthorizationResult.Failure;
            }
            if (azureMobileServiceAuthResult.MobileServiceUser != null)
            {
                DeviceParameters.AuthToken = azureMobileServiceAuthResult.MobileServiceUser.MobileServiceAuthenticationToken;
                DeviceParameters.UserId = azureMobileServiceAuthResult.MobileServiceUser.UserId;

                await UpdateUserNameDeviceParametersFromAzureService();

                return AuthorizationResult.Successful;
            }

            return AuthorizationResult.Failure;
        }

        /// <summary>
        /// True only for an InvalidOperationException whose lowercased message contains one of the
        /// two fixed phrases.
        /// </summary>
        private bool IsUnfinishedAuthorization(Exception exception)
        {
            return (exception is InvalidOperationException)
                   && (exception.Message.ToLowerInvariant().Contains("authorization_code not found in server response")
                       || exception.Message.ToLowerInvariant().Contains("authentication is already in progress."));
        }

        private void LogZeroSid()
        {
            var exception = new ZeroSidException("Can't authorize with zero sid");
            CurrentApp.LogError(exception, sync: true);
        }

        protected virtual async Task UpdateUserNameDeviceParametersFromAzureService()
        {
            if (DeviceParameters.IsDebugUser)
            {
                AppData.RegisterSessionEvent("UpdateUserNameDeviceParametersFromAzureService skipped for DebugUser");
            }

            // Calls the .auth/me endpoint with the current token and takes the first entry. The
            // user name comes from user_id, and the name identifier from the first claim whose typ
            // equals that URI, ignoring case. If no claim matches, the name identifier is set to
            // null.
            using (var client = new HttpClient())
            {
                try
                {
                    client.DefaultRequestHeaders.Add("X-ZUMO-AUTH", DeviceParameters.AuthToken);
                    var baseUri = MobileServiceClient.MobileAppUri;
                    var json = await client.GetAsync($"{baseUri}.auth/me");

                    var userInfos = JsonConvert.DeserializeObject<UserMeInfo[]>(await json.Content.ReadAsStringAsync());
                    if (userInfos != null && userInfos.Length > 0)
                    {
                        DeviceParameters.UserName = userInfos[0].user_id;

                        DeviceParameters.AzureUserNameIdentifier = userInfos[0].user_claims?.FirstOrDefault(
                                                                       x => x.typ.Equals(
                                                                           "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier",
                                                                           StringComparison.InvariantCultureIgnoreCase)
                                                                   )
                                                                   ?.val;
                    }
                }
                catch (Exception e)
                {
                    CurrentApp.LogError(e, sync: true);
                }
            }
        }
        /// <summary>
        /// Property names follow the JSON fields of the .auth/me response so that Json.NET can map
        /// them.
        /// </summary>
        public class UserMeInfo
        {
            public class UserClaim
            {
                public string val { get; set; }
                public string typ { get; set; }
            }

            public string user_id { get; set; }
            public UserClaim[] user_claims { get; set; }

        }

        /// <summary>
        /// Returns null for every provider except Google, so TryAuthenticate then gets no extra
        /// parameters.
        /// </summary>
        protected Dictionary<string, string> CreateAuthParams()
        {
            if (MobileServiceAuthenticationProvider != MobileServiceAuthenticationProviderExtended.Google)
            {
                return null;
            }
            // Get the offline access tokens (refresh token and access token).
            return new Dictionary<string, string> { { "access_type", "offline" }, { "prompt", "consent" } };
        }

        /// <summary>
        /// The log row is written locally through the sync table, so it goes out with the next
        /// push.
        /// </summary>
        public async Task SaveErrorLog(Exception exception, bool isInternetConnected)
        {
            ErrorLog logExceptionsModel = ErrorLog.Create(exception, isInternetConnected);
            await ErrorLogs.InsertAsync(logExceptionsModel);
        }

        public async Task<List<ErrorLog>> GetAllErrors()
        {
            var items = await ErrorLogs.OrderByDescending(x => x.ExceptionDateTime).ToListAsync();
            return items;
        }

        public async Task DeleteChunk(Chunk chunk)
        {
            await Chunks.DeleteAsync(chunk);
        }

        public async Task UpdateChunk(Chunk chunk)
        {
            await Chunks.UpdateAsync(chunk);
        }

        /// <summary>
        /// Does nothing when nobody is logged in. A null user or any failure is logged and leads to
        /// Logout. Authenticate then goes on to a full sign-in unless DeviceParameters.IsLoggedIn
        /// still reports true.
        /// </summary>
        protected virtual async Task TryRefreshUserAuthToken()
        {
            if (!DeviceParameters.IsLoggedIn)
            {
                return;
            }

            try
            {
                var user = await MobileServiceClient.RefreshUserAsync();
                if (user == null)
                {
                    throw new Exception("AccessToken refresh returned an empty user");
                }

                DeviceParameters.AuthToken = user.MobileServiceAuthenticationToken;
                DeviceParameters.UserId = user.UserId;
            }
            catch (Exception e)
            {
                CurrentApp.LogError(e, sync: true);
                await Logout();
            }
        }

        /// <summary>
        /// Turning a 1800 s Distracted chunk into a Focused one raises its GetDordalia share from
        /// 1800/36 = 50 to 1800/12 = 150. An unknown id does nothing.
        /// </summary>
        public async Task UpgradeChunk(string chunkId)
        {
            var chunk = await Chunks.LookupAsync(chunkId);
            if (chunk == null)
            {
                return;
            }

            chunk.ChunkType = ChunkType.Focused;
            await Chunks.UpdateAsync(chunk);
        }

        public async Task MoveChunkToContextUnbindTodo(string chunkId, string newContextId)
        {
            try
            {
                var chunk = await Chunks.LookupAsync(chunkId);
                if (chunk == null)
                {
                    return;
                }

                chunk.ContextId = newContextId;
                chunk.TodoItemId = null;
                await Chunks.UpdateAsync(chunk);
            }
            catch (Exception e)
            {
                CurrentApp.LogError(e, sync: true);
            }
        }

        /// <summary>
        /// A null id returns null without a lookup.
        /// </summary>
        public async Task<TodoItem> GetTaskItem(string taskItemId)
        {
            TodoItem todoItem = taskItemId == null ? null : await TodoItems.LookupAsync(taskItemId);
            return todoItem;
        }

        /// <summary>
        /// Applies no deleted filter, unlike GetTodoItems. Ids that differ only by case would make
        /// ToDictionary throw.
        /// </summary>
        public async Task<IDictionary<string, TodoItem>> GetAllTodoTasks()
        {
            return (await TodoItems.ToEnumerableAsync())
                .ToDictionary(x => x.Id, x => x, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the chunk with the latest endtime in the given context, without a deleted
        /// filter, or null when there is none.
        /// </summary>
        public async Task<Chunk> GetLastChunk(string contextId)
        {
            var query = "select * from chunk where ContextId = @contextId order by endtime desc limit 1";
            var parameters = new Dictionary<string, object> { { "@contextId", contextId } };

            var jChunk = await LocalStore.ExecuteQueryAsync("Chunk", query, parameters);
            var chunk = GetFirstResultOrDefault<Chunk>(jChunk);

            return chunk;
        }

        public async Task<Chunk> GetFirstChunk()
        {
            // Rows with a begin time of 0 or less are skipped, so the earliest real start wins.
            var query = "select * from chunk where begintime > 0 order by begintime asc limit 1";

            var jChunk = await LocalStore.ExecuteQueryAsync("Chunk", query, new Dictionary<string, object>());
            var chunk = GetFirstResultOrDefault<Chunk>(jChunk);

            return chunk;
        }

        /// <summary>
        /// Returns default when the list is null or empty, or when the first row's id is empty. A
        /// deserialization failure is logged together with the raw rows and also yields default.
        /// </summary>
        private T GetFirstResultOrDefault<T>(IList<JObject> jObjects)
        {
            try
            {
                T result = jObjects == null || jObjects.Count < 1 || string.IsNullOrEmpty((string)jObjects[0]["id"])
                           ? default(T)
                           : jObjects[0].ToObject<T>();

                return result;
            }
            catch (Exception e)
            {
                var otherException = new Exception(jObjects?.ToString(), e);
                CurrentApp.LogError(otherException, sync: true);
            }

            return default(T);
        }

        #endregion region
    }
}
