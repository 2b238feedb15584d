// Stand-in for Xamarin.Forms (not served here): Application, Page, ContentPage, NavigationPage and INavigation
// (navigation stack and the application's modal stack; Appearing/Disappearing as pages are shown and hidden).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	/// <summary>
	/// Mimics Xamarin.Forms navigation without a platform: every push, pop and modal call here
	/// finishes synchronously and returns an already completed task, the animated flag is ignored,
	/// and pages raise Appearing and Disappearing directly as the stacks change.
	/// </summary>
	public interface INavigation
	{
		IReadOnlyList<Page> ModalStack { get; }
		IReadOnlyList<Page> NavigationStack { get; }
		Task<Page> PopAsync();
		Task<Page> PopAsync(bool animated);
		Task<Page> PopModalAsync();
		Task<Page> PopModalAsync(bool animated);
		Task PushAsync(Page page);
		Task PushAsync(Page page, bool animated);
		Task PushModalAsync(Page page);
		Task PushModalAsync(Page page, bool animated);
	}

	// Every element's Navigation: the stack of the NavigationPage it sits in, and the application's modal stack.
	internal sealed class NavigationProxy : INavigation
	{
		readonly Element _owner;

		public NavigationProxy(Element owner) { _owner = owner; }

		NavigationPage NavPage
		{
			get
			{
				for (var e = _owner; e != null; e = e.Parent)
					if (e is NavigationPage np)
						return np;
				return null;
			}
		}

		NavigationPage RequireNavPage => NavPage ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

		static Application App => Application.Current ?? throw new InvalidOperationException("No Application");

		public IReadOnlyList<Page> ModalStack => Application.Current?.Modals.ToList() ?? new List<Page>();
		public IReadOnlyList<Page> NavigationStack => NavPage?.Stack.ToList() ?? new List<Page>();

		public Task<Page> PopAsync() => PopAsync(true);
		public Task<Page> PopAsync(bool animated) => RequireNavPage.PopAsync(animated);
		public Task<Page> PopModalAsync() => PopModalAsync(true);
		public Task<Page> PopModalAsync(bool animated) => Task.FromResult(App.PopModal());
		public Task PushAsync(Page page) => PushAsync(page, true);
		public Task PushAsync(Page page, bool animated) => RequireNavPage.PushAsync(page, animated);
		public Task PushModalAsync(Page page) => PushModalAsync(page, true);
		public Task PushModalAsync(Page page, bool animated)
		{
			App.PushModal(page);
			return Task.CompletedTask;
		}
	}

	public class Page : VisualElement
	{

		/// <summary>
		/// Pages shown here get this fixed size from EnsureSize, whereas on a device the size comes
		/// from the real screen and layout.
		/// </summary>
		internal const double ScreenWidth = 411, ScreenHeight = 731;

		public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(Page), null);
		public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Page), default(Thickness));

		bool _hasAppeared;

		public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

		internal bool HasAppeared => _hasAppeared;

		public event EventHandler Appearing;
		public event EventHandler Disappearing;

		public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

		/// <summary>
		/// With no DeviceHost.AlertHandler set, the task completes at once with false; the real
		/// method shows a dialog and waits for the user to pick a button.
		/// </summary>
		public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
		{
			var handler = DeviceHost.AlertHandler;
			return handler == null ? Task.FromResult(false) : handler(this, title, message, accept, cancel);
		}

		protected virtual void OnAppearing() { }
		protected virtual void OnDisappearing() { }

		// Back button: a modal page pops itself; otherwise the page lets its container decide (false).
		protected virtual bool OnBackButtonPressed()
		{
			var app = Parent as Application;
			if (app == null || this == app.MainPage)
				return false;
			app.PopModal();
			return true;
		}

		public bool SendBackButtonPressed() => OnBackButtonPressed();

		public void SendAppearing()
		{
			if (_hasAppeared)
				return;
			_hasAppeared = true;
			EnsureSize();
			OnAppearing();
			Appearing?.Invoke(this, EventArgs.Empty);
			SizeMayHaveChanged();
			(this as NavigationPage)?.CurrentPage?.SendAppearing();
		}

		public void SendDisappearing()
		{
			if (!_hasAppeared)
				return;
			(this as NavigationPage)?.CurrentPage?.SendDisappearing();
			_hasAppeared = false;
			OnDisappearing();
			Disappearing?.Invoke(this, EventArgs.Empty);
		}

		// A page on screen has the phone screen's size.
		internal void EnsureSize()
		{
			if (OwnWidth >= 0)
				return;
			OwnWidth = ScreenWidth;
			OwnHeight = ScreenHeight;
			(this as NavigationPage)?.CurrentPage?.EnsureSize();
		}
	}

	[ContentProperty("Content")]
	public class ContentPage : Page
	{
		public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentPage), null,
			propertyChanged: (b, o, n) => { var e = (Element)b; e.RemoveLogicalChild(o as Element); e.AddLogicalChild(n as Element); });

		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		internal override IEnumerable<Element> LogicalChildrenInternal => Content == null ? base.LogicalChildrenInternal : base.LogicalChildrenInternal.Append(Content);
	}

	public class NavigationPage : Page
	{
		public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
		public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
		public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create("BarBackgroundColor", typeof(Color), typeof(NavigationPage), Color.Default);
		public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create("BarTextColor", typeof(Color), typeof(NavigationPage), Color.Default);

		internal readonly List<Page> Stack = new List<Page>();

		public NavigationPage() { }

		public NavigationPage(Page root)
		{
			Stack.Add(root);
			AddLogicalChild(root);
		}

		public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
		public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
		public Page CurrentPage => Stack.LastOrDefault();
		public Page RootPage => Stack.FirstOrDefault();

		internal override IEnumerable<Element> LogicalChildrenInternal => base.LogicalChildrenInternal.Concat(Stack);

		public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
		public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
		public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
		public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);

		public Task PushAsync(Page page) => PushAsync(page, true);

		public Task PushAsync(Page page, bool animated)
		{
			var old = CurrentPage;
			Stack.Add(page);
			AddLogicalChild(page);
			if (OwnWidth >= 0)
				page.EnsureSize();
			if (HasAppeared)
			{
				old?.SendDisappearing();
				page.SendAppearing();
			}
			return Task.CompletedTask;
		}

		public Task<Page> PopAsync() => PopAsync(true);

		public Task<Page> PopAsync(bool animated)
		{
			if (Stack.Count <= 1)
				return Task.FromResult<Page>(null);
			var page = CurrentPage;
			Stack.RemoveAt(Stack.Count - 1);
			if (HasAppeared)
			{
				page.SendDisappearing();
				CurrentPage.SendAppearing();
			}
			RemoveLogicalChild(page);
			return Task.FromResult(page);
		}

		protected override bool OnBackButtonPressed()
		{
			if (CurrentPage?.SendBackButtonPressed() == true)
				return true;
			if (Stack.Count > 1)
			{
				PopAsync();
				return true;
			}
			return base.OnBackButtonPressed();
		}
	}

	public class Application : Element
	{
		static Application s_current;
		Page _mainPage;
		internal readonly List<Page> Modals = new List<Page>();

		public Application()
		{
			s_current = this;
		}

		public static Application Current
		{
			get => s_current;
			set => s_current = value;
		}

		public Page MainPage
		{
			get => _mainPage;
			set
			{
				if (_mainPage == value)
					return;
				OnPropertyChanging();
				var old = _mainPage;
				_mainPage = value;
				if (Modals.Count == 0)
					old?.SendDisappearing();
				if (old != null && old.Parent == this)
					old.Parent = null;
				if (value != null)
				{
					value.Parent = this;
					value.EnsureSize();
					// Shown once the current main-thread work (e.g. the App constructor) is done, as on the device.
					if (Modals.Count == 0)
						DeviceHost.Post(() => { if (_mainPage == value && Modals.Count == 0) value.SendAppearing(); });
				}
				OnPropertyChanged();
			}
		}

		public ResourceDictionary Resources { get => GetResources(); set => SetResources(value); }

		/// <summary>
		/// A plain in-memory dictionary that nothing here saves or restores, unlike the real
		/// Properties, which persist across app restarts.
		/// </summary>
		public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

		internal override IEnumerable<Element> LogicalChildrenInternal
		{
			get
			{
				IEnumerable<Element> l = Modals;
				return _mainPage == null ? l : l.Prepend(_mainPage);
			}
		}

		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }

		public void SendStart() => OnStart();
		public void SendSleep() => OnSleep();
		public void SendResume() => OnResume();

		internal Page VisiblePage => Modals.Count > 0 ? Modals[Modals.Count - 1] : _mainPage;

		internal void PushModal(Page page)
		{
			var old = VisiblePage;
			Modals.Add(page);
			page.Parent = this;
			page.EnsureSize();
			old?.SendDisappearing();
			page.SendAppearing();
		}

		internal Page PopModal()
		{
			if (Modals.Count == 0)
				return null;
			var page = Modals[Modals.Count - 1];
			Modals.RemoveAt(Modals.Count - 1);
			page.SendDisappearing();
			VisiblePage?.SendAppearing();
			if (page.Parent == this)
				page.Parent = null;
			return page;
		}
	}
}
