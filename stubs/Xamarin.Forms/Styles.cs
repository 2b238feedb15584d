// Stand-in for Xamarin.Forms (not served here): ResourceDictionary, Style (BasedOn, implicit styles by TargetType),
// Setter and DataTrigger (setters apply while the binding equals Value, and revert when it no longer does).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
	public class ResourceDictionary : IDictionary<string, object>
	{
		readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
		readonly List<ResourceDictionary> _merged = new List<ResourceDictionary>();
		object _owner;
		ResourceDictionary _mergedInto;

		// An Element or Application whose subtree re-reads dynamic resources and implicit styles when this changes.
		internal object Owner
		{
			get => _owner;
			set => _owner = value;
		}

		public ICollection<ResourceDictionary> MergedDictionaries => _merged;

		/// <summary>
		/// In this stub Source only stores the Uri and loads nothing, unlike Xamarin.Forms, whose
		/// setter throws when set outside XAML and whose XAML loading fills the dictionary from
		/// that source.
		/// </summary>
		public Uri Source { get; set; }

		public void Add(string key, object value)
		{
			_inner.Add(key, value);
			Changed(key, value);
		}

		public void Add(Style implicitStyle)
		{
			Add(implicitStyle.TargetType.FullName, implicitStyle);
		}

		public void Add(ResourceDictionary mergedResourceDictionary)
		{
			mergedResourceDictionary._mergedInto = this;
			_merged.Add(mergedResourceDictionary);
			Changed(null, null);
		}

		public object this[string index]
		{
			get
			{
				if (TryGetValue(index, out var v))
					return v;
				throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
			}
			set
			{
				_inner[index] = value;
				Changed(index, value);
			}
		}

		void Changed(string key, object value)
		{
			if (value is Style s && s.TargetType != null && key == s.TargetType.FullName)
				Element.ImplicitStylesInUse = true;
			if (Element.DynamicResourceUsers == 0 && !Element.ImplicitStylesInUse)
				return;
			for (var d = this; d != null; d = d._mergedInto)
			{
				if (d._owner is Element e)
					e.ResourcesChanged();
			}
		}

		public bool TryGetValue(string key, out object value)
		{
			if (_inner.TryGetValue(key, out value))
				return true;
			for (int i = _merged.Count - 1; i >= 0; i--)
				if (_merged[i].TryGetValue(key, out value))
					return true;
			return false;
		}

		public bool ContainsKey(string key) => _inner.ContainsKey(key);
		public bool Remove(string key)
		{
			var r = _inner.Remove(key);
			if (r) Changed(key, null);
			return r;
		}
		public void Clear() { _inner.Clear(); Changed(null, null); }
		public int Count => _inner.Count;
		public ICollection<string> Keys => _inner.Keys;
		public ICollection<object> Values => _inner.Values;
		public bool IsReadOnly => false;
		void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
		bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
		void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
		bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Remove(item.Key);
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	[ContentProperty("Setters")]
	public sealed class Style
	{
		/// <summary>
		/// Unlike Xamarin.Forms, where a Style gets its TargetType only through the constructor,
		/// which throws on null, this stub allows a Style without a target type and lets TargetType
		/// be set later.
		/// </summary>
		public Style() { }
		public Style(Type targetType) { TargetType = targetType; }

		public Type TargetType { get; set; }
		public Style BasedOn { get; set; }
		public bool ApplyToDerivedTypes { get; set; }
		public IList<Setter> Setters { get; } = new List<Setter>();
		public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

		internal void Apply(BindableObject target)
		{
			var chain = new List<Style>();
			for (var s = this; s != null && !chain.Contains(s); s = s.BasedOn)
				chain.Insert(0, s);
			foreach (var s in chain)
				foreach (var setter in s.Setters)
					if (setter.Property != null)
						target.SetLayerValue(setter.Property, null, setter.Value);
			foreach (var s in chain)
				foreach (var t in s.Triggers)
					t.AttachTo(target);
		}

		internal void Unapply(BindableObject target)
		{
			for (var s = this; s != null; s = s.BasedOn)
			{
				foreach (var setter in s.Setters)
					if (setter.Property != null)
						target.ClearLayerValue(setter.Property, null);
				foreach (var t in s.Triggers)
					t.DetachFrom(target);
			}
		}
	}

	[ContentProperty("Value")]
	public sealed class Setter
	{
		public BindableProperty Property { get; set; }
		public object Value { get; set; }
	}

	public abstract class TriggerBase : BindableObject
	{
		internal TriggerBase(Type targetType) { TargetType = targetType; }

		public Type TargetType { get; set; }

		internal abstract void AttachTo(BindableObject target);
		internal abstract void DetachFrom(BindableObject target);
	}

	[ContentProperty("Setters")]
	public sealed class DataTrigger : TriggerBase
	{
		sealed class Instance
		{
			public BindableObject Target;
			public BindingExpression Expression;
			public bool Active;
		}

		readonly List<Instance> _instances = new List<Instance>();
		BindingBase _binding;

		public DataTrigger() : base(null) { }
		public DataTrigger(Type targetType) : base(targetType) { }

		public BindingBase Binding
		{
			get => _binding;
			set
			{
				_binding = value;
				// Unlike Xamarin.Forms, where changing Binding or Value after the trigger has been
				// applied throws, this stub rebinds each attached target here and re-evaluates
				// them when Value changes.
				foreach (var i in _instances.ToArray())
				{
					DetachFrom(i.Target);
					AttachTo(i.Target);
				}
			}
		}

		object _value;

		public object Value
		{
			get => _value;
			set
			{
				_value = value;
				foreach (var i in _instances.ToArray())
					i.Expression?.Apply();
			}
		}

		public IList<Setter> Setters { get; } = new List<Setter>();

		internal override void AttachTo(BindableObject target)
		{
			var inst = new Instance { Target = target };
			_instances.Add(inst);
			if (_binding == null)
				return;
			inst.Expression = new BindingExpression(target, _binding, (v, ok) => Update(inst, ok && EqualsToValue(v)));
			inst.Expression.Apply();
		}

		internal override void DetachFrom(BindableObject target)
		{
			var inst = _instances.FirstOrDefault(i => i.Target == target);
			if (inst == null)
				return;
			_instances.Remove(inst);
			inst.Expression?.Detach();
			Update(inst, false);
		}

		void Update(Instance inst, bool active)
		{
			if (inst.Active == active)
				return;
			inst.Active = active;
			foreach (var s in Setters)
			{
				if (s.Property == null)
					continue;
				if (active)
					inst.Target.SetLayerValue(s.Property, s, s.Value);
				else
					inst.Target.ClearLayerValue(s.Property, s);
			}
		}

		bool EqualsToValue(object other)
		{
			if (ReferenceEquals(other, Value))
				return true;
			if (Value == null || other == null)
				return false;
			if (Value is string s && !(other is string))
			{
				try
				{
					if (TypeConversion.FromString(s, other.GetType(), out var converted))
						return Equals(other, converted);
				}
				catch (Exception)
				{
				}
				return string.Equals(s, Convert.ToString(other, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
			}
			return Equals(other, Value) || Equals(Value, other);
		}
	}
}
