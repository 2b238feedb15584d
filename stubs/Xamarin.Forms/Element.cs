// Stand-in for Xamarin.Forms (not served here): Element (Parent, BindingContext inheritance, resources, dynamic
// resources, implicit styles), VisualElement, View, and the animation extensions (they set the final value and complete).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
	/// <summary>
	/// Mimics the Xamarin.Forms element tree without a renderer. Setting Parent copies the parent's
	/// BindingContext down. Once any dynamic resource or implicit style is in use, setting Parent
	/// or Resources also re-resolves resources through the subtree, looking each key up the Parent
	/// chain and then in Application.Current. VisualElement applies its explicit or implicit style
	/// and raises size events only under a page that has appeared. The animation helpers jump
	/// straight to their end values.
	/// </summary>
	public class Element : BindableObject
	{
		public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create("AutomationId", typeof(string), typeof(Element), null);

		internal static int DynamicResourceUsers;
		internal static bool ImplicitStylesInUse;

		Element _parent;
		string _styleId;

		public string AutomationId
		{
			get => (string)GetValue(AutomationIdProperty);
			set => SetValue(AutomationIdProperty, value);
		}

		public string StyleId
		{
			get => _styleId;
			set
			{
				if (_styleId == value) return;
				_styleId = value;
				OnPropertyChanged();
			}
		}

		public Element Parent
		{
			get => _parent;
			set
			{
				if (_parent == value)
					return;
				OnPropertyChanging();
				_parent = value;
				OnParentSet();
				OnPropertyChanged();
			}
		}

		protected virtual void OnParentSet()
		{
			if (_parent != null)
				SetInheritedBindingContext(this, _parent.BindingContext);
			if (DynamicResourceUsers > 0 || ImplicitStylesInUse)
				ResourcesChanged();
		}

		protected virtual void OnChildAdded(Element child)
		{
			child.Parent = this;
		}

		protected virtual void OnChildRemoved(Element child)
		{
			if (child.Parent == this)
				child.Parent = null;
		}

		internal void AddLogicalChild(Element child) { if (child != null) OnChildAdded(child); }
		internal void RemoveLogicalChild(Element child) { if (child != null) OnChildRemoved(child); }

		// Everything that inherits this element's BindingContext and resources.
		internal virtual IEnumerable<Element> LogicalChildrenInternal => Enumerable.Empty<Element>();

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			var ctx = BindingContext;
			foreach (var child in LogicalChildrenInternal.ToArray())
				SetInheritedBindingContext(child, ctx);
		}

		ResourceDictionary _resources;

		// The Resources of VisualElement and Application (other elements have none).
		internal ResourceDictionary ResourcesOrNull => _resources;

		internal ResourceDictionary GetResources()
		{
			if (_resources == null)
				SetResources(new ResourceDictionary());
			return _resources;
		}

		internal void SetResources(ResourceDictionary value)
		{
			if (_resources != null)
				_resources.Owner = null;
			_resources = value;
			if (value != null)
				value.Owner = this;
			if (DynamicResourceUsers > 0 || ImplicitStylesInUse)
				ResourcesChanged();
		}

		// Resource lookup up the Parent chain, then Application.Current.Resources.
		internal bool TryFindResource(string key, out object value)
		{
			for (Element e = this; e != null; e = e.Parent)
			{
				var rd = e.ResourcesOrNull;
				if (rd != null && rd.TryGetValue(key, out value))
					return true;
			}
			var app = Application.Current;
			if (app != null && app.ResourcesOrNull != null && app.ResourcesOrNull.TryGetValue(key, out value))
				return true;
			value = null;
			return false;
		}

		public void SetDynamicResource(BindableProperty property, string key)
		{
			var s = LocalSlot(property);
			s.Binding?.Detach();
			s.Binding = null;
			s.DynamicKey = key;
			DynamicResourceUsers++;
			ResolveDynamic(property, s);
		}

		public void RemoveDynamicResource(BindableProperty property)
		{
			LocalSlot(property).DynamicKey = null;
		}

		internal void ResolveDynamic(BindableProperty p, Slot s)
		{
			if (TryFindResource(s.DynamicKey, out var v) && p.TryPrepare(this, ref v))
			{
				s.Value = v;
				s.HasValue = true;
			}
			else
				s.HasValue = false;
			Refresh(p, null);
		}

		// Re-applies dynamic resources and implicit styles in this subtree (a dictionary changed or the element moved).
		internal void ResourcesChanged()
		{
			foreach (var kv in DynamicSlots())
				ResolveDynamic(kv.Key, kv.Value);
			if (ImplicitStylesInUse && this is VisualElement ve)
				ve.UpdateImplicitStyle();
			foreach (var c in LogicalChildrenInternal.ToArray())
				c.ResourcesChanged();
		}
	}

	public interface IAnimatable
	{
		void BatchBegin();
		void BatchCommit();
	}

	// Keeps Parent of its items pointing at the owner.
	internal class ElementCollection<T> : ObservableCollection<T> where T : class
	{
		readonly Element _owner;

		public ElementCollection(Element owner) { _owner = owner; }

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			_owner.AddLogicalChild(item as Element);
		}

		protected override void SetItem(int index, T item)
		{
			var old = this[index];
			base.SetItem(index, item);
			_owner.RemoveLogicalChild(old as Element);
			_owner.AddLogicalChild(item as Element);
		}

		protected override void RemoveItem(int index)
		{
			var old = this[index];
			base.RemoveItem(index);
			_owner.RemoveLogicalChild(old as Element);
		}

		protected override void ClearItems()
		{
			var old = this.ToList();
			base.ClearItems();
			foreach (var o in old)
				_owner.RemoveLogicalChild(o as Element);
		}
	}

	public class VisualElement : Element, IAnimatable
	{
		public static readonly BindableProperty StyleProperty = BindableProperty.Create("Style", typeof(Style), typeof(VisualElement), null, propertyChanged: (b, o, n) => ((VisualElement)b).UpdateStyle());
		public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty TranslationXProperty = BindableProperty.Create("TranslationX", typeof(double), typeof(VisualElement), 0d);
		public static readonly BindableProperty TranslationYProperty = BindableProperty.Create("TranslationY", typeof(double), typeof(VisualElement), 0d);
		public static readonly BindableProperty RotationProperty = BindableProperty.Create("Rotation", typeof(double), typeof(VisualElement), 0d);
		public static readonly BindableProperty ScaleProperty = BindableProperty.Create("Scale", typeof(double), typeof(VisualElement), 1d);
		public static readonly BindableProperty ScaleYProperty = BindableProperty.Create("ScaleY", typeof(double), typeof(VisualElement), 1d);
		public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
		public static readonly BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(VisualElement), 1d, coerceValue: (b, v) => Math.Min(1, Math.Max(0, (double)v)));
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
		public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d, propertyChanged: (b, o, n) => ((VisualElement)b).SizeMayHaveChanged());
		public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d, propertyChanged: (b, o, n) => ((VisualElement)b).SizeMayHaveChanged());
		public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create("MinimumWidthRequest", typeof(double), typeof(VisualElement), -1d);
		public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create("MinimumHeightRequest", typeof(double), typeof(VisualElement), -1d);

		ObservableCollection<TriggerBase> _triggers;
		INavigation _navigation;
		Style _appliedStyle, _implicitStyle;
		double _lastWidth = -1, _lastHeight = -1;
		internal double OwnWidth = -1, OwnHeight = -1;

		public INavigation Navigation => _navigation ??= new NavigationProxy(this);

		public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
		public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
		/// <summary>
		/// X and Y are always 0 here, while Xamarin.Forms sets them to the position the layout
		/// assigns.
		/// </summary>
		public double X => 0;
		public double Y => 0;
		public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
		public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
		public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
		public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
		public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
		public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
		public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
		public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
		public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
		public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
		public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
		public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }

		// No layout: the size is the request when set, else the parent's (a shown page has the phone screen's size).
		public double Width => OwnWidth >= 0 ? OwnWidth : WidthRequest >= 0 ? WidthRequest : (Parent as VisualElement)?.Width ?? -1;
		public double Height => OwnHeight >= 0 ? OwnHeight : HeightRequest >= 0 ? HeightRequest : (Parent as VisualElement)?.Height ?? -1;

		public ResourceDictionary Resources { get => GetResources(); set => SetResources(value); }

		public IList<TriggerBase> Triggers
		{
			get
			{
				if (_triggers == null)
				{
					_triggers = new ObservableCollection<TriggerBase>();
					_triggers.CollectionChanged += (s, e) =>
					{
						if (e.OldItems != null) foreach (TriggerBase t in e.OldItems) t.DetachFrom(this);
						if (e.NewItems != null) foreach (TriggerBase t in e.NewItems) t.AttachTo(this);
					};
				}
				return _triggers;
			}
		}

		public event EventHandler SizeChanged;

		/// <summary>
		/// Only reports whether the element is enabled and visible. No native control takes focus
		/// as in Xamarin.Forms, and no Focused event exists to be raised.
		/// </summary>
		public bool Focus() => IsEnabled && IsVisible;

		/// <summary>
		/// Both do nothing in this stub. In Xamarin.Forms they group property changes into a batch
		/// that renderers handle on commit.
		/// </summary>
		public void BatchBegin() { }
		public void BatchCommit() { }

		void UpdateStyle()
		{
			var want = Style ?? _implicitStyle;
			if (want == _appliedStyle)
				return;
			_appliedStyle?.Unapply(this);
			_appliedStyle = want;
			want?.Apply(this);
		}

		internal void UpdateImplicitStyle()
		{
			Style found = null;
			for (var t = GetType(); t != null && t != typeof(Element); t = t.BaseType)
				if (TryFindResource(t.FullName, out var v) && v is Style s && (t == GetType() || s.ApplyToDerivedTypes))
				{
					found = s;
					break;
				}
			_implicitStyle = found;
			UpdateStyle();
		}

		// Width/Height follow the request or the parent: raise SizeChanged in the subtree when they move.
		internal void SizeMayHaveChanged()
		{
			if (!IsShown)
				return;
			var w = Width;
			var h = Height;
			if (w == _lastWidth && h == _lastHeight)
				return;
			_lastWidth = w;
			_lastHeight = h;
			OnPropertyChanged(nameof(Width));
			OnPropertyChanged(nameof(Height));
			OnSizeAllocated(w, h);
			SizeChanged?.Invoke(this, EventArgs.Empty);
			foreach (var c in LogicalChildrenInternal.OfType<VisualElement>().ToArray())
				c.SizeMayHaveChanged();
		}

		protected virtual void OnSizeAllocated(double width, double height) { }

		// Size events only fire on a page that is shown (no layout pass happens before).
		bool IsShown
		{
			get
			{
				for (Element e = this; e != null; e = e.Parent)
					if (e is Page p)
						return p.HasAppeared;
				return false;
			}
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();
			if (Parent is VisualElement)
				SizeMayHaveChanged();
		}
	}

	public class View : VisualElement
	{
		public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View), default(Thickness));
		public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
		public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

		readonly ElementCollection<IGestureRecognizer> _gestureRecognizers;

		public View()
		{
			_gestureRecognizers = new ElementCollection<IGestureRecognizer>(this);
		}

		public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
		public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
		public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
		public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;

		internal override IEnumerable<Element> LogicalChildrenInternal => _gestureRecognizers.OfType<Element>();
	}

	public static class ViewExtensions
	{
		// No rendering: the final value is set at once and the task completes (false: not cancelled) on the main thread's
		// next turn, so awaiting code resumes after the caller returns, as after a real animation.
		static Task<bool> Done()
		{
			var tcs = new TaskCompletionSource<bool>();
			Internals.DeviceHost.Post(() => tcs.SetResult(false));
			return tcs.Task;
		}

		/// <summary>
		/// length and easing are ignored, while Xamarin.Forms moves the view over length
		/// milliseconds along the easing curve.
		/// </summary>
		public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
		{
			view.TranslationX = x;
			view.TranslationY = y;
			return Done();
		}

		public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) { view.Opacity = opacity; return Done(); }
		public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.Scale = scale; return Done(); }
		public static Task<bool> ScaleYTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.ScaleY = scale; return Done(); }
		/// <summary>
		/// Empty, so nothing is stopped. In Xamarin.Forms this cancels the view's running
		/// animations.
		/// </summary>
		public static void CancelAnimations(this VisualElement view) { }
	}

	public static class AnimationExtensions
	{
		/// <summary>
		/// Always false, since no animation ever runs here. Xamarin.Forms returns true when an
		/// animation with that handle was found and aborted.
		/// </summary>
		public static bool AbortAnimation(this IAnimatable self, string handle) => false;
	}
}
