// Stand-in for Xamarin.Forms (not served here): Device (one main-thread dispatcher, timers), DependencyService,
// the XAML attributes/IMarkupExtension, Internals.EnumerableExtensions and Internals.DeviceHost (the device's hooks).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Device
	{
		public const string iOS = "iOS";
		public const string Android = "Android";
		public const string UWP = "UWP";
		public const string macOS = "macOS";

		/// <summary>
		/// This stub starts as Android and changes only through DeviceHost.SetRuntimePlatform,
		/// while in Xamarin.Forms the value comes from the platform the app actually runs on.
		/// </summary>
		public static string RuntimePlatform { get; internal set; } = Android;

		public static bool IsInvokeRequired => !DeviceHost.OnMainThread;

		public static void BeginInvokeOnMainThread(Action action) => DeviceHost.Post(action);

		public static Task InvokeOnMainThreadAsync(Action action)
		{
			return InvokeOnMainThreadAsync(() => { action(); return true; });
		}

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
		{
			var tcs = new TaskCompletionSource<T>();
			DeviceHost.Post(() =>
			{
				try { tcs.SetResult(func()); }
				catch (Exception e) { tcs.SetException(e); }
			});
			return tcs.Task;
		}

		public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync(async () => { await funcTask().ConfigureAwait(false); return true; });

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
		{
			var tcs = new TaskCompletionSource<T>();
			DeviceHost.Post(async () =>
			{
				try { tcs.SetResult(await funcTask()); }
				catch (Exception e) { tcs.SetException(e); }
			});
			return tcs.Task;
		}

		// Calls back on the main thread every interval while the callback returns true.
		public static void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => DeviceHost.Post(() =>
			{
				bool again = false;
				try { again = callback(); }
				finally
				{
					if (again)
						timer.Change(interval, Timeout.InfiniteTimeSpan);
					else
					{
						lock (Timers) Timers.Remove(timer);
						timer.Dispose();
					}
				}
			}), null, Timeout.Infinite, Timeout.Infinite);
			lock (Timers) Timers.Add(timer);
			timer.Change(interval, Timeout.InfiniteTimeSpan);
		}

		static readonly HashSet<Timer> Timers = new HashSet<Timer>();

	}

	/// <summary>
	/// This stub finds implementations only through the Register and RegisterSingleton calls, not
	/// by scanning loaded assemblies for Dependency attributes as Xamarin.Forms does. When nothing
	/// registered matches T, Get here still returns the last stored instance that happens to
	/// implement T, which may be one registered under another type, where Xamarin.Forms returns
	/// null.
	/// </summary>
	public static class DependencyService
	{
		static readonly object Lock = new object();
		static readonly List<Type> Types = new List<Type>();
		static readonly Dictionary<Type, Type> Implementations = new Dictionary<Type, Type>();
		static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();

		public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
		{
			lock (Lock)
			{
				if (Instances.TryGetValue(typeof(T), out var singleton) && fetchTarget == DependencyFetchTarget.GlobalInstance)
					return (T)singleton;
				if (!Implementations.TryGetValue(typeof(T), out var impl))
				{
					impl = Types.LastOrDefault(t => typeof(T).IsAssignableFrom(t));
					if (impl == null)
						return Instances.Values.OfType<T>().LastOrDefault();
					Implementations[typeof(T)] = impl;
				}
				if (fetchTarget == DependencyFetchTarget.NewInstance)
					return (T)Activator.CreateInstance(impl, true);
				if (!Instances.TryGetValue(impl, out var instance))
					Instances[impl] = instance = Activator.CreateInstance(impl, true);
				Instances[typeof(T)] = instance;
				return (T)instance;
			}
		}

		public static void Register<T>() where T : class
		{
			lock (Lock)
			{
				if (!Types.Contains(typeof(T)))
					Types.Add(typeof(T));
			}
		}

		public static void Register<T, TImpl>() where T : class where TImpl : class, T
		{
			lock (Lock)
			{
				Implementations[typeof(T)] = typeof(TImpl);
				Instances.Remove(typeof(T));
				Instances.Remove(typeof(TImpl));
				if (!Types.Contains(typeof(TImpl)))
					Types.Add(typeof(TImpl));
			}
		}

		public static void RegisterSingleton<T>(T instance) where T : class
		{
			lock (Lock)
			{
				Implementations[typeof(T)] = instance.GetType();
				Instances[typeof(T)] = instance;
			}
		}
	}
}

namespace Xamarin.Forms.Xaml
{
	public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
	public sealed class XamlCompilationAttribute : Attribute
	{
		public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
		public XamlCompilationOptions XamlCompilationOptions { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class XamlFilePathAttribute : Attribute
	{
		public XamlFilePathAttribute([CallerFilePath] string filePath = "") { FilePath = filePath; }
		public string FilePath { get; }
	}

	public interface IMarkupExtension
	{
		object ProvideValue(IServiceProvider serviceProvider);
	}

	public interface IMarkupExtension<out T> : IMarkupExtension
	{
		new T ProvideValue(IServiceProvider serviceProvider);
	}
}

namespace Xamarin.Forms.Internals
{
	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
		{
			foreach (T item in enumeration)
				action(item);
		}
	}

