// Stand-in for Xamarin.Forms (not served here): the run-time XAML loader behind LoadFromXaml. It reads the embedded .xaml
// of the x:Class and builds the tree onto the existing root: elements, attributes with type conversion, property
// elements, content properties, attached properties, x:Name (NameScope and StyleId), resources with x:Key and implicit
// styles, Style/Setter/DataTrigger, DataTemplate (built on each use), event handlers bound to the root's methods, and the
// markup extensions Binding, StaticResource, DynamicResource, x:Static, x:Reference (forward ones resolved after the
// tree is built), x:Type, x:Null, OnPlatform and the project's own IMarkupExtension classes. d:/mc: are ignored.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    internal sealed class XamlLoader
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string XNs2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        const BindingFlags StaticMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();
        static readonly Dictionary<string, Type> XTypes = new Dictionary<string, Type>
        {
            { "String", typeof(string) }, { "Boolean", typeof(bool) }, { "Double", typeof(double) }, { "Single", typeof(float) },
            { "Int32", typeof(int) }, { "Int64", typeof(long) }, { "Int16", typeof(short) }, { "Byte", typeof(byte) },
            { "Char", typeof(char) }, { "Decimal", typeof(decimal) }, { "Object", typeof(object) }, { "TimeSpan", typeof(TimeSpan) },
            { "DateTime", typeof(DateTime) }, { "Uri", typeof(Uri) },
        };

        readonly string path;
        readonly object root;
        readonly Assembly assembly;
        readonly Type xClass;
        readonly List<Action> deferred = new List<Action>();
        bool finishing;

        XamlLoader(string path, object root, Assembly assembly, Type xClass)
        {
            this.path = path;
            this.root = root;
            this.assembly = assembly;
            this.xClass = xClass;
        }

        sealed class Ancestors
        {
            public readonly object Value;
            public readonly Ancestors Parent;

            public Ancestors(object value, Ancestors parent)
            {
                Value = value;
                Parent = parent;
            }
        }

        sealed class Member
        {
            public string Name;
            public BindableProperty Property;
            public PropertyInfo Clr;
            public EventInfo Event;
            public MethodInfo AttachedSetter;

            public Type Type => Property?.ReturnType ?? Clr?.PropertyType ?? AttachedSetter?.GetParameters()[1].ParameterType;
        }

        sealed class ForwardReference : Exception
        {
            public ForwardReference(string name) : base($"x:Reference: no object named \"{name}\" in this XAML")
            {
            }
        }

        sealed class DynamicResourceKey
        {
            public string Key;
        }

        sealed class NoValue
        {
            public static readonly NoValue Instance = new NoValue();
        }

        sealed class NoServices : IServiceProvider
        {
            public static readonly NoServices Instance = new NoServices();

            /// <summary>
            /// Every service lookup gives null, unlike the provider Xamarin.Forms passes to
            /// ProvideValue, which answers IProvideValueTarget, IXamlTypeResolver,
            /// IRootObjectProvider and others, so extensions that query them get null here.
            /// </summary>
            public object GetService(Type serviceType) => null;
        }

        public static void Load(object view, Type callingType)
        {
            var id = callingType.Assembly.GetCustomAttributes<XamlResourceIdAttribute>().FirstOrDefault(a => a.Type == callingType)
                ?? throw new XamlParseException($"No XAML for {callingType.FullName}: its assembly has no [XamlResourceId] for it");
            XDocument doc;
            using (var stream = callingType.Assembly.GetManifestResourceStream(id.ResourceId))
            {
                if (stream == null)
                    throw new XamlParseException($"No embedded resource \"{id.ResourceId}\" for {callingType.FullName}");
                doc = XDocument.Load(stream, LoadOptions.SetLineInfo);
            }
            var loader = new XamlLoader(id.Path, view, callingType.Assembly, callingType);
            var scope = new NameScope();
            if (view is BindableObject bindable)
                NameScope.SetNameScope(bindable, scope);
            loader.Run(doc.Root, () => loader.Fill(view, doc.Root, new Ancestors(view, null), scope, null));
            loader.RunDeferred();
        }

        void RunDeferred()
        {
            finishing = true;
            foreach (var action in deferred)
                action();
        }

        // Runs one step of the build; errors get the .xaml path and line, x:Reference to a later name waits for the end.
        void Run(XObject node, Action action)
        {
            try
            {
                action();
            }
            catch (ForwardReference) when (!finishing)
            {
                deferred.Add(() => Run(node, action));
            }
            catch (Exception e) when (!(e is XamlParseException))
            {
                while (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                var line = (IXmlLineInfo)node;
                throw new XamlParseException($"{path}({line.LineNumber},{line.LinePosition}): {e.Message}", e);
            }
        }

        void Fill(object obj, XElement el, Ancestors anc, NameScope scope, ICollection<string> consumed)
        {
            var name = Directive(el, "Name");
            if (name != null)
                Register(scope, name, obj);
            foreach (var attribute in el.Attributes().Where(a => !a.IsNamespaceDeclaration).OrderBy(a => a.Name.LocalName == "Property" ? 0 : 1))
            {
                var ns = attribute.Name.NamespaceName;
                if ((ns != "" && ns != FormsNs && !IsClr(ns)) || (ns == "" && consumed != null && consumed.Contains(attribute.Name.LocalName)))
                    continue;
                var memberNs = ns == "" ? el.GetDefaultNamespace().NamespaceName : ns;
                Run(attribute, () => SetMember(obj, el, memberNs, attribute.Name.LocalName, attribute.Value, anc, scope));
            }
            foreach (var child in el.Elements().Where(IsXaml))
            {
                if (child.Name.LocalName.IndexOf('.') > 0)
                    Run(child, () => SetPropertyElement(obj, child, anc, scope));
                else
                    Run(child, () => AddContent(obj, child, Create(child, anc, scope), anc));
            }
            var text = string.Concat(el.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            if (text.Length > 0)
                Run(el, () => AddContent(obj, null, text, anc));
        }

        object Create(XElement el, Ancestors anc, NameScope scope)
        {
            if (el.Name.NamespaceName == XNs || el.Name.NamespaceName == XNs2006)
                return CreateX(el, anc, scope);
            var type = ResolveElementType(el);
            if (type == typeof(DataTemplate))
                return CreateTemplate(el, anc, scope);
            var consumed = new List<string>();
            var obj = Instantiate(type, el, anc, scope, consumed);
            Fill(obj, el, new Ancestors(obj, anc), scope, consumed);
            return obj is IMarkupExtension extension ? extension.ProvideValue(NoServices.Instance) : obj;
        }

        object CreateX(XElement el, Ancestors anc, NameScope scope)
        {
            switch (el.Name.LocalName)
            {
                case "Null":
                    return null;
                case "Static":
                    return StaticValue((string)el.Attribute("Member"), el);
                case "Reference":
                    return scope.FindByName((string)el.Attribute("Name")) ?? throw new ForwardReference((string)el.Attribute("Name"));
                case "Type":
                    return ResolveTypeName((string)el.Attribute("TypeName"), el);
            }
            // x:Array, x:Arguments and any other x: element missing from XTypes throw here, while
            // Xamarin.Forms builds arrays from x:Array and constructor arguments from x:Arguments.
            if (!XTypes.TryGetValue(el.Name.LocalName, out var type))
                throw new NotSupportedException($"x:{el.Name.LocalName} is not supported by this XAML loader");
            var value = XamlConverter.ConvertString(el.Value, type);
            var name = Directive(el, "Name");
            if (name != null)
                Register(scope, name, value);
            return value;
        }

        // The template's content is built anew on each use, with its own name scope; its handlers bind to this root.
        object CreateTemplate(XElement el, Ancestors anc, NameScope scope)
        {
            var content = el.Elements().Where(e => IsXaml(e) && e.Name.LocalName.IndexOf('.') < 0).ToList();
            if (content.Count != 1)
                throw new InvalidOperationException("A DataTemplate needs exactly one element as its content");
            return new DataTemplate(() =>
            {
                var loader = new XamlLoader(path, root, assembly, null);
                var templateScope = new NameScope(scope);
                object value = null;
                loader.Run(content[0], () => value = loader.Create(content[0], anc, templateScope));
                if (value is BindableObject bindable)
                    NameScope.SetNameScope(bindable, templateScope);
                loader.RunDeferred();
                return value;
            });
        }

        // Parameterless constructor, else one whose parameters are named by attributes (Style(Type targetType), ...).
        object Instantiate(Type type, XElement el, Ancestors anc, NameScope scope, List<string> consumed)
        {
            // x:FactoryMethod is never read, and a constructor is chosen only when attribute names
            // match its parameter names, whereas Xamarin.Forms calls the named factory method or
            // the constructor that fits x:Arguments.
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
                return ctor.Invoke(null);
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            foreach (var candidate in type.GetConstructors())
            {
                var parameters = candidate.GetParameters();
                var attributes = parameters.Select(p => el.Attributes().FirstOrDefault(a => a.Name.NamespaceName == ""
                    && string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToArray();
                if (parameters.Length == 0 || attributes.Any(a => a == null))
                    continue;
                consumed.AddRange(attributes.Select(a => a.Name.LocalName));
                return candidate.Invoke(parameters.Select((p, i) => ConvertValue(Evaluate(attributes[i].Value, el, anc, scope), p.ParameterType, el, anc)).ToArray());
            }
            throw new InvalidOperationException($"{type.FullName} has no parameterless constructor");
        }

        void Register(NameScope scope, string name, object value)
        {
            scope.RegisterName(name, value);
            if (value is Element element && string.IsNullOrEmpty(element.StyleId))
                element.StyleId = name;
            // The x:Name field is set at once, as XamlC-compiled code does, so handlers raised while loading can use it.
            var field = xClass?.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field != null && field.FieldType.IsInstanceOfType(value))
                field.SetValue(root, value);
        }

        void SetMember(object obj, XElement el, string memberNs, string localName, string value, Ancestors anc, NameScope scope)
        {
            Type owner = null;
            var name = localName;
            var dot = localName.LastIndexOf('.');
            if (dot > 0)
            {
                owner = ResolveTypeName(localName.Substring(0, dot), el, memberNs);
                name = localName.Substring(dot + 1);
            }
            var member = FindMember(obj, owner, name);
            if (member.Event != null)
                BindEvent(obj, member.Event, value);
            else
                Assign(obj, member, Evaluate(value, el, anc, scope), anc, el);
        }

        void SetPropertyElement(object obj, XElement el, Ancestors anc, NameScope scope)
        {
            var local = el.Name.LocalName;
            var dot = local.LastIndexOf('.');
            var member = FindMember(obj, ResolveTypeName(local.Substring(0, dot), el, el.Name.NamespaceName), local.Substring(dot + 1));
            var items = el.Elements().Where(IsXaml).ToList();
            if (items.Count == 0)
            {
                var text = el.Value.Trim();
                if (text.Length > 0)
                    Assign(obj, member, text, anc, el);
            }
            foreach (var item in items)
                Run(item, () => AssignOrAdd(obj, member, Create(item, anc, scope), item, anc));
        }

        Member FindMember(object obj, Type owner, string name)
        {
            var type = obj.GetType();
            var attached = owner != null && !owner.IsInstanceOfType(obj);
            var member = new Member { Name = name };
            var field = (attached ? owner : type).GetField(name + "Property", StaticMembers);
            if (obj is BindableObject && field != null && typeof(BindableProperty).IsAssignableFrom(field.FieldType))
                member.Property = (BindableProperty)field.GetValue(null);
            if (attached && member.Property == null)
                member.AttachedSetter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2);
            if (!attached)
            {
                for (var t = type; t != null && member.Clr == null; t = t.BaseType)
                    member.Clr = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (member.Clr == null && member.Property == null)
                    member.Event = type.GetEvents().FirstOrDefault(e => e.Name == name);
            }
            if (member.Property == null && member.Clr == null && member.Event == null && member.AttachedSetter == null)
                throw new InvalidOperationException($"No property, bindable property, or event found for '{name}' on {(attached ? owner : type).FullName}");
            return member;
        }

        void Assign(object obj, Member member, object value, Ancestors anc, XElement el)
        {
            if (value is NoValue)
                return;
            value = XamlConverter.Unwrap(value);
            if (value is DynamicResourceKey dynamic)
            {
                ((Element)obj).SetDynamicResource(member.Property ?? throw new InvalidOperationException($"{member.Name} is not a bindable property"), dynamic.Key);
                return;
            }
            if (value is BindingBase binding && member.Property != null && !typeof(BindingBase).IsAssignableFrom(member.Property.ReturnType))
            {
                ((BindableObject)obj).SetBinding(member.Property, binding);
                return;
            }
            var type = member.Type;
            if (obj is Setter setter && member.Name == "Value" && setter.Property != null && !(value is BindingBase))
                type = setter.Property.ReturnType;
            value = ConvertValue(value, type, el, anc);
            if (member.Property != null)
                ((BindableObject)obj).SetValue(member.Property, value);
            else if (member.AttachedSetter != null)
                member.AttachedSetter.Invoke(null, new[] { obj, value });
            else if (member.Clr.SetMethod?.IsPublic == true)
                member.Clr.SetValue(obj, value);
            else
                throw new InvalidOperationException($"Property {member.Name} of {obj.GetType().FullName} is read-only");
        }

        // A value that does not fit the property goes into the collection the property holds (Children, Triggers, ...).
        void AssignOrAdd(object obj, Member member, object value, XElement item, Ancestors anc)
        {
            value = XamlConverter.Unwrap(value);
            var writable = member.Property != null || member.AttachedSetter != null || member.Clr?.SetMethod?.IsPublic == true;
            if (!writable || (value != null && !member.Type.IsInstanceOfType(value) && !(value is string && item == null) && !(value is BindingBase) && !(value is DynamicResourceKey)))
            {
                var current = member.Property != null ? ((BindableObject)obj).GetValue(member.Property) : member.Clr?.GetValue(obj);
                if (current is IEnumerable && !(current is string))
                {
                    AddItem(current, item, value);
                    return;
                }
            }
            Assign(obj, member, value, anc, item);
        }

        void AddContent(object obj, XElement item, object value, Ancestors anc)
        {
            string contentProperty = null;
            for (var t = obj.GetType(); t != null && contentProperty == null; t = t.BaseType)
                contentProperty = t.GetCustomAttribute<ContentPropertyAttribute>(false)?.Name;
            if (obj is ResourceDictionary || (contentProperty == null && obj is IEnumerable))
                AddItem(obj, item, value);
            else if (contentProperty != null)
                AssignOrAdd(obj, FindMember(obj, null, contentProperty), value, item, anc);
            else
                throw new InvalidOperationException($"{obj.GetType().FullName} has no content property for {value?.GetType().Name ?? "null"}");
        }

        void AddItem(object collection, XElement item, object value)
        {
            if (collection is ResourceDictionary resources)
            {
                var key = item == null ? null : Directive(item, "Key");
                if (key == null && value is ResourceDictionary merged)
                {
                    // The keyless dictionary's entries are copied in, whereas Xamarin.Forms adds
                    // it to MergedDictionaries, so later changes to it do not reach this
                    // dictionary here.
                    foreach (var entry in merged)
                        resources.Add(entry.Key, entry.Value);
                    return;
                }
                if (key == null && value is Style style)
                    key = style.TargetType.FullName;
                resources.Add(key ?? throw new InvalidOperationException($"Resource {value?.GetType().Name} has no x:Key"), value);
                return;
            }
            if (collection is IList list)
            {
                list.Add(value);
                return;
            }
            var add = collection.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>) && i.GetGenericArguments()[0].IsInstanceOfType(value))
                .Select(i => i.GetMethod("Add")).FirstOrDefault()
                ?? throw new InvalidOperationException($"Cannot add {value?.GetType().Name ?? "null"} to {collection.GetType().Name}");
            add.Invoke(collection, new[] { value });
        }

        // Handler: an instance method of the root (or its bases) whose parameters accept the event's arguments.
        void BindEvent(object obj, EventInfo evt, string handler)
        {
            var invoke = evt.EventHandlerType.GetMethod("Invoke");
            var args = invoke.GetParameters();
            for (var t = root.GetType(); t != null; t = t.BaseType)
                foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var parameters = method.GetParameters();
                    if (method.Name != handler || method.ReturnType != invoke.ReturnType || parameters.Length != args.Length
                        || parameters.Where((p, i) => !p.ParameterType.IsAssignableFrom(args[i].ParameterType)).Any())
                        continue;
                    evt.AddEventHandler(obj, Delegate.CreateDelegate(evt.EventHandlerType, root, method));
                    return;
                }
            throw new InvalidOperationException($"No method {handler} matching {evt.EventHandlerType.Name} on {root.GetType().FullName} for event {evt.Name}");
        }

        object ConvertValue(object value, Type type, XElement el, Ancestors anc)
        {
            if (value is string s && type == typeof(Type))
                return ResolveTypeName(s, el);
            if (value is string name && type == typeof(BindableProperty))
                return ResolveBindableProperty(name, el, anc);
            return XamlConverter.Convert(value, type);
        }

        object Evaluate(string value, XElement el, Ancestors anc, NameScope scope)
        {
            if (value.StartsWith("{}"))
                return value.Substring(2);
            return value.StartsWith("{") ? EvaluateMarkup(XamlMarkup.Parse(value), el, anc, scope) : value;
        }

        object EvaluateMarkup(XamlMarkup markup, XElement el, Ancestors anc, NameScope scope)
        {
            var colon = markup.Name.IndexOf(':');
            var ns = Namespace(colon < 0 ? null : markup.Name.Substring(0, colon), el);
            var name = markup.Name.Substring(colon + 1);
            object Arg(string key) => Value(markup.Args.FirstOrDefault(a => a.Key == key || a.Key == null).Value, el, anc, scope);
            if (ns == XNs || ns == XNs2006)
                switch (name)
                {
                    case "Static":
                        return StaticValue((string)Arg("Member"), el);
                    case "Reference":
                        return scope.FindByName((string)Arg("Name")) ?? throw new ForwardReference((string)Arg("Name"));
                    case "Type":
                        return ResolveTypeName((string)Arg("TypeName"), el);
                    case "Null":
                        return null;
                }
            if (ns == FormsNs)
                switch (name)
                {
                    case "Binding":
                        var binding = new Binding { Path = "." };
                        foreach (var arg in markup.Args)
                        {
                            var property = typeof(Binding).GetProperty(arg.Key ?? "Path") ?? throw new InvalidOperationException($"Binding has no property {arg.Key}");
                            property.SetValue(binding, ConvertValue(Value(arg.Value, el, anc, scope), property.PropertyType, el, anc));
                        }
                        return binding;
                    case "StaticResource":
                        return FindResource((string)Arg("Key"), anc);
                    case "DynamicResource":
                        return new DynamicResourceKey { Key = (string)Arg("Key") };
                    case "OnPlatform":
                        // Converter and ConverterParameter arguments are only compared with the
                        // platform name here, so they are never applied, unlike the Xamarin.Forms
                        // OnPlatformExtension, which runs the converter on the chosen value.
                        var match = markup.Args.FirstOrDefault(a => a.Key == Device.RuntimePlatform);
                        if (match.Key == null)
                            match = markup.Args.FirstOrDefault(a => a.Key == "Default");
                        return match.Key == null ? NoValue.Instance : Value(match.Value, el, anc, scope);
                }
            var type = FindType(ns, name + "Extension") ?? ResolveTypeName(name, el, ns);
            var extension = Activator.CreateInstance(type);
            foreach (var arg in markup.Args)
            {
                var key = arg.Key ?? type.GetCustomAttribute<ContentPropertyAttribute>()?.Name ?? throw new InvalidOperationException($"{type.Name} takes no positional argument");
                Assign(extension, FindMember(extension, null, key), Value(arg.Value, el, anc, scope), anc, el);
            }
            return extension is IMarkupExtension markupExtension ? markupExtension.ProvideValue(NoServices.Instance)
                : throw new InvalidOperationException($"{type.FullName} is not a markup extension");
        }

        object Value(object arg, XElement el, Ancestors anc, NameScope scope)
        {
            return arg is XamlMarkup markup ? EvaluateMarkup(markup, el, anc, scope) : arg;
        }

        // StaticResource: the resources of the XAML ancestors being built, then Application.Current.Resources.
        object FindResource(string key, Ancestors anc)
        {
            for (var a = anc; a != null; a = a.Parent)
            {
                var resources = a.Value as ResourceDictionary ?? (a.Value as VisualElement)?.Resources ?? (a.Value as Application)?.Resources;
                if (resources != null && resources.TryGetValue(key, out var value))
                    return value;
            }
            var application = Application.Current?.Resources;
            if (application != null && application.TryGetValue(key, out var appValue))
                return appValue;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        object StaticValue(string member, XElement el)
        {
            var dot = member?.LastIndexOf('.') ?? -1;
            if (dot <= 0)
                throw new FormatException($"x:Static needs Type.Member, not \"{member}\"");
            var type = ResolveTypeName(member.Substring(0, dot), el);
            var name = member.Substring(dot + 1);
            var field = type.GetField(name, StaticMembers);
            if (field != null)
                return field.GetValue(null);
            var property = type.GetProperty(name, StaticMembers);
            if (property != null)
                return property.GetValue(null);
            throw new InvalidOperationException($"x:Static: no static field or property {name} on {type.FullName}");
        }

        // Setter.Property: a name on the TargetType of the enclosing Style or trigger, or Owner.Name.
        BindableProperty ResolveBindableProperty(string name, XElement el, Ancestors anc)
        {
            Type owner = null;
            var dot = name.LastIndexOf('.');
            if (dot > 0)
                owner = ResolveTypeName(name.Substring(0, dot), el);
            for (var a = anc; a != null && owner == null; a = a.Parent)
                owner = a.Value.GetType().GetProperty("TargetType")?.GetValue(a.Value) as Type;
            if (owner == null)
                throw new InvalidOperationException($"Cannot resolve property {name}: no TargetType");
            var propertyName = name.Substring(dot + 1);
            return owner.GetField(propertyName + "Property", StaticMembers)?.GetValue(null) as BindableProperty
                ?? throw new InvalidOperationException($"No bindable property {propertyName} on {owner.FullName}");
        }

        Type ResolveElementType(XElement el)
        {
            var typeArguments = Directive(el, "TypeArguments");
            if (typeArguments == null)
                return ResolveTypeName(el.Name.LocalName, el, el.Name.NamespaceName);
            var args = typeArguments.Split(',').Select(a => ResolveTypeName(a.Trim(), el)).ToArray();
            return ResolveTypeName(el.Name.LocalName + "`" + args.Length, el, el.Name.NamespaceName).MakeGenericType(args);
        }

        // "prefix:Type", "Type" (default xmlns) or "Outer.Nested"; ns given when the xmlns is already known.
        Type ResolveTypeName(string qualified, XElement el, string ns = null)
        {
            var colon = qualified.IndexOf(':');
            if (ns == null)
                ns = Namespace(colon < 0 ? null : qualified.Substring(0, colon), el);
            var names = qualified.Substring(colon + 1).Split('.');
            var type = ns == XNs || ns == XNs2006 ? (XTypes.TryGetValue(names[0], out var x) ? x : null) : FindType(ns, names[0]);
            foreach (var nested in names.Skip(1))
                type = type?.GetNestedType(nested, BindingFlags.Public | BindingFlags.NonPublic);
            return type ?? throw new InvalidOperationException($"Type {qualified} not found (xmlns \"{ns}\")");
        }

        Type FindType(string ns, string name)
        {
            return types.GetOrAdd(ns + "|" + name + "|" + assembly.FullName, _ =>
            {
                string clrNs, assemblyName = null;
                // Only the Forms URI, clr-namespace: and using: map to CLR namespaces here, and
                // any other URI gives null, whereas Xamarin.Forms also maps URIs declared with
                // [XmlnsDefinition] in referenced assemblies.
                if (ns == FormsNs)
                    clrNs = "Xamarin.Forms";
                else if (ns.StartsWith("clr-namespace:"))
                {
                    var parts = ns.Substring("clr-namespace:".Length).Split(';').Select(p => p.Trim()).ToArray();
                    clrNs = parts[0];
                    assemblyName = parts.Skip(1).Where(p => p.StartsWith("assembly=")).Select(p => p.Substring("assembly=".Length)).FirstOrDefault();
                }
                else if (ns.StartsWith("using:"))
                    clrNs = ns.Substring("using:".Length).Trim();
                else
                    return null;
                var candidates = new List<Assembly>();
                if (assemblyName != null)
                    candidates.Add(AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName) ?? LoadAssembly(assemblyName));
                candidates.Add(assembly);
                candidates.Add(typeof(Element).Assembly);
                return candidates.Where(a => a != null).Select(a => a.GetType(clrNs + "." + name)).FirstOrDefault(t => t != null);
            });
        }

        static Assembly LoadAssembly(string name)
        {
            try
            {
                return Assembly.Load(new AssemblyName(name));
            }
            catch (System.IO.IOException)
            {
                return null;
            }
        }

        static string Namespace(string prefix, XElement el)
        {
            if (prefix == null)
                return el.GetDefaultNamespace().NamespaceName;
            return el.GetNamespaceOfPrefix(prefix)?.NamespaceName ?? throw new InvalidOperationException($"Undeclared xmlns prefix \"{prefix}\"");
        }

        static string Directive(XElement el, string name)
        {
            return (string)el.Attribute(XName.Get(name, XNs)) ?? (string)el.Attribute(XName.Get(name, XNs2006));
        }

        static bool IsClr(string ns) => ns.StartsWith("clr-namespace:") || ns.StartsWith("using:");

        // Elements of ignorable namespaces (d:, mc:) are left out.
        static bool IsXaml(XElement el)
        {
            var ns = el.Name.NamespaceName;
            return ns == "" || ns == FormsNs || ns == XNs || ns == XNs2006 || IsClr(ns);
        }
    }
}
