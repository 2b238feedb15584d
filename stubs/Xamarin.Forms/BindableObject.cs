// Stand-in for Xamarin.Forms (not served here): BindableObject and BindableProperty. Each property value comes from
// layers: an active trigger setter wins, then the local value (SetValue or a binding), then the style, then the default.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
	public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

	public sealed class BindableProperty
	{
		public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
		public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
		public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
		public delegate object CoerceValueDelegate(BindableObject bindable, object value);
		public delegate object CreateDefaultValueDelegate(BindableObject bindable);

		public string PropertyName { get; }
		public Type ReturnType { get; }
		public Type DeclaringType { get; }
		public object DefaultValue { get; }
		public BindingMode DefaultBindingMode { get; }
		internal bool IsAttached { get; private set; }
		internal ValidateValueDelegate ValidateValue;
		internal BindingPropertyChangedDelegate PropertyChanged;
		internal BindingPropertyChangingDelegate PropertyChanging;
		internal CoerceValueDelegate CoerceValue;
		internal CreateDefaultValueDelegate DefaultValueCreator;

		/// <summary>
		/// Any default value is taken here without a type check, whereas the real BindableProperty
		/// throws ArgumentException when a non-null default value is not of the return type.
		/// </summary>
		BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode)
		{
			if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
				defaultValue = Activator.CreateInstance(returnType);
			PropertyName = propertyName;
			ReturnType = returnType;
			DeclaringType = declaringType;
			DefaultValue = defaultValue;
			DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
		}

		public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
			ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
		{
			return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode)
			{
				ValidateValue = validateValue, PropertyChanged = propertyChanged, PropertyChanging = propertyChanging, CoerceValue = coerceValue, DefaultValueCreator = defaultValueCreator
			};
		}

		public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
			ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
		{
			var p = Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
			p.IsAttached = true;
			return p;
		}

		// Converts a value to ReturnType (false when it cannot), then validates and coerces it.
		internal bool TryPrepare(BindableObject target, ref object value)
		{
			if (!TypeConversion.TryConvert(value, ReturnType, out var converted))
				return false;
			if (ValidateValue != null && !ValidateValue(target, converted))
				throw new ArgumentException($"Value is an invalid value for {PropertyName}", nameof(value));
			value = CoerceValue != null ? CoerceValue(target, converted) : converted;
			return true;
		}

		public override string ToString() => PropertyName;
	}

	public abstract class BindableObject : INotifyPropertyChanged
	{
		public static readonly BindableProperty BindingContextProperty = BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null);

		internal sealed class Slot
		{
			public object Value;
			public bool HasValue;
			public BindingExpression Binding;
			public string DynamicKey;
		}

		sealed class Ctx
		{
			public object Value;
			public object Default;
			public Slot Local, Style;
			public List<KeyValuePair<object, Slot>> Triggers;
		}

		readonly Dictionary<BindableProperty, Ctx> _ctx = new Dictionary<BindableProperty, Ctx>();
		internal readonly List<BindingExpression> Expressions = new List<BindingExpression>();
		object _inheritedContext;

		public event PropertyChangedEventHandler PropertyChanged;
		public event PropertyChangingEventHandler PropertyChanging;
		public event EventHandler BindingContextChanged;

		public object BindingContext
		{
			get => GetValue(BindingContextProperty);
			set => SetValue(BindingContextProperty, value);
		}

		Ctx GetCtx(BindableProperty p)
		{
			if (!_ctx.TryGetValue(p, out var c))
			{
				c = new Ctx();
				c.Default = p.DefaultValueCreator != null ? p.DefaultValueCreator(this) : p.DefaultValue;
				c.Value = p == BindingContextProperty ? _inheritedContext : c.Default;
				_ctx[p] = c;
			}
			return c;
		}

		public object GetValue(BindableProperty property)
		{
			if (_ctx.TryGetValue(property, out var c))
				return c.Value;
			if (property == BindingContextProperty)
				return _inheritedContext;
			return property.DefaultValueCreator != null ? GetCtx(property).Value : property.DefaultValue;
		}

		public void SetValue(BindableProperty property, object value)
		{
			if (!property.TryPrepare(this, ref value))
				throw new ArgumentException($"Value {value} is an invalid value for {property.PropertyName} ({property.ReturnType.Name})", nameof(value));
			var c = GetCtx(property);
			var l = c.Local ??= new Slot();
			if (l.Binding != null && (l.Binding.Mode == BindingMode.OneWay || l.Binding.Mode == BindingMode.OneTime))
			{
				l.Binding.Detach();
				l.Binding = null;
			}
			l.DynamicKey = null;
			l.Value = value;
			l.HasValue = true;
			if (c.Triggers != null)
			{
				foreach (var t in c.Triggers)
					t.Value.Binding?.Detach();
				c.Triggers.Clear();
			}
			Refresh(property, null);
		}

		public void ClearValue(BindableProperty property)
		{
			var c = GetCtx(property);
			if (c.Local == null)
				return;
			c.Local.HasValue = false;
			c.Local.DynamicKey = null;
			Refresh(property, null);
		}

		public void SetBinding(BindableProperty targetProperty, BindingBase binding)
		{
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));
			var c = GetCtx(targetProperty);
			var l = c.Local ??= new Slot();
			l.Binding?.Detach();
			l.DynamicKey = null;
			l.Binding = new BindingExpression(this, targetProperty, binding, l);
			l.Binding.Apply();
		}

		public static void SetInheritedBindingContext(BindableObject bindable, object value)
		{
			if (ReferenceEquals(bindable._inheritedContext, value))
				return;
			bindable.GetCtx(BindingContextProperty);
			bindable._inheritedContext = value;
			if (bindable._ctx.TryGetValue(BindingContextProperty, out var c) && c.Local?.Binding != null && !c.Local.Binding.HasSource)
				c.Local.Binding.Apply();
			else
				bindable.Refresh(BindingContextProperty, null);
		}

		internal object InheritedContext => _inheritedContext;

		// The layers below local: used by styles (Style) and triggers (Trigger, with the trigger instance as owner).
		internal void SetLayerValue(BindableProperty p, object owner, object value)
		{
			var c = GetCtx(p);
			Slot s;
			if (owner == null)
			{
				s = c.Style ??= new Slot();
			}
			else
			{
				c.Triggers ??= new List<KeyValuePair<object, Slot>>();
				c.Triggers.RemoveAll(kv => { if (kv.Key == owner) kv.Value.Binding?.Detach(); return kv.Key == owner; });
				s = new Slot();
				c.Triggers.Add(new KeyValuePair<object, Slot>(owner, s));
			}
			s.Binding?.Detach();
			s.Binding = null;
			if (value is BindingBase b)
			{
				s.HasValue = false;
				s.Binding = new BindingExpression(this, p, b, s);
				s.Binding.Apply();
				return;
			}
			if (value is DynamicResourceValue dr && this is Element e)
			{
				s.DynamicKey = dr.Key;
				e.ResolveDynamic(p, s);
				return;
			}
			s.HasValue = p.TryPrepare(this, ref value);
			s.Value = value;
			Refresh(p, null);
		}

		internal void ClearLayerValue(BindableProperty p, object owner)
		{
			if (!_ctx.TryGetValue(p, out var c))
				return;
			if (owner == null)
			{
				if (c.Style == null)
					return;
				c.Style.Binding?.Detach();
				c.Style = null;
			}
			else if (c.Triggers == null || c.Triggers.RemoveAll(kv => { if (kv.Key == owner) kv.Value.Binding?.Detach(); return kv.Key == owner; }) == 0)
				return;
			Refresh(p, null);
		}

		internal IEnumerable<KeyValuePair<BindableProperty, Slot>> DynamicSlots()
		{
			var list = new List<KeyValuePair<BindableProperty, Slot>>();
			foreach (var kv in _ctx)
			{
				if (kv.Value.Local?.DynamicKey != null) list.Add(new KeyValuePair<BindableProperty, Slot>(kv.Key, kv.Value.Local));
				if (kv.Value.Style?.DynamicKey != null) list.Add(new KeyValuePair<BindableProperty, Slot>(kv.Key, kv.Value.Style));
				if (kv.Value.Triggers != null)
					foreach (var t in kv.Value.Triggers)
						if (t.Value.DynamicKey != null) list.Add(new KeyValuePair<BindableProperty, Slot>(kv.Key, t.Value));
			}
			return list;
		}

		// A per-object default (e.g. Frame's Padding of 20), below every layer.
		internal void SetDefault(BindableProperty p, object value)
		{
			GetCtx(p).Default = value;
			Refresh(p, null);
		}

		internal Slot LocalSlot(BindableProperty p)
		{
			var c = GetCtx(p);
			return c.Local ??= new Slot();
		}

		// Recomputes the effective value and raises the change notifications; 'from' is the binding that caused it.
		internal void Refresh(BindableProperty p, BindingExpression from)
		{
			var c = GetCtx(p);
			object nv = null;
			bool found = false;
			if (c.Triggers != null)
				for (int i = c.Triggers.Count - 1; i >= 0 && !found; i--)
					if (c.Triggers[i].Value.HasValue) { nv = c.Triggers[i].Value.Value; found = true; }
			if (!found && c.Local?.HasValue == true) { nv = c.Local.Value; found = true; }
			if (!found && c.Style?.HasValue == true) { nv = c.Style.Value; found = true; }
			if (!found)
				nv = p == BindingContextProperty ? _inheritedContext : c.Default;
			var old = c.Value;
			if (ReferenceEquals(old, nv) || (p != BindingContextProperty && Equals(old, nv)))
				return;
			p.PropertyChanging?.Invoke(this, old, nv);
			OnPropertyChanging(p.PropertyName);
			c.Value = nv;
			var lb = c.Local?.Binding;
			if (lb != null && lb != from && c.Local.HasValue && (lb.Mode == BindingMode.TwoWay || lb.Mode == BindingMode.OneWayToSource))
				lb.PushBack(nv);
			OnPropertyChanged(p.PropertyName);
			p.PropertyChanged?.Invoke(this, old, nv);
			if (p == BindingContextProperty)
				OnBindingContextChanged();
		}

		protected virtual void OnBindingContextChanged()
		{
			foreach (var e in Expressions.ToArray())
				if (!e.HasSource && e.Property != BindingContextProperty)
					e.Apply();
			BindingContextChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
		{
			PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
		}
	}

	public static class BindableObjectExtensions
	{
		public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
		{
			self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
		}
	}

	// The value a Setter carries for {DynamicResource key}; the XAML loader creates it.
	internal sealed class DynamicResourceValue
	{
		public DynamicResourceValue(string key) { Key = key; }
		public string Key { get; }
	}
}
