// Stand-in for Xamarin.Forms (not served here): Xamarin.Forms.Internals.NameScope, the x:Name table of a XAML root
// (and of each DataTemplate instance, whose lookups fall back to the enclosing XAML's scope).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms.Internals
{
    public class NameScope
    {
        static readonly ConditionalWeakTable<BindableObject, NameScope> scopes = new ConditionalWeakTable<BindableObject, NameScope>();
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        readonly NameScope parent;

        public NameScope()
        {
        }

        internal NameScope(NameScope parent)
        {
            this.parent = parent;
        }

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }

        public object FindByName(string name)
        {
            // Misses fall back to the parent scope, unlike the Xamarin.Forms NameScope, whose
            // FindByName reads only its own names.
            return names.TryGetValue(name, out var value) ? value : parent?.FindByName(name);
        }

        public static NameScope GetNameScope(BindableObject bindable)
        {
            return bindable != null && scopes.TryGetValue(bindable, out var scope) ? scope : null;
        }

        public static void SetNameScope(BindableObject bindable, NameScope value)
        {
            scopes.Remove(bindable);
            if (value != null)
                scopes.Add(bindable, value);
        }
    }
}
