// Stand-in for Xamarin.Forms (not served here): Binding, IValueConverter and the binding engine (dotted paths with
// INotifyPropertyChanged on every step, Source, Converter, StringFormat, modes) plus the value conversions bindings need.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}

	public abstract class BindingBase
	{
		public BindingMode Mode { get; set; }
		public string StringFormat { get; set; }
	}

	public sealed class Binding : BindingBase
	{

		public Binding() { }

		/// <summary>
		/// A null or blank path is accepted here and later read like "." (the source itself),
		/// whereas the real Binding constructor throws ArgumentNullException or ArgumentException
		/// for it.
		/// </summary>
		public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
		{
			Path = path;
			Mode = mode;
			Converter = converter;
			ConverterParameter = converterParameter;
			StringFormat = stringFormat;
			Source = source;
		}

		public string Path { get; set; }
		public object Source { get; set; }
		public IValueConverter Converter { get; set; }
		public object ConverterParameter { get; set; }

		// Evaluates the binding once against a source (used for Picker.ItemDisplayBinding).
		internal object Evaluate(object context, Type targetType)
		{
			var src = Source ?? context;
			if (!BindingExpression.TryWalk(this, src, null, out var value, out _, out _))
				return null;
			return BindingExpression.ToTarget(this, value, targetType);
		}
	}

	// A live binding: target property (or a callback, for DataTriggers) <- path on the source.
	internal sealed class BindingExpression
	{
		readonly BindableObject _target;
		readonly BindingBase _binding;
		readonly BindableObject.Slot _slot;
		readonly Action<object, bool> _callback;
		readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _subs = new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
		object _leaf;
		PropertyInfo _leafProperty;
		bool _pushing;

		public BindingExpression(BindableObject target, BindableProperty property, BindingBase binding, BindableObject.Slot slot)
		{
			_target = target;
			Property = property;
			_binding = binding;
			_slot = slot;
			Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
			target.Expressions.Add(this);
		}

		public BindingExpression(BindableObject target, BindingBase binding, Action<object, bool> callback)
		{
			_target = target;
			_binding = binding;
			_callback = callback;
			Mode = BindingMode.OneWay;
			target.Expressions.Add(this);
		}

		public BindableProperty Property { get; }
		public BindingMode Mode { get; }
		public bool HasSource => (_binding as Binding)?.Source != null;

		public void Detach()
		{
			Unsubscribe();
			_target.Expressions.Remove(this);
		}

		public void Unsubscribe()
		{
			foreach (var kv in _subs)
				kv.Key.PropertyChanged -= kv.Value;
			_subs.Clear();
			_leaf = null;
			_leafProperty = null;
		}

		object Context()
		{
			var b = _binding as Binding;
			if (b?.Source != null)
				return b.Source;
			return Property == BindableObject.BindingContextProperty ? _target.InheritedContext : _target.BindingContext;
		}

		public void Apply()
		{
			Unsubscribe();
			if (!(_binding is Binding b))
				return;
			if (Mode == BindingMode.OneWayToSource)
			{
				TryWalk(b, Context(), this, out _, out _leaf, out _leafProperty);
				if (_slot != null)
					PushBack(_target.GetValue(Property));
				return;
			}
			bool ok = TryWalk(b, Context(), Mode == BindingMode.OneTime ? null : this, out var value, out _leaf, out _leafProperty);
			if (_callback != null)
			{
				_callback(ok ? ToTarget(b, value, typeof(object)) : null, ok);
				return;
			}
			if (!ok)
			{
				_slot.HasValue = false;
			}
			else
			{
				var v = ToTarget(b, value, Property.ReturnType);
				if (v == null && Property.ReturnType.IsValueType && Nullable.GetUnderlyingType(Property.ReturnType) == null)
					v = Property.DefaultValue;
				if (!Property.TryPrepare(_target, ref v))
					return;
				_slot.Value = v;
				_slot.HasValue = true;
			}
			_target.Refresh(Property, this);
		}

		internal static object ToTarget(Binding b, object value, Type targetType)
		{
			if (b.Converter != null)
				value = b.Converter.Convert(value, targetType, b.ConverterParameter, CultureInfo.CurrentUICulture);
			// StringFormat is applied whatever the target type, as in Xamarin.Forms, but this stub
			// has no TargetNullValue step, so a null value goes to string.Format as it is.
			if (b.StringFormat != null)
				value = string.Format(b.StringFormat, value);
			return value;
		}

		// Walks the dotted path from src; subscribes 'owner' to INotifyPropertyChanged at every step when given.
		internal static bool TryWalk(Binding b, object src, BindingExpression owner, out object value, out object leaf, out PropertyInfo leafProperty)
		{
			value = src;
			leaf = null;
			leafProperty = null;
			var path = b.Path;
			if (string.IsNullOrWhiteSpace(path) || path.Trim() == ".")
				return src != null || b.Source != null;
			var parts = path.Trim().Split('.');
			object cur = src;
			for (int i = 0; i < parts.Length; i++)
			{
				if (cur == null)
					return false;
				var name = parts[i].Trim();
				string index = null;
				int br = name.IndexOf('[');
				if (br >= 0)
				{
					index = name.Substring(br + 1).TrimEnd(']');
					name = name.Substring(0, br);
				}
				if (owner != null && cur is INotifyPropertyChanged npc)
				{
					var step = name;
					PropertyChangedEventHandler h = (s, e) =>
					{
						if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == step || (index != null && e.PropertyName == "Item[]"))
							owner.OnSourceChanged();
					};
					npc.PropertyChanged += h;
					owner._subs.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(npc, h));
				}
				if (name.Length > 0)
				{
					var pi = FindProperty(cur.GetType(), name);
					if (pi == null)
						return false;
					leaf = cur;
					leafProperty = pi;
					cur = pi.GetValue(cur);
				}
				if (index != null)
				{
					if (cur == null)
						return false;
					// Only an IList with an integer index or an IDictionary can be indexed here,
					// whereas real Xamarin.Forms finds any indexer property through reflection.
					if (cur is IList list && int.TryParse(index, out var n))
						cur = n >= 0 && n < list.Count ? list[n] : null;
					else if (cur is IDictionary dict)
						cur = dict.Contains(index) ? dict[index] : null;
					else
						return false;
					leafProperty = null;
				}
			}
			value = cur;
			return true;
		}

		static PropertyInfo FindProperty(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
			{
				var pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (pi != null && pi.GetIndexParameters().Length == 0)
					return pi;
			}
			return null;
		}

		void OnSourceChanged()
		{
			if (!_pushing)
				Apply();
		}

		public void PushBack(object value)
		{
			if (!(_binding is Binding b) || _leaf == null || _leafProperty == null || !_leafProperty.CanWrite)
				return;
			var t = _leafProperty.PropertyType;
			if (b.Converter != null)
				value = b.Converter.ConvertBack(value, t, b.ConverterParameter, CultureInfo.CurrentUICulture);
			if (!TypeConversion.TryConvert(value, t, out var v))
				return;
			_pushing = true;
			try { _leafProperty.SetValue(_leaf, v); }
			finally { _pushing = false; }
		}
	}

	// Value coercion shared by SetValue, bindings, setters and triggers (also usable by the XAML loader).
	internal static class TypeConversion
	{
		public static bool TryConvert(object value, Type type, out object result)
		{
			result = value;
			if (type == typeof(object))
				return true;
			var under = Nullable.GetUnderlyingType(type);
			if (value == null)
			{
				if (type.IsValueType && under == null)
					return false;
				return true;
			}
			if (type.IsInstanceOfType(value))
				return true;
			if (under != null)
				type = under;
			try
			{
				if (value is string s)
					return FromString(s, type, out result);
				if (type == typeof(string))
				{
					result = value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
					return true;
				}
				if (type.IsEnum)
				{
					result = Enum.ToObject(type, value);
					return true;
				}
				var op = FindImplicit(type, value.GetType());
				if (op != null)
				{
					result = op.Invoke(null, new[] { value });
					return true;
				}
				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				{
					result = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
					return true;
				}
				if (value is IConvertible && (op = FindImplicit(type, typeof(double))) != null)
				{
					result = op.Invoke(null, new object[] { System.Convert.ToDouble(value, CultureInfo.InvariantCulture) });
					return true;
				}
			}
			catch (Exception)
			{
			}
			result = value;
			return false;
		}

		static MethodInfo FindImplicit(Type to, Type from)
		{
			foreach (var t in new[] { to, from })
				foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
					if ((m.Name == "op_Implicit") && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
						return m;
			return null;
		}

		static double D(string s) => double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

		public static bool FromString(string s, Type type, out object result)
		{
			result = s;
			var t = s.Trim();
			if (type == typeof(string))
				return true;
			if (type == typeof(bool)) { result = bool.Parse(t); return true; }
			if (type.IsEnum)
			{
				if (t.Contains(",") || t.Contains("|"))
				{
					long v = 0;
					foreach (var part in t.Split(',', '|'))
						v |= System.Convert.ToInt64(Enum.Parse(type, part.Trim(), true));
					result = Enum.ToObject(type, v);
				}
				else
					result = Enum.Parse(type, t, true);
				return true;
			}
			if (type == typeof(Color)) { result = Color.Parse(t); return true; }
			if (type == typeof(Thickness)) { result = Thickness.Parse(t); return true; }
			if (type == typeof(GridLength)) { result = GridLength.Parse(t); return true; }
			if (type == typeof(LayoutOptions))
			{
				var f = typeof(LayoutOptions).GetField(t.StartsWith("LayoutOptions.") ? t.Substring(14) : t, BindingFlags.Public | BindingFlags.Static);
				if (f == null) return false;
				result = f.GetValue(null);
				return true;
			}
			if (type == typeof(TimeSpan)) { result = TimeSpan.Parse(t, CultureInfo.InvariantCulture); return true; }
			if (type == typeof(DateTime)) { result = DateTime.Parse(t, CultureInfo.InvariantCulture); return true; }
			if (type == typeof(Uri)) { result = new Uri(t, UriKind.RelativeOrAbsolute); return true; }
			if (type == typeof(Type)) { result = Type.GetType(t); return result != null; }
			if (typeof(IConvertible).IsAssignableFrom(type) && type.IsPrimitive || type == typeof(decimal))
			{
				result = System.Convert.ChangeType(D(t), type, CultureInfo.InvariantCulture);
				return true;
			}
			var op = FindImplicit(type, typeof(string));
			if (op != null)
			{
				result = op.Invoke(null, new object[] { s });
				return true;
			}
			return false;
		}
	}
}
