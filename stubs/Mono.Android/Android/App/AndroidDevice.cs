// Stand-in for Mono.Android (not served here): the plain device behind the Android stand-in. The example and the
// tests boot it, launch activities and read what the app posted; the Android types call its internal members.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
	public static class AndroidDevice
	{
		static readonly object gate = new object();
		static readonly List<Exception> crashes = new List<Exception>();
		static readonly List<Activity> activities = new List<Activity>();
		static readonly List<PostedNotification> notifications = new List<PostedNotification>();
		static readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
		static readonly List<PendingAlarm> alarms = new List<PendingAlarm>();
		static readonly List<Intent> startedIntents = new List<Intent>();
		static readonly Dictionary<Type, ServiceRecord> services = new Dictionary<Type, ServiceRecord>();
		static readonly List<(Intent intent, IServiceConnection connection)> waitingBindings = new List<(Intent, IServiceConnection)>();
		static readonly Timer alarmTimer = new Timer(_ => FireDueAlarms());
		static readonly List<string> sounds = new List<string>();
		static Type[] manifest;

		internal static readonly MainLooper Looper = new MainLooper(ex =>
		{
			lock (gate)
				crashes.Add(ex);
			Console.Error.WriteLine("[android main thread] unhandled exception: " + ex);
		});

		internal static Application App { get; private set; }

		internal static string FilesDir { get; private set; }

		internal static string PackageName { get; private set; }

		// Creates the app's process: Application.Context with this data folder (HOME points at it, as Xamarin.Android
		// does, so SpecialFolder.MyDocuments is <filesDir>/Documents) and the main looper.
		public static void Boot(string filesDir, string packageName = "quavanex.boxbybox")
		{
			FilesDir = Path.GetFullPath(filesDir);
			Directory.CreateDirectory(Path.Combine(FilesDir, "Documents"));
			Environment.SetEnvironmentVariable("HOME", FilesDir);
			PackageName = packageName;
			lock (gate)
			{
				activities.Clear();
				notifications.Clear();
				channels.Clear();
				alarms.Clear();
				startedIntents.Clear();
				services.Clear();
				waitingBindings.Clear();
				crashes.Clear();
				sounds.Clear();
			}
			manifest = null;
			App = new Application();
		}

		// Starts the activity as the launcher does: OnCreate(null), OnStart, OnResume on the main thread.
		public static TActivity Launch<TActivity>() where TActivity : Activity, new() =>
			(TActivity)RunOnMainThread(() =>
			{
				StartProcess(typeof(TActivity).Assembly);
				return BringToFront(typeof(TActivity));
			});

		// The process's first launch reads the manifests of the app and its libraries (the classes with [IntentFilter] or
		// [ContentProvider]) and creates their content providers before the activity, as Android does.
		static void StartProcess(Assembly app)
		{
			if (manifest != null)
				return;
			manifest = app.GetReferencedAssemblies().Select(Assembly.Load).Append(app).SelectMany(a => a.GetTypes())
				.Where(t => t.IsDefined(typeof(IntentFilterAttribute), false) || t.IsDefined(typeof(ContentProviderAttribute), false)).ToArray();
			foreach (Type type in manifest.Where(typeof(ContentProvider).IsAssignableFrom))
				((ContentProvider)Activator.CreateInstance(type)).OnCreate();
		}

		public static Activity CurrentActivity
		{
			get { lock (gate) return activities.LastOrDefault(); }
		}

		public static void Pause() => RunOnMainThread(() => { if (CurrentActivity?.LifecycleState == Activity.State.Resumed) CurrentActivity.Drive(Activity.State.Paused); });

		public static void Resume() => RunOnMainThread(() => CurrentActivity?.Drive(Activity.State.Resumed));

		public static void Stop() => RunOnMainThread(() => StopTop());

		public static void Destroy() => RunOnMainThread(() =>
		{
			Activity top = CurrentActivity;
			if (top == null)
				return;
			top.Drive(Activity.State.Destroyed);
			lock (gate)
				activities.Remove(top);
		});

		public static void RunOnMainThread(Action action) => Looper.Send(_ => action(), null);

		public static T RunOnMainThread<T>(Func<T> func)
		{
			T result = default;
			Looper.Send(_ => result = func(), null);
			return result;
		}

		public static IReadOnlyList<PostedNotification> Notifications
		{
			get { lock (gate) return notifications.ToList(); }
		}

		public static IReadOnlyList<NotificationChannel> Channels
		{
			get { lock (gate) return channels.Values.ToList(); }
		}

		public static IReadOnlyList<PendingAlarm> Alarms
		{
			get { lock (gate) return alarms.Where(a => !a.Operation.IsCanceled).OrderBy(a => a.TriggerAtElapsedMillis).ToList(); }
		}

		// Intents the app sent to other apps (store, settings, home screen).
		public static IReadOnlyList<Intent> StartedIntents
		{
			get { lock (gate) return startedIntents.ToList(); }
		}

		// Exceptions that escaped on the main thread (a real device would crash the app).
		public static IReadOnlyList<Exception> Crashes
		{
			get { lock (gate) return crashes.ToList(); }
		}

		static void StopTop()
		{
			Activity top = CurrentActivity;
			if (top != null && top.LifecycleState != Activity.State.Destroyed)
				top.Drive(Activity.State.Stopped);
		}

		static Activity BringToFront(Type type, Intent intent = null)
		{
			Activity top = CurrentActivity;
			Activity target;
			lock (gate)
				target = activities.LastOrDefault(a => a.GetType() == type);
			// An activity of the same type already in the stack is reused and moved to the top,
			// whereas Android's standard launch mode creates a new instance for each start.
			if (target == null || target != top)
			{
				if (top?.LifecycleState == Activity.State.Resumed)
					top.Drive(Activity.State.Paused);
				target ??= (Activity)Activator.CreateInstance(type);
				target.Intent ??= intent;
				lock (gate)
				{
					activities.Remove(target);
					activities.Add(target);
				}
			}
			target.Drive(Activity.State.Resumed);
			if (top != null && top != target && top.LifecycleState != Activity.State.Destroyed)
				top.Drive(Activity.State.Stopped);
			return target;
		}

		// Starts the activity the intent names or resolves to (the device's browser hands the app its links this way).
		public static void StartActivity(Intent intent)
		{
			Type type = intent.Component?.Type ?? Resolve(intent, typeof(Activity));
			if (type != null && typeof(Activity).IsAssignableFrom(type))
			{
				Looper.Post(_ => BringToFront(type, intent), null);
				return;
			}
			// Intents that resolve to no activity of the app are only recorded, and a home intent
			// stops the top activity; Android would open the other app, or throw
			// ActivityNotFoundException when nothing matches.
			lock (gate)
				startedIntents.Add(intent);
			if (intent.Action == Intent.ActionMain && intent.HasCategory(Intent.CategoryHome))
				Looper.Post(_ => StopTop(), null);
		}

		// An implicit intent goes to the app's activity or service whose [IntentFilter] names its action and, if it has
		// data, its scheme and path (as the manifest declares).
		static Type Resolve(Intent intent, Type kind)
		{
			var data = intent?.Data == null ? null : new System.Uri(intent.Data.ToString());
			return intent?.Action == null ? null : manifest?.FirstOrDefault(t => kind.IsAssignableFrom(t)
				&& t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(f => Array.IndexOf(f.Actions, intent.Action) >= 0
					&& f.DataScheme == data?.Scheme && (f.DataPath == null || f.DataPath == data.AbsolutePath)));
		}

		// The activity is done: it is destroyed and the one below it comes back.
		internal static void Finish(Activity activity) => Looper.Post(_ =>
		{
			// The finishing activity is destroyed before the one below is resumed, whereas Android
			// pauses it, resumes the one below, and only then stops and destroys it.
			activity.Drive(Activity.State.Destroyed);
			lock (gate)
				activities.Remove(activity);
			CurrentActivity?.Drive(Activity.State.Resumed);
		}, null);

		internal static void SendBroadcast(Intent intent)
		{
			Type type = intent.Component?.Type;
			// Only broadcasts that name a receiver class are delivered; unlike Android, an intent
			// that carries just an action reaches no receiver.
			if (type == null || !typeof(BroadcastReceiver).IsAssignableFrom(type))
				return;
			Looper.Post(_ => ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(App, intent), null);
		}

		// Alarms

		internal static void SetAlarm(AlarmType type, long triggerAtMillis, PendingIntent operation)
		{
			long elapsed = type == AlarmType.ElapsedRealtime || type == AlarmType.ElapsedRealtimeWakeup
				? triggerAtMillis
				: triggerAtMillis - Java.Lang.JavaSystem.CurrentTimeMillis() + SystemClock.ElapsedRealtime();
			lock (gate)
			{
				alarms.RemoveAll(a => a.Operation.Matches(operation));
				alarms.Add(new PendingAlarm(elapsed, operation));
			}
			RearmAlarmTimer();
		}

		internal static void CancelAlarms(PendingIntent operation)
		{
			lock (gate)
				alarms.RemoveAll(a => a.Operation.Matches(operation));
			RearmAlarmTimer();
		}

		static void RearmAlarmTimer()
		{
			lock (gate)
			{
				alarms.RemoveAll(a => a.Operation.IsCanceled);
				long due = alarms.Count == 0 ? Timeout.Infinite
					: Math.Clamp(alarms.Min(a => a.TriggerAtElapsedMillis) - SystemClock.ElapsedRealtime(), 0, 0xfffffffeL);
				alarmTimer.Change(due, Timeout.Infinite);
			}
		}

		static void FireDueAlarms()
		{
			List<PendingAlarm> due;
			lock (gate)
			{
				long now = SystemClock.ElapsedRealtime();
				due = alarms.Where(a => a.TriggerAtElapsedMillis <= now).OrderBy(a => a.TriggerAtElapsedMillis).ToList();
				alarms.RemoveAll(due.Contains);
			}
			foreach (PendingAlarm alarm in due)
				if (!alarm.Operation.IsCanceled)
					alarm.Operation.Send();
			RearmAlarmTimer();
		}

		// Notifications

		internal static void CreateChannel(NotificationChannel channel)
		{
			lock (gate)
				if (!channels.ContainsKey(channel.Id))
					channels[channel.Id] = channel;
		}

		internal static void Post(int id, Notification notification, bool foreground)
		{
			lock (gate)
			{
				bool hasChannel = notification.ChannelId != null && channels.ContainsKey(notification.ChannelId);
				if (Build.VERSION.SdkInt >= BuildVersionCodes.O && !hasChannel)
				{
					if (foreground)
						throw new Java.Lang.Exception("Bad notification for startForeground: invalid channel " + notification.ChannelId);
					return;
				}
				int index = notifications.FindIndex(p => p.Id == id);
				var posted = new PostedNotification(id, notification, foreground || (index >= 0 && notifications[index].IsForegroundService));
				if (index >= 0)
					notifications[index] = posted;
				else
					notifications.Add(posted);
			}
		}

		internal static void Cancel(int id, bool foregroundToo)
		{
			lock (gate)
				notifications.RemoveAll(p => p.Id == id && (foregroundToo || !p.IsForegroundService));
		}

		internal static void CancelAllNotifications()
		{
			lock (gate)
				notifications.RemoveAll(p => !p.IsForegroundService);
		}

		// Sounds

		internal static void Play(string file)
		{
			lock (gate)
				sounds.Add(file);
		}

		// The sounds the app started (asset file names), oldest first.
		public static IReadOnlyList<string> Sounds
		{
			get { lock (gate) return sounds.ToList(); }
		}

		// Services (callbacks run on the main thread, after the call returns, as on Android)

		sealed class ServiceRecord
		{
			public Service Service;
			public bool Started;
			public int LastStartId;
			public IBinder Binder;
			public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
		}

		static Type ServiceType(Intent intent)
		{
			Type type = intent?.Component?.Type ?? Resolve(intent, typeof(Service));
			return type != null && typeof(Service).IsAssignableFrom(type) ? type : null;
		}

		static ServiceRecord EnsureService(Type type)
		{
			ServiceRecord record;
			lock (gate)
				if (services.TryGetValue(type, out record))
					return record;
			record = new ServiceRecord { Service = (Service)Activator.CreateInstance(type) };
			lock (gate)
				services[type] = record;
			record.Service.OnCreate();
			List<(Intent intent, IServiceConnection connection)> waiting;
			lock (gate)
			{
				waiting = waitingBindings.Where(w => ServiceType(w.intent) == type).ToList();
				waitingBindings.RemoveAll(waiting.Contains);
			}
			foreach (var (intent, connection) in waiting)
				Connect(record, intent, connection);
			return record;
		}

		static void Connect(ServiceRecord record, Intent intent, IServiceConnection connection)
		{
			if (record.Connections.Contains(connection))
				return;
			if (record.Connections.Count == 0 && record.Binder == null)
				record.Binder = record.Service.OnBind(intent);
			record.Connections.Add(connection);
			if (record.Binder != null)
				connection.OnServiceConnected(intent.Component, record.Binder);
		}

		static void DestroyIfUnused(Type type, ServiceRecord record)
		{
			if (record.Started || record.Connections.Count > 0)
				return;
			lock (gate)
				services.Remove(type);
			record.Service.OnDestroy();
			if (record.Service.ForegroundNotificationId != 0)
				Cancel(record.Service.ForegroundNotificationId, true);
		}

		internal static ComponentName StartService(Intent intent)
		{
			Type type = ServiceType(intent);
			if (type == null)
				return null;
			Looper.Post(_ =>
			{
				ServiceRecord record = EnsureService(type);
				record.Started = true;
				// The value OnStartCommand returns is ignored, whereas Android uses it to decide
				// whether a killed service is restarted.
				record.Service.OnStartCommand(intent, 0, ++record.LastStartId);
			}, null);
			return intent.Component;
		}

		internal static bool StopService(Intent intent)
		{
			Type type = ServiceType(intent);
			ServiceRecord record = null;
			lock (gate)
				if (type == null || !services.TryGetValue(type, out record))
					return false;
			Looper.Post(_ =>
			{
				record.Started = false;
				DestroyIfUnused(type, record);
			}, null);
			return true;
		}

		internal static bool BindService(Intent intent, IServiceConnection connection, Bind flags)
		{
			Type type = ServiceType(intent);
			if (type == null)
				return false;
			Looper.Post(_ =>
			{
				ServiceRecord record;
				lock (gate)
					services.TryGetValue(type, out record);
				if (record == null && !flags.HasFlag(Bind.AutoCreate))
				{
					lock (gate)
						waitingBindings.Add((intent, connection));
					return;
				}
				Connect(record ?? EnsureService(type), intent, connection);
			}, null);
			return true;
		}

		internal static void UnbindService(IServiceConnection connection) => Looper.Post(_ =>
		{
			KeyValuePair<Type, ServiceRecord> entry;
			lock (gate)
			{
				waitingBindings.RemoveAll(w => w.connection == connection);
				entry = services.FirstOrDefault(s => s.Value.Connections.Contains(connection));
			}
			if (entry.Value == null)
				return;
			entry.Value.Connections.Remove(connection);
			DestroyIfUnused(entry.Key, entry.Value);
		}, null);
	}

	public sealed class PostedNotification
	{
		internal PostedNotification(int id, Notification notification, bool isForegroundService)
		{
			Id = id;
			Notification = notification;
			IsForegroundService = isForegroundService;
		}

		public int Id { get; }
		public Notification Notification { get; }
		public bool IsForegroundService { get; }
		public string Title => Notification.Title;
		public string Text => Notification.Text;
		public string ChannelId => Notification.ChannelId;

		public override string ToString() => $"#{Id} [{ChannelId}] {Title}: {Text}";
	}

	public sealed class PendingAlarm
	{
		internal PendingAlarm(long triggerAtElapsedMillis, PendingIntent operation)
		{
			TriggerAtElapsedMillis = triggerAtElapsedMillis;
			Operation = operation;
		}

		internal PendingIntent Operation { get; }

		// Due time on the SystemClock.ElapsedRealtime() scale.
		public long TriggerAtElapsedMillis { get; }
		public TimeSpan DueIn => TimeSpan.FromMilliseconds(Math.Max(0, TriggerAtElapsedMillis - SystemClock.ElapsedRealtime()));
		public int RequestCode => Operation.RequestCode;
		public Intent Intent => Operation.Intent;
		public string Action => Operation.Intent.Action;
		public string Component => Operation.Intent.Component?.ClassName;

		public override string ToString() =>
			$"in {DueIn:hh\\:mm\\:ss} -> {Component ?? Action} " + string.Join(", ", Intent.Extras.KeySet().Select(k => k + "=" + Intent.Extras.Get(k)));
	}
}