	// The device's hooks into the stand-in (used by the example and the tests).
	public static class DeviceHost
	{
		sealed class LoopContext : SynchronizationContext
		{
			readonly System.Collections.Concurrent.BlockingCollection<(SendOrPostCallback, object)> _queue = new System.Collections.Concurrent.BlockingCollection<(SendOrPostCallback, object)>();

			public LoopContext()
			{
				var t = new Thread(Loop) { IsBackground = true, Name = "Xamarin.Forms main thread" };
				t.Start();
			}

			void Loop()
			{
				SetSynchronizationContext(this);
				foreach (var (cb, state) in _queue.GetConsumingEnumerable())
				{
					try { cb(state); }
					catch (Exception e) { Console.Error.WriteLine("Unhandled exception on the main thread: " + e); }
				}
			}

			public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

			public override void Send(SendOrPostCallback d, object state)
			{
				if (Current == this)
					d(state);
				else
					Run(() => d(state));
			}

			public override SynchronizationContext CreateCopy() => this;
		}

		static SynchronizationContext s_context;
		static readonly object Lock = new object();

		internal static SynchronizationContext MainContext
		{
			get
			{
				lock (Lock)
					return s_context ??= new LoopContext();
			}
		}

		internal static bool OnMainThread => SynchronizationContext.Current == MainContext;

		internal static void Post(Action action) => MainContext.Post(_ => action(), null);

		public static void UseMainThread(SynchronizationContext context)
		{
			lock (Lock)
				s_context = context;
		}

		public static void SetRuntimePlatform(string platform) => Device.RuntimePlatform = platform;

		public static void Run(Action action) => Run(() => { action(); return true; });

		public static T Run<T>(Func<T> f)
		{
			if (OnMainThread)
				return f();
			T result = default;
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try { result = f(); }
					catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
					finally { done.Set(); }
				});
				done.Wait();
			}
			error?.Throw();
			return result;
		}

		public static Func<Page, string, string, string, string, Task<bool>> AlertHandler { get; set; }

		public static Page CurrentPage
		{
			get
			{
				var app = Application.Current;
				var page = app?.VisiblePage;
				while (page is NavigationPage np && np.CurrentPage != null)
					page = np.CurrentPage;
				return page;
			}
		}

		public static IEnumerable<Element> ChildrenOf(Element e)
		{
			switch (e)
			{
				case null:
					return Enumerable.Empty<Element>();
				case Application app:
					return app.VisiblePage == null ? Enumerable.Empty<Element>() : new Element[] { app.VisiblePage };
				case NavigationPage np:
					return np.CurrentPage == null ? Enumerable.Empty<Element>() : new Element[] { np.CurrentPage };
				case ListView lv:
					var l = new List<Element>();
					if (lv.HeaderElement != null)
						l.Add(lv.HeaderElement);
					foreach (var cell in lv.Cells)
						l.Add((cell as ViewCell)?.View ?? (Element)cell);
					return l;
				default:
					return e.LogicalChildrenInternal.Where(c => c is VisualElement).ToList();
			}
		}

		// A tap on e: the nearest element at or above e with a single-tap recognizer (a Label's tappable Span counts for
		// the Label) gets it, unless something on the way up is hidden or that element or an ancestor is disabled.
		public static bool Tap(Element e) => Run(() =>
		{
			for (var a = e; a != null; a = a.Parent)
				if (a is VisualElement v && !v.IsVisible)
					return false;
			for (var x = e; x != null; x = x.Parent)
			{
				var target = x;
				var taps = TapsOf(x);
				if (taps.Count == 0 && x == e && x is Label label && label.FormattedText != null)
				{
					target = label.FormattedText.Spans.FirstOrDefault(s => TapsOf(s).Count > 0);
					taps = TapsOf(target);
				}
				if (taps.Count == 0)
					continue;
				for (var a = x; a != null; a = a.Parent)
					if (a is VisualElement ve && !ve.IsEnabled)
						return false;
				foreach (var t in taps)
					t.SendTapped(target);
				return true;
			}
			return false;
		});

		static List<TapGestureRecognizer> TapsOf(Element x)
		{
			var recognizers = (x as View)?.GestureRecognizers ?? (x as GestureElement)?.GestureRecognizers;
			return recognizers?.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1).ToList() ?? new List<TapGestureRecognizer>();
		}

		public static bool Back() => Run(() =>
		{
			var app = Application.Current;
			var page = app?.VisiblePage;
			return page != null && page.SendBackButtonPressed();
		});
	}
}
