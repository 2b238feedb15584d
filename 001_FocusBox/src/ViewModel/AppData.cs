/*
 * AppData is the view-model hub that joins the timer, dashboard, settings, device state and the
 * local/cloud database. Finished timer intervals come in through FinishChunkByTimeout,
 * FinishChunkByUser or FinishChunkByStepOrTaskComplete. They become Chunk records, are added to
 * dashboard progress by HandleChunkComplete, are stored through SaveLocal and are followed by
 * SendDeviceActivity. Sign-in, cloud sync, last-active-device restore, local notification
 * scheduling and error logging all go through the same mutable database field and the shared
 * Timer, Settings, Dashboard and DeviceState. StartApp must finish before most members are used,
 * because it creates DeviceState, Timer, the context list and PushHubCenterRegistrator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.IO;
using FocusBox.Controls;
using FocusBox.Data;
using FocusBox.Extensions;
using FocusBox.Logic;
using FocusBox.Resx;
using FocusBox.Dependencies;
using System.Diagnostics;
using System.Net;
using Xamarin.Forms;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using FocusBox.Helpers;
using Xamarin.Forms.Xaml;
using FocusBox.Converters;
using System.Threading;
using MediaManager;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using FocusBox.Data.PushNotifications;
using FocusBox.Data.Todo;
using AutoMapper;
using System.Xml.Linq;
using FocusBox.TestsHelpers;
using Xamarin.Essentials;

namespace FocusBox.ViewModel
{
    /// <summary>
    /// Holds one database reference and the live models built from it; most public methods change
    /// the models and the database together so that both stay consistent.
    /// </summary>
    public class AppData
    {
        /// <summary>
        /// Not readonly: SetAuthProvider and MapDatabaseToUITestDatabase replace this instance, and
        /// every other member reads it again on each call.
        /// </summary>
        IFocusBoxDatabase database;
        private readonly INotificator _notificator;
        public readonly IExperimentator noPomodoroExperiment;
        private readonly IFeatureManager featureManager;
        /// <summary>
        /// Resolved from Startup.ServiceProvider in the constructor and used only by
        /// SendDeviceActivity.
        /// </summary>
        private readonly DeviceActivitySender deviceActivitySender;
        /// <summary>
        /// Created at the end of StartApp; SendDeviceActivity and RegisterAtPushNotificator
        /// dereference it, so they rely on StartApp having run.
        /// </summary>
        PushHubCenterRegistrator PushHubCenterRegistrator;
        public readonly ILogTracer LogTracer;
        /// <summary>
        /// Built lazily once by MapDatabaseToUITestDatabase and reused, together with mapper, on
        /// later calls.
        /// </summary>
        MapperConfiguration databaseMapperConfig;
        IMapper mapper;


        #region PUBLIC PROPERTIES
        /// <summary>
        /// Filled only by RegisterSessionEvent while DeviceParameters.IsDebugMode is set; nothing
        /// in this class removes entries.
        /// </summary>
        public static List<SessionEvent> SessionEvents { get; } = new List<SessionEvent>();

        /// <summary>
        /// Added to the system clock by Now, so every time comparison here shifts with it; an
        /// offset of one hour makes Now run one hour ahead.
        /// </summary>
        public static TimeSpan CurrentTimeOffset = TimeSpan.Zero;

        public static DateTime Now => DateTime.Now + CurrentTimeOffset;

        /// <summary>
        /// Compared ignoring case against context names in RemoveEmptyRecentDefaultContext.
        /// </summary>
        public static string DefaultContextName = NotificationsResources.DefaultContextName;

        public DashboardModel Dashboard { get; }
        public DeviceState DeviceState { get; set; }

        /// <summary>
        /// Set by UpdateNotCompletedContextData from the sync result and cleared again by
        /// PushRemoteTimerState.
        /// </summary>
        internal bool IsLastActiveDeviceNotCurrent { get; private set; }

        /// <summary>
        /// Swaps between the Apple and PKCE database implementations to match the provider; any
        /// other implementation, such as the UI-test one, is kept as is. The database is then made
        /// to exist before the provider is stored on it, so a newly created instance is ready
        /// first.
        /// </summary>
        internal async Task SetAuthProvider(MobileServiceAuthenticationProviderExtended authProvider)
        {
            if (database is FocusBoxDatabaseAppleAuth appleAuth && authProvider != MobileServiceAuthenticationProviderExtended.Apple)
            {
                database = new FocusBoxDatabasePKCEAuthFlow();
            } 
			else if (database is FocusBoxDatabasePKCEAuthFlow && authProvider == MobileServiceAuthenticationProviderExtended.Apple)
            {
                database = new FocusBoxDatabaseAppleAuth();
			}

            await database.EnsureDataBaseExists();
            database.SetMobileServiceAuthenticationProvider(authProvider);
        }

        public ITimerModel Timer { get; set; }
        public Level CurrentLevel => Settings.CurrentLevel;
        public SettingsModel Settings { get; set; }
        internal bool AuthRunning => database.AuthRunning;

        /// <summary>
        /// Subtracted from every timer notification delay in ScheduleNotifications, so
        /// notifications are due 750 ms before the computed chunk end.
        /// </summary>
        public TimeSpan NotificationOffset { get; private set; } = TimeSpan.FromMilliseconds(750);

        /// <summary>
        /// ScheduledContextStartTime is nullable; when it is null the lifted comparison yields
        /// false, so no scheduled context counts as due.
        /// </summary>
        internal bool IsTimeToStartScheduledContext => Now >= DeviceParameters.ScheduledContextStartTime;

        /// <summary>
        /// RestorePurchaseAndSyncData and TrySyncAndLoadData check the same two flags inline before
        /// starting a sync.
        /// </summary>
        internal bool IsAppSyncRunning => Dashboard.IsSyncRunning || ResumeManager.Instance.IsResumeRunning;

        internal bool IsTimerWhithoutBreaksEnabledFromStore { get; set; } = true;

        /// <summary>
        /// Only full Internet access counts; any other NetworkAccess value reads as not connected.
        /// </summary>
        public bool IsInternetConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
        #endregion

        /// <summary>
        /// Dashboard and Settings start empty here; Timer and DeviceState stay unset until StartApp
        /// runs.
        /// </summary>
        public AppData(
            IFocusBoxDatabase database,
            ILogTracer tracer,
            INotificator notificator)
        {
            using (new Benchmark())
            {
                LogTracer = tracer;
                this.database = database;
                _notificator = notificator;
                noPomodoroExperiment = DependencyService.Get<IExperimentator>();
                featureManager = DependencyService.Get<IFeatureManager>();
                Dashboard = new DashboardModel();
                Settings = new SettingsModel();
                // Checking the string form guards the cast below, which would fail on a null
                // nullable provider.
                if (!string.IsNullOrEmpty(DeviceParameters.AuthProvider?.ToString()))
                {
                    this.database.SetMobileServiceAuthenticationProvider((MobileServiceAuthenticationProviderExtended)DeviceParameters.AuthProvider);
                }

                deviceActivitySender = Startup.ServiceProvider.GetService<DeviceActivitySender>();
            }
        }

        /// <summary>
        /// Both checks use lifted comparisons: a null LastActivityTime or LastTimerStartTime
        /// compares false and leaves the value untouched. With a reset time of 2 hours and last
        /// activity at 10:00, IncompleteIdleTime is cleared from 12:00 onward.
        /// </summary>
        public void ResetOutdatedStatesIfEnoughTimePassed(ContextModel context, DeviceState deviceState)
        {
            if (context.LastActivityTime?.Add(Data.Settings.IncompleteIdleResetTime) < Now)
            {
                context.IncompleteIdleTime = TimeSpan.Zero;
            }

            if (deviceState.LastTimerStartTime?.Add(Data.Settings.BreaksStreakResetTime) < Now)
            {
                deviceState.ShortBreakStreak = 0;
            }
        }

        /// <summary>
        /// Flow maps the timed-out state to a chunk type, or to none; the sound is decided before
        /// that check, so a timeout that yields no chunk can still play a sound. SaveLocal is not
        /// awaited here, so the method returns before the chunk is stored.
        /// </summary>
        public void FinishChunkByTimeout(ChunkData chunkData, bool isChunkFinishedNow = true)
        {
            ContextModel context = chunkData.ContextModel;

            ChunkType? chunkEventType = Flow.GetCompletedChunkTypeForTimeout(chunkData.TimerState);
            bool chunkExists = chunkEventType.HasValue;

            if (isChunkFinishedNow)
            {
                // Receives chunkExists as its isBoxCompleted argument, which drives the broken-box
                // and idle-reminder choices.
                PlayNotificationForFinishChunkByTimeout(chunkData.TimerState, chunkExists);
            }

            if (!chunkExists)
            {
                return;
            }

            switch (chunkEventType)
            {
                // A packing phase that times out becomes a Distracted chunk; its start is moved
                // back to the focused start, so the chunk covers focus plus packing.
                case ChunkType.Distracted:
                    Timer.MissedPackingCounter++;
                    Timer.Page?.OnPackingTimeoutShowOrHideTooltip();
                    chunkData.StartTime = Timer.LastFocusedTimerStart;
                    Timer.HandleChunkComplete();
                    break;
            }

            // IdleChunkSeconds and FocusedChunkMinutes are handed to Chunk.Create together with
            // the chosen type and the chunk data.
            var chunk = Chunk.Create(chunkEventType.Value, chunkData, Settings.IdleChunkSeconds, Settings.FocusedChunkMinutes);

            HandleChunkComplete(chunk, context, context.CurrentTodoItem, context.CurrentStep);
            // ContinueWith runs SendDeviceActivity once the save task completes, whether it
            // succeeded or faulted.
            SaveLocal(chunk, context, context.CurrentTodoItem, context.CurrentStep).ContinueWith(t => SendDeviceActivity());
            App.TraceCustomEvent(chunk.ChunkType.ToString() + "ChunkAdded");
        }

        /// <summary>
        /// Does nothing when notification sounds are off. The broken-box sound applies on every
        /// platform; the per-state sounds below are played only on UWP.
        /// </summary>
        private void PlayNotificationForFinishChunkByTimeout(TimerState timerState, bool isBoxCompleted)
        {
            if (!Settings.IsNotifySoundsEnabled)
            {
                return;
            }

            if (timerState == TimerState.Packing && isBoxCompleted && Settings.IsNotifyBrokenBoxEnabled)
            {
                App.PlaySound(SoundType.BrokenBox, Timer.IsTimerMute);
                return;
            }

            if (Device.RuntimePlatform == Device.UWP)
            {
                switch (timerState)
                {
                    // Packing deliberately plays nothing here; the broken-box case was already
                    // handled above.
                    case TimerState.Packing:
                        break;
                    case TimerState.Idle:
                        if (isBoxCompleted && Settings.IdleReminder != ReminderType.Disabled)
                        {
                            App.PlaySound(SoundType.IdleReminder, Timer.IsTimerMute);
                        }
                        break;
                    case TimerState.Break:
                        if (Settings.IsNotifyBreakFinishedEnabled)
                        {
                            App.PlaySound(SoundType.BreakEnded, Timer.IsTimerMute);
                        }
                        break;
                    case TimerState.Focused:
                        App.PlaySound(SoundType.FinishedFocus, Timer.IsTimerMute);
                        break;
                }
            }
        }

        /// <summary>
        /// Ends the running chunk on user request and decides its type from the state and elapsed
        /// time, measured from chunkData.StartTime to Now. Returns null when no chunk results, for
        /// example for Idle, or for a short focus that leaves the idle total under one idle chunk.
        /// </summary>
        public async Task<Chunk> FinishChunkByUser(ChunkData chunkData, bool tooltips = true)
        {
            ContextModel context = chunkData.ContextModel;
            TimeSpan chunkTimeSpan = Now - chunkData.StartTime;
            ChunkType? chunkEventType = null;


            switch (chunkData.TimerState)
            {
                // Leaving Packing by user action turns the whole span since the focused start into
                // a Focused chunk and clears the missed-packing counter.
                case TimerState.Packing:
                    chunkEventType = ChunkType.Focused;
                    chunkData.StartTime = Timer.LastFocusedTimerStart;
                    if (tooltips)
                    {
                        Timer.Page?.ShowRateReminder(Dashboard.Total.FocusCount);
                    }
                    Timer.MissedPackingCounter = 0;
                    break;

                case TimerState.Focused:
                    // A focus of at least DistractedChunkMinutes becomes Distracted; shorter focus
                    // time is not lost but added to the context's idle total.
                    if (chunkTimeSpan.TotalMinutes >= Settings.DistractedChunkMinutes)
                    {
                        if (Settings.IsNotifyBrokenBoxEnabled)
                        {
                            App.PlaySound(SoundType.BrokenBox, Timer.IsTimerMute);
                        }
                        chunkEventType = ChunkType.Distracted;
                        if (tooltips)
                        {
                            Timer.Page?.ToggleTooltipOnCanceledFocusAfterDistracted();
                        }
                    }
                    else
                    {
                        if (Settings.IsSoundInterruptFocusEnabled)
                        {
                            App.PlaySound(SoundType.InterruptedFocus, Timer.IsTimerMute);
                        }
                        if (tooltips)
                        {
                            Timer.Page?.ToggleTooltipOnCanceledFocusBeforeDistracted();
                        }
                        context.IncompleteIdleTime += chunkTimeSpan;
                        // With an idle length of 5 min, a stored total of 3 min and a 4 min focus,
                        // the total becomes 7 min: an Idle chunk spans the last 7 min ending now,
                        // and 2 min are carried over.
                        if (context.IncompleteIdleTime > Settings.GetChunkLength(TimerState.Idle))
                        {
                            chunkEventType = ChunkType.Idle;
                            chunkData.EndTime = Now;
                            chunkData.StartTime = chunkData.EndTime - context.IncompleteIdleTime;
                            context.IncompleteIdleTime -= Settings.GetChunkLength(TimerState.Idle);
                        }
                    }
                    break;

                // Idle time only accumulates; no chunk is made until a later call pushes the total
                // past the idle length.
                case TimerState.Idle:
                    context.IncompleteIdleTime += chunkTimeSpan;
                    break;
            }

            // Runs for every state before the chunk is created, so the timer is reset even when no
            // chunk is produced.
            Timer.HandleChunkComplete();

            Chunk finishedChunk = null;

            if (chunkEventType.HasValue)
            {
                finishedChunk = Chunk.Create(chunkEventType.Value, chunkData, Settings.IdleChunkSeconds, Settings.FocusedChunkMinutes);

                HandleChunkComplete(finishedChunk, context, context.CurrentTodoItem, context.CurrentStep);
                App.TraceCustomEvent(finishedChunk.ChunkType.ToString() + "ChunkAdded");
            }

            // Called even with a null chunk so that the context, including its changed
            // IncompleteIdleTime, is still persisted.
            await SaveLocal(finishedChunk, context, context.CurrentTodoItem, context.CurrentStep);
            SendDeviceActivity();
            return finishedChunk;
        }

        /// <summary>
        /// Unlike FinishChunkByUser, a Focused state becomes a Focused chunk regardless of elapsed
        /// time. Idle only adds to the idle total, and any other state produces no chunk and
        /// returns null.
        /// </summary>
        public async Task<Chunk> FinishChunkByStepOrTaskComplete(ChunkData chunkData)
        {
            var context = chunkData.ContextModel;
            Chunk finishedChunk = null;

            if (chunkData.TimerState == TimerState.Focused)
            {
                finishedChunk = Chunk.Create(ChunkType.Focused, chunkData, Settings.IdleChunkSeconds, Settings.FocusedChunkMinutes);
                Timer.HandleChunkComplete();
            }
            if (chunkData.TimerState == TimerState.Packing)
            {
                chunkData.StartTime = Timer.LastFocusedTimerStart;
                finishedChunk = Chunk.Create(ChunkType.Focused, chunkData, Settings.IdleChunkSeconds, Settings.FocusedChunkMinutes);
                Timer.HandleChunkComplete();
                Timer.MissedPackingCounter = 0;
            }
            if (chunkData.TimerState == TimerState.Idle)
            {
                var chunkEndTime = Now;
                var idleTime = chunkEndTime - chunkData.StartTime;
                context.IncompleteIdleTime += idleTime;
            }

            if (finishedChunk != null)
            {
                HandleChunkComplete(finishedChunk, context, context.CurrentTodoItem, context.CurrentStep);
            }
            await SaveLocal(finishedChunk, Timer.CurrentContext, Timer.CurrentContext.CurrentTodoItem, Timer.CurrentContext.CurrentStep);
            SendDeviceActivity();
            return finishedChunk;
        }

        /// <summary>
        /// Returns true at once when already logged in. On success it stores the provider and
        /// replaces the device states with a fresh one, then pushes.
        /// </summary>
        public async Task<bool> TrySignIn()
        {
            if (DeviceParameters.IsLoggedIn)
            {
                return true;
            }

            var result = await database.Authenticate();
            if (result == AuthorizationResult.InProgress)
            {
                await App.DisplayAppInfoAlert(AppResources.PleaseWait, AppResources.SyncDialog_Message, AppResources.GotIt, "TrySignIn");
                return false;
            }

            if (result != AuthorizationResult.Successful)
            {
                var isUnfinishedAuthorization = result == AuthorizationResult.UnfinishedAuthorization;
                // The UWP-specific text is chosen only for an unfinished authorization on UWP;
                // every other failure gets the generic message.
                var signInIssueMessage = Device.RuntimePlatform == Device.UWP && isUnfinishedAuthorization ?
                    IssuesTextResources.Auth_Issue_Message_UWP : IssuesTextResources.Auth_Issue_Message;
                await App.DisplayAppInfoAlert(IssuesTextResources.Issue_Title, signInIssueMessage, AppResources.GotIt, "TrySignIn");
                return false;
            }
            DeviceParameters.AuthProvider = database.GetMobileServiceAuthenticationProvider();
            // The push handle is read before ClearDeviceStates so that the new device state can
            // carry it over.
            string currentPnsHandle = DeviceState.PushHubPnsHandle;
            await database.ClearDeviceStates(DeviceState);
            DeviceState = await database.CreateNewDeviceState(currentPnsHandle);
            await database.PushAsync();
            return true;
        }
        /// <summary>
        /// Null when the running Application is not an App; the LogError calls below dereference it
        /// directly.
        /// </summary>
        App CurrentApp => Xamarin.Forms.Application.Current as App;

        /// <summary>
        /// Restores purchase via Store if user is logged in;
        /// Sync and load data from Cloud
        /// </summary>
        /// <param name="purchaseTooltip">Is used to display purchase tooltip inside SyncAndLoadTask flow</param>
        /// <returns></returns>
        public async Task RestorePurchaseAndSyncData(Func<bool> purchaseTooltip)
        {
            // The store restore is attempted only when logged in and purchases are implemented;
            // TrySyncAndLoadData below runs whether the restore succeeded or not, unless a sync is
            // already running.
            if (DeviceParameters.IsLoggedIn && DeviceParameters.IsPurchaseImplemented)
            {
                if (Dashboard.IsSyncRunning || ResumeManager.Instance.IsResumeRunning)
                {
                    await App.DisplayAppInfoAlert(AppResources.SyncDialog_Title, AppResources.SyncDialog_Message, AppResources.Sure, "RestorePurchaseAndSyncData");
                    return;
                }
                try
                {
                    Dashboard.Page?.BlockUI(BlockType.Loading);
                    DependencyService.Get<IPurchaseManager>().ValidateStoreTokenStatus(DependencyService.Get<IPlatformStore>().StoreType);
                    await Startup.ServiceProvider.GetService<IStoreService>()?.Restore();
                }
                catch (Exception ex)
                {
                    CurrentApp.LogError(ex);
                }
                finally
                {
                    // The loading block is lifted in finally, so a failing restore cannot leave
                    // the UI blocked.
                    Dashboard.Page?.UnblockUI(BlockType.Loading);
                }
            }

            await TrySyncAndLoadData(purchaseTooltip);
        }

        /// <summary>
        /// Tries each guard in turn: login (it opens AccountPage when not logged in), popup
        /// consent, feature availability and no sync already running. Only then does it run a
        /// forced device sync with the UI blocked.
        /// </summary>
        public async Task TrySyncAndLoadData(Func<bool> showPopup)
        {
            if (!DeviceParameters.IsLoggedIn)
            {
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new AccountPage());
                return;
            }

            // A null delegate means no popup is needed; a delegate returning false stops the sync.
            if (showPopup != null && !showPopup.Invoke()) return;

            if (!featureManager.FeatureIsActive(Feature.Synchronization)) return;

            if (Dashboard.IsSyncRunning || ResumeManager.Instance.IsResumeRunning)
            {
                await App.DisplayAppInfoAlert(AppResources.SyncDialog_Title, AppResources.SyncDialog_Message, AppResources.Sure, "TrySyncAndLoadData");
                return;
            }

            try
            {
                Dashboard.Page?.BlockUI(BlockType.Syncing);

                // Passing true forces the cloud pull even when device-state sync is disabled in
                // settings; the clean-up below runs only when another device was reported as most
                // recent.
                if (await LoadLastActiveDeviceData(true))
                {
                    await RemoveEmptyRecentDefaultContext();
                    // Every level whose PointsToNextLevel is below the synced total is marked as
                    // having shown its welcome screen.
                    foreach (Level level in Level.All)
                        if (Dashboard.Total.Dordalia > level.PointsToNextLevel)
                            level.SetWelcomeScreenShown(true);
                }
            }
            catch (HandledException ex)
            {
                CurrentApp.LogError(ex);
                App.DisplayAppInfoAlert(IssuesTextResources.Warning, ex.Message, AppResources.Ok, "TrySyncAndLoadData");
                App.TraceCustomEvent("SyncFlowHandled");
            }
            catch (Exception ex)
            {
                App.DisplayAppInfoAlert(IssuesTextResources.Sync_NotAvailable_Title, IssuesTextResources.Sync_NotAvailable_Message, AppResources.Close, "TrySyncAndLoadData");
                CurrentApp.LogError(ex);
                App.TraceCustomEvent("SyncFlowUnHandled");
            }
            finally
            {
                // The UI is unblocked and the dashboard controls rebuilt on every exit path.
                Dashboard.Page?.UnblockUI(BlockType.Syncing);
                Dashboard.Page?.InitDashboardControls();
            }
        }

        /// <summary>
        /// remove "default" context if contextModel.Name is the same as DefaultContextName and
        /// it was created recently and there is zero dordalia
        /// </summary>
        /// <returns></returns>
        private async Task RemoveEmptyRecentDefaultContext()
        {
            // Only a context named like DefaultContextName and created within the last 6 hours
            // qualifies; of several, the newest is taken. One created 3 hours ago with zero
            // Dordalia is removed, while one created 7 hours ago is kept.
            DateTime recentlyCreatedContextTime = Now.AddHours(-6);
            // get most recently created context if it's name is the same as DefaultContextName
            var recentDefaultContext = Dashboard.FocusContexts
                .Where(c => DefaultContextName.Equals(c.Name, StringComparison.InvariantCultureIgnoreCase) && c.CreatedAt != null && c.CreatedAt >= recentlyCreatedContextTime)
                .OrderByDescending(c => c.CreatedAt)
                .FirstOrDefault();

            // rewrite local context list with filtered list and delete default context
            if (recentDefaultContext?.Total.Dordalia == 0)
            {
                // Removed from the in-memory list first, because DeleteContextLocal only deletes
                // in the database and then recalculates progress.
                Dashboard.FocusContexts.Remove(recentDefaultContext);
                await DeleteContextLocal(recentDefaultContext);
            }
        }

        /// <summary>
        /// Rebuilds the in-memory models from the freshly pulled database. Contexts are ordered by
        /// LastActivityTime here, while StartApp orders them by current Dordalia.
        /// </summary>
        public async Task RefreshModelsAfterSync()
        {
            List<ContextModel> contexts = await DbReader.GetContexts(database, Dashboard);

            Dashboard.FocusContexts.Clear();
            foreach (var item in contexts.OrderByDescending(x => x.LastActivityTime))
        {
            Dashboard.FocusContexts.Add(item);
        }
            Settings settings = await database.GetSettings();

            await Settings.TransferValuesFromDb(settings);

            Level.UpdateFirstElementOfLevelCollection();

            // The timer model is swapped only while the timer is idle, so a running timer is not
            // replaced by a settings change that arrived through sync.
            if (Timer.TimerState == TimerState.Idle)
            {
                SetTimerModelFromSettings();
            }

            await LoadProgressData();
        }

        /// <summary>
        /// A swap creates a new model, so any state held by the previous timer object is dropped.
        /// If Timer already matches the setting, or is some other type, nothing changes and nothing
        /// is traced.
        /// </summary>
        public void SetTimerModelFromSettings(bool isChangedByUser = false)
        {
            var TraceMessage = string.Empty;
            switch (Timer)
            {
                case NoPomodoroTimerModel _:
                    if (!Settings.IsNoPomodoroFlow)
                    {
                        Timer = new PomodoroTimerModel();
                        TraceMessage = "PomodoroTimerEnabled";
                    }
                    break;
                case PomodoroTimerModel _:
                    if (Settings.IsNoPomodoroFlow)
                    {
                        Timer = new NoPomodoroTimerModel();
                        TraceMessage = "PomodoroTimerDisabled";
                    }
                    break;
            }

            if (isChangedByUser && !string.IsNullOrEmpty(TraceMessage))
            { App.TraceCustomEvent(TraceMessage); }

        }

        public void CancelSync() { if (Dashboard.IsSyncRunning) database.CancelSync(); }

        /// <summary>
        /// Deletes by Id only, then recalculates progress; it does not touch
        /// Dashboard.FocusContexts, which callers update themselves.
        /// </summary>
        public async Task DeleteContextLocal(ContextModel contextModel)
        {
            await database.DeleteContext(new Context { Id = contextModel.Id });
            await UpdateProgress();
            App.TraceCustomEvent("DeletedContext");
        }

        /// <summary>
        /// The item is first subtracted from progress (isSum false). Then its chunk is deleted, or
        /// else its step; an item with neither Id only changes progress.
        /// </summary>
        public async Task DeleteDordaliaItemLocal(Data.DordaliaItem dordaliaItem)
        {
            var dordaliaContext = GetContextById(dordaliaItem.ContextId);

            Dashboard.AppendToProgressModels(dordaliaItem, dordaliaContext, false);

            if (dordaliaItem.ChunkId != null)
            {
                var chunk = new Chunk { Id = dordaliaItem.ChunkId };
                await database.DeleteChunk(chunk);
                App.TraceCustomEvent("DeletedChunk");
            }
            else if (dordaliaItem.StepId != null)
            {
                var step = new Step { Id = dordaliaItem.StepId };
                await database.DeleteStep(step);
                // Clears the device's last active step when that step is the one deleted.
                if (DeviceState.LastActiveStepId == dordaliaItem.StepId)
                {
                    DeviceState.LastActiveStepId = null;
                }
                App.TraceCustomEvent("DeletedStep");
            }
        }

        public async Task DeleteTodoItemLocal(TodoItem todoItem)
        {
            await database.DeleteTodoItem(todoItem);
        }

        public async Task DeleteProviderDataLocal(TodoProvider providerToDelete)
        {
            await database.DeleteProviderTodoItems(providerToDelete.Name);

            foreach (var context in Dashboard.FocusContexts)
            {
                context.TodoBindings = context.TodoBindings?.Where(x => !x.ProviderKeyName.Equals(providerToDelete.Name, StringComparison.InvariantCultureIgnoreCase)).ToList();
                if (context.TodoBindings?.Count == 0)
                {
                    context.TodoBindings = null;
                }
                context.TodoItems = await database.GetTodoItems(date: Now.Date, context.Id);
                await SaveLocal(null, context);
                context.TodoTasksChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// GetContextById falls back to another context instead of returning null when the Id is
        /// unknown, so the null check mainly catches a missing ChunkId.
        /// </summary>
        public async Task UpgradeChunkLocal(Data.DordaliaItem dordaliaItem)
        {
            ContextModel context = GetContextById(dordaliaItem.ContextId);
            if (dordaliaItem.ChunkId == null || context == null)
            {
                App.DisplayAppInfoAlert(IssuesTextResources.Warning, IssuesTextResources.Chunk_NotUpgradableItem, AppResources.GotIt, "UpgradeChunkLocal");
                Exception ex = new Exception("ChunkId or context of dordalia is null. Can't set dordalia to focused. " + JsonConvert.SerializeObject(dordaliaItem));
                CurrentApp.LogError(ex);
                return;
            }
            await database.UpgradeChunk(dordaliaItem.ChunkId);
            // Progress is updated by subtracting the item's old values, converting it to Focused
            // and adding it back, so the totals move by exactly the difference.
            Dashboard.AppendToProgressModels(dordaliaItem, context, isSum: false);
            dordaliaItem.SetDordaliaChunkToFocused();
            Dashboard.AppendToProgressModels(dordaliaItem, context, isSum: true);

            App.TraceCustomEvent("UpgradedChunk");
        }

        /// <summary>
        /// The chunk is moved in the database, then its Dordalia is removed from the old context's
        /// progress, if found, and added to the new one after the item's context properties are
        /// updated.
        /// </summary>
        public async Task MoveChunkToContextLocal(Data.DordaliaItem dordaliaItem, ContextModel newContext)
        {
            if (dordaliaItem.ChunkId == null)
            {
                App.DisplayAppInfoAlert(IssuesTextResources.Warning, IssuesTextResources.Chunk_NotMovableItem, AppResources.GotIt, "MoveChunkToContextLocal");
                Exception ex = new Exception("ChunkId is null. Dordalia must be created from chunk." + JsonConvert.SerializeObject(dordaliaItem));
                CurrentApp.LogError(ex);
                return;
            }
            var currentContext = GetContextById(dordaliaItem.ContextId);

            await database.MoveChunkToContextUnbindTodo(dordaliaItem.ChunkId, newContext.Id);
            if (currentContext != null)
            {
                Dashboard.AppendToProgressModels(dordaliaItem, currentContext, false);
            }
            dordaliaItem.UpdateContextProperties(newContext.Id);

            Dashboard.AppendToProgressModels(dordaliaItem, newContext, true);
            App.TraceCustomEvent("DordaliaContextChanged");
        }

        /// <summary>
        /// When only the level order changed, the progress reload and the trace event are skipped.
        /// </summary>
        public async Task UpdateSettingsLocal(bool isLevelOrderChanged = false)
        {
            await database.UpdateSettings(Settings);
            if (!isLevelOrderChanged)
            {
                await UpdateProgress();
                App.TraceCustomEvent("SettingsChanged");
            }
        }

        /// <summary>
        /// The current-period reload runs on the thread pool while CheckTotalDordalia is awaited;
        /// totals are reloaded only when that check reports a change. Per-context progress is not
        /// refreshed here, unlike LoadCurrentProgressModels.
        /// </summary>
        public async Task UpdateProgress()
        {
            List<Task> updateProgress = new List<Task>();
            updateProgress.Add(Task.Run(async () =>
            {
                List<Data.DordaliaItem> dordaliaItems = await DbReader.LoadProgressFromDB(database, Dashboard.Current.DateFrom, Dashboard.Current.DateTo);
                Dashboard.Current.LoadProgressFromDordalia(dordaliaItems);
            }));
            if (await CheckTotalDordalia())
            {
                updateProgress.Add(LoadTotalProgressModel());
            }
            await Task.WhenAll(updateProgress);
        }

        public void HandleChunkComplete(Chunk completedChunk, ContextModel context, TodoItem todoItem, Step step)
        {
            if (completedChunk.ChunkType == ChunkType.Focused && Settings.IsSoundPackedBoxEnabled)
            {
                App.PlaySound(SoundType.PackedBox, Timer.IsTimerMute);
            }

            Timer.Page?.DrawChunk(completedChunk);
            Dashboard.AppendToProgressModels(completedChunk, context, true, step, todoItem);

            if (todoItem != null)
            {
                todoItem.LengthSeconds += completedChunk.LengthSeconds;
            }

            if (step != null)
            {
                step.LengthSeconds += completedChunk.LengthSeconds;
                if (Flow.ShouldAwardStepBonus(completedChunk, step))
                {
                    step.Dordalia += Flow.CalculateStepDordalia(completedChunk.Dordalia);
                }
            }
            if (Timer.Page != null && Timer.Page.IsCompact)
            {
                App.TraceCustomEvent("ChunkAddedInCompactMode");
            }
        }
        /// <summary>
        /// After the timer state is pushed, IsLastActiveDeviceNotCurrent is cleared.
        /// </summary>
        public async Task PushRemoteTimerState()
        {
            await PushRemote(true);
            IsLastActiveDeviceNotCurrent = false;
        }

        public async Task PushRemoteMetaData()
        {
            await PushRemote(false);
        }

        /// <summary>
        /// The device state is always updated locally; the cloud push happens only for a logged-in
        /// user.
        /// </summary>
        private async Task PushRemote(bool timerStateChanged)
        {
            await database.UpdateDeviceStateLocal(DeviceState, timerStateChanged);
            if (DeviceParameters.IsLoggedIn)
            {
                await database.PushAsync();
            }
        }

        public async Task SaveLocal(Chunk chunk = null, ContextModel context = null, TodoItem todoItem = null, Step step = null)
        {
            RegisterSessionEvent($"SaveLocal start: chunk {chunk != null}; context {context != null}; todoItem {todoItem != null}; step {step != null};");
            if (context != null)
                await database.SaveContext(context);
            if (chunk != null)
                await database.SaveChunk(chunk);
            if (todoItem != null)
                await database.SaveTodoItem(todoItem);
            if (step != null)
                await database.SaveStep(step);
            RegisterSessionEvent($"SaveLocal finish: chunk {chunk != null}; context {context != null}; todoItem {todoItem != null}; step {step != null};");
        }

        public Task SaveLocal(ContextModel localContext) => SaveLocal(null, localContext);

        /// <summary>
        /// Matches Ids ignoring case. When none is found the error is logged, not thrown, and the
        /// timer's current context or else the first dashboard context is returned, which is null
        /// only if both are missing.
        /// </summary>
        public ContextModel GetContextById(string contextId)
        {
            var context = Dashboard.FocusContexts.FirstOrDefault(x => x.Id.Equals(contextId, StringComparison.InvariantCultureIgnoreCase));
            if (context == null)
            {
                var ex = new HandledException("Can't find context with Id = " + contextId);
                context = Timer.CurrentContext != null ? Timer.CurrentContext : GetDefaultContext();
                CurrentApp.LogError(ex);
            }
            return context;
        }

        /// <summary>
        /// Sufficient method to get default context in Dashboard.
        /// Also logs error if context == null.
        /// </summary>
        /// <returns></returns>
        public ContextModel GetDefaultContext()
        {
            // Returns the first dashboard context, or null after logging when the list is empty.
            var context = Dashboard.FocusContexts.FirstOrDefault();
            if (context == null)
            {
                CurrentApp.LogError(new HandledException("Dashboard doesn't have context, possible data inconsistency."));
            }
            return context;
        }

        /// <summary>
        /// Returns without action while the device state is being modified or a timer is active.
        /// When an unfinished context exists the user must confirm discarding it, which resets the
        /// device state; then the timer page is opened with a fresh timer run.
        /// </summary>
        public async Task SetCurrentContext(ContextModel contextModel, TodoItem todoItem = null)
        {
            if (DeviceState.IsModifying)
                return;

            if (Timer.TimerState != TimerState.NotActive)
            {
                return;
            }

            RegisterSessionEvent();

            bool switchToContext = true;

            ResetOutdatedStatesIfEnoughTimePassed(contextModel, DeviceState);

            if (Dashboard.HasNotCompletedContext)
            {
                switchToContext = await App.DisplayAppConfirmAlert(IssuesTextResources.DiscardDialog_Title, IssuesTextResources.DiscardDialog_Message, IssuesTextResources.DiscartDialog_ButtonText, AppResources.Cancel, "SetCurrentContext");

                if (switchToContext)
                {
                    DeviceState.ResetProperties();
                    Controls.Dashboard.InterruptedContext.TraceExternalContext(false, IsLastActiveDeviceNotCurrent);
                }
            }

            if (!switchToContext)
            {
                return;
            }

            DependencyService.Get<IUIHelper>().RequireNoTermination();

            if (contextModel.TodoItems == null)
            {
                contextModel.TodoItems = await GetTodoItems(Now.Date, contextModel.Id);
            }

            if (CurrentLevel.EnabledTasks)
            {
                contextModel.CurrentTodoItem = (todoItem != null && !todoItem.IsCompleted) ? todoItem : null;
            }

            TimerPage timerPage = new TimerPage(contextModel);

            // Starts in Packing when contexts are enabled and more than one context exists,
            // otherwise in Focused.
            TimerState changedTimerState = CurrentLevel.EnabledContexts && Dashboard.FocusContexts.Count > 1 ? TimerState.Packing : TimerState.Focused;

            Timer.Reset();
            Timer.StartTimer(TimerState: changedTimerState, TimerStartTime: Now);
            await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(timerPage);
            timerPage.Activate();

            App.TraceCustomEvent("ContextSelected");
        }
        #region Notifications

        /// <summary>
        /// All TimerState notifications are cancelled before any are rescheduled, so calling this
        /// again replaces the earlier schedule. The delay is the time left in the chunk: a 25 min
        /// chunk started 10 min ago gives 15 min minus NotificationOffset.
        /// </summary>
        public void ScheduleNotifications(TimerState timerState, DateTime chunkStartTime, TimeSpan chunkLength)
        {
            if (_notificator == null)
            {
                return;
            }

            //try remove all previously sheduled notifications before scheduling new one
            CancelScheduledNotification(NotificationType.TimerState);

            TimeSpan chunkProgress = Now - chunkStartTime;

            // delay for scheduled notifications based on chunk passed time
            var delay = chunkLength - chunkProgress - NotificationOffset;

            if (delay <= TimeSpan.Zero)
            {
                // we are in negative time - it means that sheduled time is already passed - probable because of sleeping mode and no timer refresh
                return;
            }

            switch (timerState)
            {
                case TimerState.Idle:

                    //completing 'Trash box created' notification
                    ScheduleNotificationTrashBoxCreated(delay, (int)chunkLength.TotalMinutes);
                    // Receives the remaining delay as its chunk length, so intermediate reminders
                    // are spread over the time still left.
                    ScheduleIdleIntermediateNotifications(delay);

                    break;
                case TimerState.Focused:
                    //completing 'Locking of the box in   minutes' notification
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        ScheduleFocusedIntermediateNotifications(delay);
                    }
                    ScheduleNotificationOnPackingStart(delay, (int)chunkLength.TotalMinutes);

                    // If Packing is set to 0 minutes chunklength, the notification BeforeBoxBroken will be wrong!
                    ScheduleNotificationBeforeBoxBroken(delay + TimeSpan.FromMinutes(Settings.PackingChunkMinutes));

                    break;
                case TimerState.Packing:
                    //completing 'Your box is broken' notification
                    ScheduleNotificationBeforeBoxBroken(delay);
                    break;
                case TimerState.Break:
                    ScheduleNotificationOnBreakEnd(delay, (int)chunkLength.TotalMinutes);
                    break;
            }
        }

        /// <summary>
        /// Non-positive delays are dropped. Sound is requested only when enabled and the timer is
        /// not muted, and platform exceptions are logged instead of thrown.
        /// </summary>
        private void SchedulePlatformNotification(string message, string title, TimeSpan delay, bool isSoundEnabled, string soundName = null
            , NotificationType notificationType = NotificationType.TimerState)
        {
            if (delay <= TimeSpan.Zero)
            {
                return;
            }
            try
            {
                _notificator.Schedule(title, message, delay,
                    isSoundEnabled && !Timer.IsTimerMute, soundName, notificationType);
            }
            catch (Exception e)
            {
                var exception = new Exception("Caught notification platform exception - No crash", e);
                CurrentApp.LogError(exception);
            }
        }

        /// <summary>
        /// Skipped when the reminder fires only at chunk end or is disabled. Otherwise the enum's
        /// numeric value is used as the interval in minutes, and each message shows the elapsed
        /// minutes.
        /// </summary>
        private void ScheduleIdleIntermediateNotifications(TimeSpan chunkLength)
        {
            if (Settings.IdleReminder == ReminderType.When_Chunk_Finished ||
                Settings.IdleReminder == ReminderType.Disabled)
            {
                return;
            }

            ScheduleIntermediateNotifications(chunkLength, TimeSpan.FromMinutes((int)Settings.IdleReminder),
                NotificationsResources.IdleNotification_Title, NotificationsResources.IdleNotification_Message,
                SoundType.IdleReminder, (timeSpan) => (int)timeSpan.TotalMinutes);
        }

        /// <summary>
        /// Each focus reminder message shows the minutes remaining, chunk length minus the
        /// reminder's delay; any exception is logged here.
        /// </summary>
        private void ScheduleFocusedIntermediateNotifications(TimeSpan chunkLength)
        {
            try
            {
                if (Settings.FocusReminder == ReminderType.Disabled)
                {
                    return;
                }

                ScheduleIntermediateNotifications(chunkLength, TimeSpan.FromMinutes((int)Settings.FocusReminder),
                    NotificationsResources.FocusReminderNotification_Title, NotificationsResources.FocusReminderNotification_Message,
                    SoundType.FocusReminder, (timeSpan) => (int)(chunkLength.TotalMinutes - timeSpan.TotalMinutes));
            }
            catch (Exception ex)
            {
                CurrentApp.LogError(ex);
            }
        }

        /// <summary>
        /// Schedules one notification per interval while the delay is below length minus interval
        /// plus one minute. With a 25 min length and a 5 min interval the bound is 21 min, so
        /// reminders fire at 5, 10, 15 and 20 min.
        /// </summary>
        private void ScheduleIntermediateNotifications(TimeSpan chunkLength,
            TimeSpan delaySettings,
            string intermediateTitle, string intermediateMessage,
            SoundType notificationSound,
            Func<TimeSpan, int> calculateMinutes)
        {
            for (var delay = delaySettings; delay < chunkLength - delaySettings + TimeSpan.FromMinutes(1); delay += delaySettings)
            {
                SchedulePlatformNotification(
                    string.Format(intermediateMessage, calculateMinutes(delay)),
                    intermediateTitle, delay,
                    Settings.IsNotifySoundsEnabled, FocusBox.Data.Sounds.GetSoundFileName(notificationSound));
            }
        }

        /// <summary>
        /// Fires at the end of an idle chunk unless idle reminders are disabled; the message shows
        /// the idle chunk length in minutes.
        /// </summary>
        private void ScheduleNotificationTrashBoxCreated(TimeSpan delay, int idleChunkLengthMinutes)
        {
            if (Settings.IdleReminder == ReminderType.Disabled)
            {
                return;
            }

            string message = string.Format(NotificationsResources.IdleNotification_Message, idleChunkLengthMinutes);

            SchedulePlatformNotification(message, NotificationsResources.IdleNotification_Title, delay,
                Settings.IsNotifySoundsEnabled, FocusBox.Data.Sounds.GetSoundFileName(SoundType.IdleReminder));
        }

        /// <summary>
        /// The title shows the break length in minutes; nothing is scheduled when break-finished
        /// notifications are off.
        /// </summary>
        private void ScheduleNotificationOnBreakEnd(TimeSpan delay, int breakChunkLengthMinutes)
        {
            if (!Settings.IsNotifyBreakFinishedEnabled)
            {
                return;
            }

            SchedulePlatformNotification(NotificationsResources.BreakNotification_Message, string.Format(NotificationsResources.BreakNotification_Title, breakChunkLengthMinutes), delay,
                Settings.IsNotifySoundsEnabled, FocusBox.Data.Sounds.GetSoundFileName(SoundType.BreakEnded));
        }

        /// <summary>
        /// The title is formatted with the packing length converted to seconds (minutes times 60).
        /// </summary>
        internal void ScheduleNotificationOnPackingStart(TimeSpan delay, int focusedChunkLengthMinutes)
        {
            SchedulePlatformNotification(
                string.Format(NotificationsResources.FocusedNotification_Message, focusedChunkLengthMinutes),
                string.Format(NotificationsResources.FocusedNotification_Title, Settings.PackingChunkMinutes * 60), delay,
                Settings.IsNotifySoundsEnabled, FocusBox.Data.Sounds.GetSoundFileName(SoundType.FinishedFocus));
        }

        /// <summary>
        /// Not shown on Android or iOS; it uses the OnOtherOSAvailable type, so cancelling
        /// TimerState notifications leaves it in place.
        /// </summary>
        private void ScheduleNotificationMobileVersionAvailable(TimeSpan delay)
        {
            if (DeviceParameters.IsPlatformAndroidOrIOS)
            {
                return;
            }

            SchedulePlatformNotification(NotificationsResources.AndroidNewVersionNotification_Message, NotificationsResources.AndroidNewVersionNotification_Title, delay,
                Settings.IsNotifySoundsEnabled, null, NotificationType.OnOtherOSAvailable);
        }

        /// <summary>
        /// Uses the TimerStateSleepMode type, so it is unaffected by the TimerState cancellation in
        /// ScheduleNotifications.
        /// </summary>
        internal void ScheduleNotificationOnBoxIsBroken(TimeSpan delay)
        {
            if (!Settings.IsNotifyBrokenBoxEnabled)
            {
                return;
            }

            SchedulePlatformNotification(
                NotificationsResources.BrokenNotification_Message,
                NotificationsResources.BrokenNotification_Title, delay,
                Settings.IsNotifySoundsEnabled, FocusBox.Data.Sounds.GetSoundFileName(SoundType.BrokenBox), NotificationType.TimerStateSleepMode);
        }

        /// <summary>
        /// Fires 30 seconds before the given delay; a 20 s delay gives -10 s, so nothing is
        /// scheduled.
        /// </summary>
        internal void ScheduleNotificationBeforeBoxBroken(TimeSpan delay)
        {
            var editedDelay = delay - TimeSpan.FromSeconds(30);
            if (editedDelay <= TimeSpan.Zero || !Settings.IsNotifyBrokenBoxEnabled)
            {
                return;
            }

            SchedulePlatformNotification(
                NotificationsResources.BeforeBrokenNotification_Message,
                NotificationsResources.BeforeBrokenNotification_Title, editedDelay,
                Settings.IsNotifySoundsEnabled, FocusBox.Data.Sounds.GetSoundFileName(SoundType.CriticalPacking));
        }

        /// <summary>
        /// Always clears previous scheduled-context notifications first. A scheduled Id that no
        /// longer matches a dashboard context resets the stored schedule. A start time already past
        /// gives a negative delay, which SchedulePlatformNotification drops.
        /// </summary>
        public void TryScheduleNotificationsForScheduledContext()
        {
            CancelScheduledContextHistoryAndNotifications();
            if (!DeviceParameters.IsScheduledContextExists)
            {
                return;
            }

            var scheduledContext = Dashboard.FocusContexts.FirstOrDefault(x => x.Id.Equals(DeviceParameters.ScheduledContextId, StringComparison.InvariantCultureIgnoreCase));
            if (scheduledContext == null)
            {
                DeviceParameters.ResetScheduledContext();
                return;
            }


            string scheduledContextName = scheduledContext.Name;
            TimeSpan delayForStart = DeviceParameters.ScheduledContextStartTime.Value - Now;
            ScheduleContextStartNotification(scheduledContextName, delayForStart, DeviceParameters.ScheduledContextStartTime.Value);

            // The reminder is skipped when the configured hours are 0 or when the reminder time
            // has already passed.
            var delayForPreStartReminder = delayForStart - DeviceParameters.ReminderTimeSpanBeforeScheduledContext;
            if (DeviceParameters.ReminderHoursBeforeScheduledContext == 0
                || delayForPreStartReminder <= TimeSpan.Zero)
            {
                // nothing to do
                return;
            }

            ScheduleContextReminderNotification(scheduledContextName, delayForPreStartReminder);
        }

        /// <summary>
        /// Cancels both scheduled-context notification types and clears the notification history;
        /// history errors are logged.
        /// </summary>
        internal void CancelScheduledContextHistoryAndNotifications()
        {
            CancelScheduledNotification(NotificationType.ContextReminder);
            CancelScheduledNotification(NotificationType.ScheduledContextStart);
            try
            {
                _notificator?.ClearHistory();
            }
            catch (Exception e)
            {
                var exception = new Exception("Caught notification platform exception - No crash", e);
                CurrentApp.LogError(exception);
            }
        }

        private void ScheduleContextReminderNotification(string contextName, TimeSpan delay)
        {
            var hoursLeft = HoursStringFormatTranslator.HoursToHumanReadableFormat(DeviceParameters.ReminderHoursBeforeScheduledContext);

            SchedulePlatformNotification(
                string.Format(NotificationsResources.ScheduledContext_Reminder_Message, contextName, hoursLeft),
                string.Format(NotificationsResources.ScheduledContext_Reminder_Title, contextName),
                delay,
                Settings.IsNotifySoundsEnabled,
                FocusBox.Data.Sounds.GetSoundFileName(SoundType.IdleReminder),
                NotificationType.ContextReminder);
        }

        /// <summary>
        /// While the timer is idle, the platform timer-service notification text is also updated
        /// with the context name and start time.
        /// </summary>
        private void ScheduleContextStartNotification(string contextName, TimeSpan delay, DateTime startDateTime)
        {
            if (Timer.TimerState == TimerState.Idle)
            {
                // "t" is the short time pattern of the current culture.
                var startTimeString = startDateTime.ToString("t");
                var androidNotify = string.Format(OSDependedResources.Andro_Notify_Text, contextName, startTimeString);
                DependencyService.Get<IUIHelper>()?.UpdateTimerServiceNotification(androidNotify);
            }

            SchedulePlatformNotification(
                string.Format(NotificationsResources.ScheduledContext_Message, contextName),
                string.Format(NotificationsResources.ScheduledContext_Title, contextName),
                delay,
                Settings.IsNotifySoundsEnabled,
                FocusBox.Data.Sounds.GetSoundFileName(SoundType.IdleReminder),
                NotificationType.ScheduledContextStart);
        }

        #endregion Notifications

        public bool DatabaseInitialized => database?.Initialized ?? false;

        /// <summary>
        /// Records an event only in debug mode. The caller attributes are filled from the call
        /// site; the title defaults to the calling member's name and the message to "empty
        /// message", and a full stack trace is captured for each event.
        /// </summary>
        public static void RegisterSessionEvent(string title = null, string message = null, [CallerMemberName] string callerMemberName = null,
           [CallerFilePath] string callerFilePath = null, [CallerLineNumber] int callerLineNumber = 0)
        {
            if (DeviceParameters.IsDebugMode)
            {
                SessionEvents.Add(new SessionEvent()
                {
                    EventDateTime = Now,
                    CallerMemberName = callerMemberName,
                    CallerFilePath = callerFilePath,
                    CallerLineNumber = callerLineNumber,
                    Message = message ?? "empty message",
                    Title = title ?? callerMemberName,
                    StackTrace = new StackTrace().ToString(),
                });
            }
        }

        /// <summary>
        /// Loads last active device state from cloud and sets currents context states if it differs from the last one.
        /// </summary>
        /// <param name="forceSyncOtherDevices">Is used to prevent isSyncDeviceStateEnabled flag.</param>
        /// <returns>is last active device different from current</returns>
        public async Task<bool> LoadLastActiveDeviceData(bool forceSyncOtherDevices = false)
        {
            RegisterSessionEvent();
            string deviceName = AppResources.this_device;
            bool lastActiveDeviceIsNotCurrent = false;
            RegisterSessionEvent($"IsLoggedIn: {DeviceParameters.IsLoggedIn}, IsSyncDeviceStateEnabled: {Settings.IsSyncDeviceStateEnabled}, forceSyncOtherDevices: {forceSyncOtherDevices}");
            // Cloud restore runs only for a logged-in user and when device-state sync is on or
            // forced; otherwise only the skip is recorded.
            if (DeviceParameters.IsLoggedIn && (Settings.IsSyncDeviceStateEnabled || forceSyncOtherDevices))
            {
                var mostRecentlyActiveDeviceState = await database.GetLastActiveDeviceFromCloud();
                if (mostRecentlyActiveDeviceState == null)
                {
                    RegisterSessionEvent("Error - Null for device state");
                    // This early return is the only path that skips UpdateNotCompletedContextData.
                    return false;
                }

                RegisterSessionEvent("Current device is " + DeviceState.DisplayName + ", id " + DeviceState.Id);
                RegisterSessionEvent("Most recent device is " + mostRecentlyActiveDeviceState.DisplayName + ", id " + mostRecentlyActiveDeviceState.Id);
                lastActiveDeviceIsNotCurrent = DeviceParameters.DeviceId != mostRecentlyActiveDeviceState.DeviceId;
                RegisterSessionEvent($"lastActiveDeviceIsNotCurrent: {lastActiveDeviceIsNotCurrent}");
                // A forced call pulls even when this device is already the most recent.
                if (lastActiveDeviceIsNotCurrent || forceSyncOtherDevices)
                {
                    RegisterSessionEvent("Recent device Id is different from current");
                    // Restore database and UI elements
                    try
                    {
                        await database.PullAsync();
                        await RefreshModelsAfterSync();

                        // if other device is still more recent
                        mostRecentlyActiveDeviceState = await database.GetMostRecentlyActiveDevice();
                        lastActiveDeviceIsNotCurrent = DeviceParameters.DeviceId != mostRecentlyActiveDeviceState.DeviceId;
                        if (lastActiveDeviceIsNotCurrent)
                        {
                            deviceName = string.Format(AppResources.Device_Name, mostRecentlyActiveDeviceState.DisplayName);

                            // The local device state takes over the other device's timer state,
                            // which UpdateNotCompletedContextData then reads.
                            DeviceState.SetPropertiesFromOtherDeviceState(mostRecentlyActiveDeviceState);
                        }
                    }
                    catch (Exception ex)
                    {
                        CurrentApp.LogError(ex);
                        if (ex is HandledException)
                        {
                            await App.DisplayAppInfoAlert(IssuesTextResources.Warning, ex.Message, AppResources.Ok, "LoadLastActiveDeviceData");
                        }
                    }
                }
            }
            else
            {
                RegisterSessionEvent($"Device state load skipped. IsLoggedIn = {DeviceParameters.IsLoggedIn}. IsSyncDeviceStateEnabled = {Settings.IsSyncDeviceStateEnabled}. ForceSyncOtherDevices = {forceSyncOtherDevices}");
            }

            await UpdateNotCompletedContextData(deviceName, lastActiveDeviceIsNotCurrent);
            return lastActiveDeviceIsNotCurrent;
        }

        /// <summary>
        /// Does not pull from cloud, uses data from device
        /// </summary>
        /// <param name="deviceName"></param>
        /// <param name="lastActiveDeviceIsNotCurrent"></param>
        /// <returns></returns>
        public async Task UpdateNotCompletedContextData(string deviceName = null, bool lastActiveDeviceIsNotCurrent = false)
        {
            if (deviceName == null) deviceName = AppResources.this_device;
            IsLastActiveDeviceNotCurrent = lastActiveDeviceIsNotCurrent;
            RegisterSessionEvent("Loaded Device State is " + DeviceState.LastTimerState.ToString());
            ContextModel LastActiveContextModel = Dashboard.FocusContexts.FirstOrDefault(c => c.Id.Equals(DeviceState.LastActiveContextId, StringComparison.OrdinalIgnoreCase));

            LogTracer.CollectLog("UpdateNotCompletedContextData_NotCompetedContextId: " + LastActiveContextModel?.Id);
            if (LastActiveContextModel == null)
            { // No more current context
                if (Dashboard.NotCompletedContext != null)
                {
                    Dashboard.NotCompletedContext.CurrentStep = null;
                    Dashboard.NotCompletedContext.CurrentTodoItem = null;
                    Dashboard.NotCompletedContext = null;
                }
                return;
            }
            LastActiveContextModel.LastActivityTime = DeviceState.LastTimerStartTime;
            LastActiveContextModel.MostRecentDeviceName = deviceName;

            if (DeviceState.LastActiveStepId != null)
            {
                // The step is reloaded from the database when another device was last active or
                // none is loaded yet; a missing step Id clears it.
                if (lastActiveDeviceIsNotCurrent || LastActiveContextModel.CurrentStep == null)
                {
                    LastActiveContextModel.CurrentStep = await database.GetStep(DeviceState.LastActiveStepId);
                }
            }
            else if (DeviceState.LastActiveStepId == null)
            {
                LastActiveContextModel.CurrentStep = null;
            }
            if (DeviceState.LastActiveTodoItemId != null)
            {
                if (lastActiveDeviceIsNotCurrent || LastActiveContextModel.CurrentTodoItem == null)
                {
                    LastActiveContextModel.CurrentTodoItem = await database.GetTodoItem(DeviceState.LastActiveTodoItemId);
                }
            }
            else if (DeviceState.LastActiveTodoItemId == null)
            {
                LastActiveContextModel.CurrentTodoItem = null;
            }

            Dashboard.NotCompletedContext = LastActiveContextModel;
        }

        /// <summary>
        /// Scheduled Context can start only when last chunk ends before ScheduledContextStartTime
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> IsScheduledContextCanStart()
        {
            // All conditions must hold: a start time and Id are set, the last chunk (if any) ended
            // no later than the start time, the start time has been reached, and no unfinished
            // context is waiting.
            DateTime? lastChunkEndTime = await database.GetLastChunkEndTime();
            return DeviceParameters.ScheduledContextStartTime != null
                     && !string.IsNullOrEmpty(DeviceParameters.ScheduledContextId)
                     && (lastChunkEndTime == null
                         || DeviceParameters.ScheduledContextStartTime >= lastChunkEndTime)
                     && IsTimeToStartScheduledContext
                     && !Dashboard.HasNotCompletedContext;
        }

        /// <summary>
        /// Cancels every scheduled notification and clears the history; platform exceptions are
        /// logged.
        /// </summary>
        public void CancelScheduledNotifications()
        {
            try
            {
                _notificator?.CancelAllScheduled();
                _notificator?.ClearHistory();
                RegisterSessionEvent("Notifications cancelled");
            }
            catch (Exception e)
            {
                var exception = new Exception("Caught notification platform exception - No crash", e);
                CurrentApp.LogError(exception);
            }
        }

        /// <summary>
        /// Cancels only the given type; failures here are passed to SaveErrorLogToAzure instead of
        /// LogError.
        /// </summary>
        public void CancelScheduledNotification(NotificationType notificationType)
        {
            try
            {
                _notificator?.CancelScheduledNotification(notificationType);
                RegisterSessionEvent($"Notification {notificationType} cancelled");
            }
            catch (Exception e)
            {
                var exception = new Exception("Caught notification platform exception - No crash", e);
                SaveErrorLogToAzure(exception);
            }
        }

        public void SleepApp()
        {
        }

        /// <summary>
        /// Log is saved to a local database and pushed right away if instantPush is set.
        /// If the database is not initialized yet, the exception is queued to be saved after init.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="isInternetConnected"></param>
        /// <param name="instantPush"></param>
        /// <returns></returns>
        public async Task SaveErrorLogToAzure(Exception ex, bool isInternetConnected = true, bool instantPush = true)
        {
            try
            {
                RegisterSessionEvent();
                // Before the database is initialized, the exception goes to the App startup queue,
                // which SaveStartupExceptions drains later.
                if (DatabaseInitialized)
                {
                    await database.SaveErrorLog(ex, isInternetConnected);
                    if (instantPush)
                    {
                        // PushRemoteMetaData updates the device state locally and pushes only when
                        // logged in.
                        PushRemoteMetaData();
                    }
                }
                else
                {
                    // if database first error - add it to App queue to be saved right after database init.
                    App.SaveStartupException(ex);
                }
            }
            catch (Exception ex2)
            {
            }
        }

        public async Task SignOut()
        {
            await database.Logout();
            App.TraceCustomEvent("SyncSignOut");
        }

        /// <summary>
        /// Items with a due date come first, by ascending due date, then undated ones; ties go to
        /// the newest CreateDate. Due Monday, due Friday, then undated items from newest to oldest.
        /// </summary>
        public async Task<List<TodoItem>> GetTodoItems(DateTime date, string contextId)
        {
            return (await database.GetTodoItems(date, contextId)).OrderBy(x => !x.DueDate.HasValue).ThenBy(x => x.DueDate).ThenByDescending(x => x.CreateDate).ToList();
        }

        public async Task<List<ErrorLog>> GetErrors()
        {
            return await database.GetAllErrors();
        }

        /// <summary>
        /// Order matters: the database must exist before reading the device state. Settings are
        /// loaded before the timer model is picked from IsNoPomodoroFlow, and contexts must be in
        /// the dashboard before progress is loaded per context.
        /// </summary>
        public async Task StartApp()
        {
            using (new Benchmark())
            {
                await database.EnsureDataBaseExists();
                Settings settings;

                DeviceState deviceState = await database.GetThisDeviceState();
                if (deviceState == null)
                {
                    deviceState = await database.CreateNewDeviceState();
                }
                DeviceState = deviceState;

                settings = await database.GetSettings();
                if (settings == null)
                {
                    settings = await database.CreateDefaultSettings();
                }


                await Settings.TransferValuesFromDb(settings);
                Timer = Settings.IsNoPomodoroFlow ? (ITimerModel)new NoPomodoroTimerModel() : new PomodoroTimerModel();
                List<ContextModel> contexts = await DbReader.GetContexts(database, Dashboard);
                // A null result means no contexts are stored yet, and a default context is
                // created.
                if (contexts == null)
                {
                    contexts = await DbReader.CreateDefaultContext(database, Dashboard);
                }

                // Contexts are added by current-period Dordalia, highest first.
                foreach (var item in contexts.OrderByDescending(x => x.Current.Dordalia))
                {
                    Dashboard.FocusContexts.Add(item);
                }
                await LoadProgressData();
                PushHubCenterRegistrator = new PushHubCenterRegistrator();
            }
        }

        /// <summary>
        /// Current progress always loads; totals load only when CheckTotalDordalia reports a
        /// change, and both run concurrently.
        /// </summary>
        private async Task LoadProgressData()
        {
            RegisterSessionEvent();
            List<Task> loadProgress = new List<Task>();
            loadProgress.Add(LoadCurrentProgressModels());
            if (await CheckTotalDordalia())
            {
                loadProgress.Add(LoadTotalProgressModel());
            }
            await Task.WhenAll(loadProgress);
        }

        /// <summary>
        /// return true if DB value != dashboard value or Total.Dordalia is 0
        /// </summary>
        /// <returns></returns>
        private async Task<bool> CheckTotalDordalia()
        {
            // The cached thirty-day sum is updated whenever a reload is due, so the next call
            // compares against the new value. A total of zero always forces a reload.
            var newThirtyDayDordalia = await database.GetLastThirtyDaysDordalia();
            var updateTotalProgress = newThirtyDayDordalia != Dashboard.LastThirtyDaysDordalia || Dashboard.Total.Dordalia == 0;
            if (updateTotalProgress)
            {
                // totalDordalia may not be available in Syncing tooltip.
                Dashboard.LastThirtyDaysDordalia = newThirtyDayDordalia;
            }
            return updateTotalProgress;
        }

        /// <summary>
        /// Call only when Dashboard.LastThirtyDaysDordalia != Dashboard.Total.Dordalia 
        /// </summary>
        /// <returns></returns>
        internal async Task LoadTotalProgressModel()
        {
            RegisterSessionEvent();
            // totalDordalia may not be available in Syncing tooltip.
            await Task.WhenAll(new List<Task>()
            {
                            Task.Run(async () => Dashboard.Total.Dordalia = await database.GetTotalDordalia()),
                            Task.Run(async () => Dashboard.Total.FocusCount =   await database.GetChunksCount(ChunkType.Focused)),
                            Task.Run(async () => Dashboard.Total.DistractedCount = await database.GetChunksCount(ChunkType.Distracted)),
                            Task.Run(async () => Dashboard.Total.IdleCount = await database.GetChunksCount(ChunkType.Idle))
             });
        }

        /// <summary>
        /// One database read feeds both the dashboard and each context, where items are filtered by
        /// context Id after the context's date range is aligned to the dashboard's.
        /// </summary>
        internal async Task LoadCurrentProgressModels()
        {
            RegisterSessionEvent();
            List<Data.DordaliaItem> dordaliaItems = await DbReader.LoadProgressFromDB(database, Dashboard.Current.DateFrom, Dashboard.Current.DateTo);
            Dashboard.Current.LoadProgressFromDordalia(dordaliaItems);
            foreach (ContextModel context in Dashboard.FocusContexts)
            {
                context.UpdateCurrentProgressDates(Dashboard.Current.DateFrom, Dashboard.Current.DateTo);
                context.Current.LoadProgressFromDordalia(dordaliaItems, context.Id);
            }
        }

        /// <summary>
        /// Drains the concurrent startup queue through LogError, but only after the database is
        /// initialized; TryDequeue guards against the queue being emptied concurrently.
        /// </summary>
        public void SaveStartupExceptions()
        {
            if (App.StartupExceptions != null && DatabaseInitialized)
            {
                while (!App.StartupExceptions.IsEmpty)
                {
                    Exception exception;
                    if (App.StartupExceptions.TryDequeue(out exception))
                    {
                        CurrentApp.LogError(exception);
                    }
                }
            }
        }

        public async Task<int> GetDeviceCountPerLastWeek()
        {
            return await database.GetDeviceCountPerLastWeek();
        }

        public void NotifyAboutMobile()
        {
            // Scheduled 8 seconds later, only at levels with basic labels and once total Dordalia
            // exceeds 50.
            if (CurrentLevel.ShowBasicLabels && Dashboard.Total.Dordalia > 50)
            {
                ScheduleNotificationMobileVersionAvailable(TimeSpan.FromSeconds(8));
            }
        }

        internal async Task<Chunk> GetLastChunk(string contextId)
        {
            return await database.GetLastChunk(contextId);
        }

        internal async Task<Chunk> GetFirstChunk()
        {
            return await database.GetFirstChunk();
        }

        internal async Task RegisterAtPushNotificatorAndSendActivity()
        {
            await RegisterAtPushNotificator();
            await SendDeviceActivity();
        }

        /// <summary>
        /// Without Internet access nothing is registered. Otherwise the native push handle is
        /// stored on DeviceState, the device is registered with the current level order, and the
        /// metadata is pushed.
        /// </summary>
        private async Task RegisterAtPushNotificator()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                RegisterSessionEvent("RegisterAtPushNotificator skipped. No Internet connection");
                return;
            }
            DeviceState.PushHubPnsHandle = await GetPnsHandle();
            await PushHubCenterRegistrator.RegisterDevice(CurrentLevel.Order);
            await PushRemoteMetaData();
        }

        private async Task<string> GetPnsHandle()
        {
            await DependencyService.Get<IPushServiceRegistrator>().RegisterAtNativePushNotificator();
            return DependencyService.Get<IPushServiceRegistrator>().PnsHandle;
        }

        /// <summary>
        /// Skipped during UI tests or when sending is disabled. An unregistered device starts
        /// registration and returns, so the activity goes out on a later call. Dordalia windows are
        /// taken from the last chunk's end date, not today: ending on the 15th gives the 15th–16th
        /// for the day and the 9th–16th for the week.
        /// </summary>
        public async Task SendDeviceActivity()
        {
            if (App.IsUITestRun)
                return;
            if (!DeviceParameters.IsSendingDeviceActivityEnabled)
            {
                return;
            }
            if (!PushHubCenterRegistrator.IsDeviceRegistered)
            {
                RegisterAtPushNotificator();
                return; // to retry on next send
            }
            var totalDordalia = Dashboard.Total.Dordalia;
            DateTime? lastChunkEndTime = await database.GetLastChunkEndTime();
            // Without any chunk both window sums stay 0 and a null end time is sent.
            var lastDayDordalia = 0;
            var weekOldDordalia = 0;
            if (lastChunkEndTime != null)
            {
                lastDayDordalia = await database.GetDordalia(null,
                    lastChunkEndTime.Value.Date, lastChunkEndTime.Value.Date.AddDays(1));
                weekOldDordalia = await database.GetDordalia(null,
                    lastChunkEndTime.Value.Date.AddDays(-6), lastChunkEndTime.Value.Date.AddDays(1));
            }
            var pnsHandle = DependencyService.Get<IPushServiceRegistrator>().PnsHandle;
            DeviceActivity.Instance.Update(lastChunkEndTime, totalDordalia, lastDayDordalia, weekOldDordalia, pnsHandle);
            await deviceActivitySender.Send(DeviceActivity.Instance);
        }

        /// <summary>
        /// GetAPIVersion is queried on every platform, but the reopen runs only on Android with API
        /// level 28 or lower.
        /// </summary>
        internal void ReopenAndroidApp()
        {
            var APILevel = DependencyService.Get<IUIHelper>().GetAPIVersion();
            if (Device.RuntimePlatform == Device.Android && APILevel <= 28)
            {
                DependencyService.Get<IUIHelper>().ReopenApp();
                RegisterSessionEvent("App reopened by unfreeze tapping");
                App.TraceCustomEvent("UnfreezeDroidUIByUser");
            }
        }
        /// <summary>
        ///  Checks whether the feature is active and shows the matching tooltip.
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="mainPageGrid"></param>
        /// <param name="isTrialShow"></param>
        /// <returns></returns>
        public bool CheckAndShowFeatureTooltip(Feature feature, Grid mainPageGrid, bool isTrialShow = true)
        {
            isTrialShow = isTrialShow && DeviceParameters.IsPurchaseImplemented;
            if (!featureManager.FeatureIsActive(feature))
            {
                Controls.Tooltips.TooltipControl.CreateFeatureUnavailableTooltip(feature, TooltipType.PaidFeatureUnavailable).Show(mainPageGrid, 0);
                return false;
            }
            if (isTrialShow && featureManager.TrialFeatureIsActive(feature))
            {
                TooltipType? tooltipType;
                switch (feature)
                {
                    case Feature.Tasks:
                        tooltipType = TooltipType.TasksTrial;
                        break;
                    case Feature.ManualAddChunk:
                        tooltipType = TooltipType.ManualAddChunkTrial;
                        break;
                    case Feature.Synchronization:
                        tooltipType = TooltipType.SynchronizationTrial;
                        break;
                    default:
                        tooltipType = null;
                        break;
                }
                Controls.Tooltips.TooltipControl.CreateFeatureUnavailableTooltip(feature, tooltipType).Show(mainPageGrid, 0);
            }

            return true;
        }

        public static async Task<bool> CheckDordaliaStoreVersion()
        {
            var storeVersion = Startup.ServiceProvider.GetService<IStorage>().DordaliaStoreVersion.Key;
            // The stored store-version key must equal "store_v2.0" ignoring case; any other value
            // shows the obsolete-store alert and returns false.
            bool isActualStoreVersion = "store_v2.0".Equals(storeVersion, StringComparison.OrdinalIgnoreCase);
            if (!isActualStoreVersion)
            {
                await App.DisplayAppInfoAlert(IssuesTextResources.Store_Is_Obsolete_Title, IssuesTextResources.Store_Is_Obsolete_Message, AppResources.Close, "CheckDordaliaStoreVersion");
            }
            RegisterSessionEvent("CheckStoreVersion: " + (isActualStoreVersion ? "Successful" : "Failed"));

            return isActualStoreVersion;
        }

        /// <summary>
        /// Runs only during UI tests. AutoMapper copies the properties with accessible setters into
        /// a new UI-test database, and MapProtectedProperties then copies the rest from the
        /// replaced instance, which is cast to the PKCE type.
        /// </summary>
        public void MapDatabaseToUITestDatabase()
        {
            if (!App.IsUITestRun)
                return;

            RegisterSessionEvent();

            if (databaseMapperConfig == null)
                databaseMapperConfig = new MapperConfiguration(cfg =>
                {
#pragma warning disable CS0618 // Type or member is obsolete
                    cfg.CreateMap<FocusBoxDatabasePKCEAuthFlow, FocusBoxDatabaseUITests>().IgnoreAllPropertiesWithAnInaccessibleSetter();
#pragma warning restore CS0618 // Type or member is obsolete
                });
            if (mapper == null)
                mapper = databaseMapperConfig.CreateMapper();

            var originalDatabase = database;
            database = mapper.Map<FocusBoxDatabaseUITests>(database);
            ((FocusBoxDatabaseUITests)database).MapProtectedProperties((FocusBoxDatabasePKCEAuthFlow)originalDatabase);
        }

        /// <summary>
        /// Unlike TrySignIn, no push handle is passed to the new device state.
        /// </summary>
        public async Task<DeviceState> CreateNewDeviceState()
        {
            return await database.CreateNewDeviceState();
        }
    }
}
