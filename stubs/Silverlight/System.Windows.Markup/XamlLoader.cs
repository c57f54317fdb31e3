// Stand-in for Silverlight 5's XAML parser: the run-time loader behind Application.LoadComponent, templates, styles and
// themes/generic.xaml. It reads elements, attributes (type conversion, attached properties, events joined to the
// component's methods), property elements, content properties, x:Name/x:Key, resources and the markup extensions
// Binding, StaticResource, TemplateBinding, RelativeSource, x:Null, x:Static and x:Type. A template keeps its XML and
// builds fresh elements with their own name scope each time it is applied.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal static partial class XamlLoader
    {
        [ThreadStatic] static DependencyObject _templatedParent;
        static readonly Dictionary<string, XDocument> _documents = new Dictionary<string, XDocument>();
        static readonly Dictionary<Assembly, ResourceDictionary> _themes = new Dictionary<Assembly, ResourceDictionary>();
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        static bool _loadedBaseDirectory;
        static readonly object Skip = new object(); // a TemplateBinding outside a templated parent: nothing to set

        // Where content without a [ContentProperty] goes, tried in this order.
        static readonly string[] ContentNames = { "Children", "Items", "Content", "Child", "Inlines", "Setters", "GradientStops", "Blocks", "Text" };

        // One load: its file, the component whose methods handle events, its name scope, the templated parent, the
        // objects being built (innermost last) and, for a template, those around its definition (for StaticResource).
        sealed class Context
        {
            internal string File;
            internal Assembly Assembly;
            internal object Component;
            internal NameScope Names = new NameScope();
            internal DependencyObject TemplatedParent;
            internal List<object> Outer = new List<object>();
            internal readonly List<object> Stack = new List<object>();
            internal readonly List<DependencyObject> Bound = new List<DependencyObject>();
            internal readonly List<KeyValuePair<Media.Animation.Timeline, XAttribute>> Targets = new List<KeyValuePair<Media.Animation.Timeline, XAttribute>>(); // Storyboard.TargetName, set once every name is known
        }

        // A property, attached property or event as XAML names it.
        sealed class Member
        {
            internal string Name;
            internal PropertyInfo Property;
            internal DependencyProperty Dp;
            internal MethodInfo AttachedSet, AttachedGet;
            internal EventInfo Event;
            internal Type Type;
            internal bool CanSet { get { return (Property != null && Property.GetSetMethod() != null) || AttachedSet != null || Dp != null; } }
        }

        internal static void LoadComponent(object component, Uri resourceLocator)
        {
            Assembly asm;
            string path;
            var doc = Document(resourceLocator, out asm, out path);
            var ctx = new Context { File = path, Assembly = asm, Component = component };
            var fe = component as FrameworkElement;
            if (fe != null) fe.OwnNameScope = ctx.Names;
            var old = _templatedParent;
            _templatedParent = null;
            try
            {
                Fill(ctx, component, doc.Root);
                Finish(ctx);
            }
            finally { _templatedParent = old; }
        }

        internal static void LoadResourceDictionary(ResourceDictionary dictionary, Uri source)
        {
            if (source == null) return;
            Assembly asm;
            string path;
            var doc = Document(source, out asm, out path);
            var ctx = new Context { File = path, Assembly = asm, Component = dictionary };
            Fill(ctx, dictionary, doc.Root);
            Finish(ctx);
        }

        // The default style of a control whose DefaultStyleKey is key: from themes/generic.xaml of key's assembly.
        internal static Style GetDefaultStyle(object key)
        {
            var type = key as Type;
            if (type == null) return null;
            ResourceDictionary theme;
            lock (_themes)
            {
                if (!_themes.TryGetValue(type.Assembly, out theme))
                {
                    var name = type.Assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, "themes/generic.xaml", StringComparison.OrdinalIgnoreCase));
                    if (name != null)
                    {
                        theme = new ResourceDictionary();
                        LoadResourceDictionary(theme, new Uri("/" + type.Assembly.GetName().Name + ";component/" + name, UriKind.Relative));
                    }
                    _themes[type.Assembly] = theme;
                }
            }
            return theme == null ? null : theme[type] as Style;
        }

        internal static FrameworkElement WithTemplatedParent(DependencyObject templatedParent, Func<FrameworkElement> factory)
        {
            var old = _templatedParent;
            _templatedParent = templatedParent;
            try { return factory(); }
            finally { _templatedParent = old; }
        }

        internal static DependencyObject CurrentTemplatedParent { get { return _templatedParent; } }

        // "Name" or "Owner.Name" against type.
        internal static DependencyProperty ResolveProperty(Type type, string name)
        {
            int dot = name.LastIndexOf('.');
            if (dot >= 0) name = name.Substring(dot + 1);
            return DependencyProperty.FromName(type, name);
        }

        // ----- documents -----

        static XDocument Document(Uri uri, out Assembly asm, out string path)
        {
            if (!Application.ResolveResource(uri, out asm, out path)) throw new XamlParseException("XAML resource not found: " + uri.OriginalString);
            var key = asm.FullName + "|" + path;
            lock (_documents)
            {
                XDocument doc;
                if (!_documents.TryGetValue(key, out doc))
                    using (var s = asm.GetManifestResourceStream(path)) _documents[key] = doc = XDocument.Load(s, LoadOptions.SetLineInfo);
                return doc;
            }
        }

        static XamlParseException Error(Context ctx, XObject at, string message, Exception inner = null)
        {
            var li = at as IXmlLineInfo;
            int line = li != null && li.HasLineInfo() ? li.LineNumber : 0, pos = li != null && li.HasLineInfo() ? li.LinePosition : 0;
            return new XamlParseException(ctx.File + "(" + line + "," + pos + "): " + message, inner) { LineNumber = line, LinePosition = pos };
        }

        // Bindings made before every name was registered (ElementName) look again once the load is done.
        static void Finish(Context ctx)
        {
            foreach (var t in ctx.Targets)
            {
                object target;
                // A TargetName that names no element throws here, when the load finishes, whereas
                // Silverlight reports an unresolved TargetName only when the storyboard begins.
                if (!ctx.Names.TryGetValue(t.Value.Value, out target)) throw Error(ctx, t.Value, "Storyboard.TargetName: no element named '" + t.Value.Value + "'");
                Media.Animation.Storyboard.SetTarget(t.Key, (DependencyObject)target);
            }
            foreach (var d in ctx.Bound) d.RefreshExpressions();
        }

        // ----- elements -----

        // Creates the object an element stands for and fills it.
        static object Build(Context ctx, XElement e)
        {
            Type type;
            if (e.Name.NamespaceName == XamlNamespaces.Xaml)
            {
                if (e.Name.LocalName == "Null") return null;
                type = Type.GetType("System." + e.Name.LocalName);
            }
            else type = FindType(ctx.Assembly, e.Name);
            if (type == null) throw Error(ctx, e, "unknown element type '" + e.Name.LocalName + "' (xmlns " + e.Name.NamespaceName + ")");
            if (type.IsValueType || type == typeof(string) || type.GetConstructor(Type.EmptyTypes) == null && !e.HasElements)
                return ConvertString(ctx, e, e.Value.Trim(), type);
            object obj;
            try { obj = Activator.CreateInstance(type, true); }
            catch (TargetInvocationException ex) { throw Error(ctx, e, "creating " + type.FullName + " failed: " + ex.InnerException.Message, ex.InnerException); }
            var fe = obj as FrameworkElement;
            if (fe != null && ctx.TemplatedParent != null) fe.TemplatedParent = ctx.TemplatedParent;
            Fill(ctx, obj, e);
            return obj;
        }

        // Applies an element's attributes and content to obj (for the root of an x:Class file, obj is the component).
        static void Fill(Context ctx, object obj, XElement e)
        {
            ctx.Stack.Add(obj);
            try
            {
                var name = (string)e.Attribute(XName.Get("Name", XamlNamespaces.Xaml)) ?? (obj is FrameworkElement ? (string)e.Attribute("Name") : null);
                if (name != null)
                {
                    if (ctx.Names.ContainsKey(name)) throw Error(ctx, e, "the name '" + name + "' is used twice");
                    ctx.Names[name] = obj;
                    var fe = obj as FrameworkElement;
                    if (fe != null) fe.Name = name;
                }
                // "Value" last: a Setter's Value converts to its Property's type, a range's Value fits its Minimum/Maximum
                foreach (var a in e.Attributes().OrderBy(a => a.Name.LocalName == "Value" ? 1 : 0))
                {
                    if (a.IsNamespaceDeclaration || a.Name.NamespaceName == XamlNamespaces.Xaml) continue;
                    if (a.Name.NamespaceName.Length > 0 && !a.Name.LocalName.Contains(".")) continue; // designer, compatibility, xml:space
                    if (a.Name.LocalName == "Name" && name != null) continue;
                    var setter = obj as Setter;
                    if (setter != null && a.Name.LocalName == "Property")
                    {
                        setter.PropertyName = a.Value;
                        setter.Property = SetterProperty(ctx, e, a.Value);
                        continue;
                    }
                    if (a.Name.LocalName == "Storyboard.TargetName" && obj is Media.Animation.Timeline) { ctx.Targets.Add(new KeyValuePair<Media.Animation.Timeline, XAttribute>((Media.Animation.Timeline)obj, a)); continue; }
                    var m = FindMember(ctx, a, obj, e, a.Name);
                    if (m.Event != null) { Join(ctx, a, obj, m.Event, a.Value); continue; }
                    var value = Value(ctx, e, a, a.Value, m);
                    if (setter != null && m.Name == "Value" && value is string && setter.Property != null) value = ConvertString(ctx, a, (string)value, setter.Property.PropertyType);
                    Assign(ctx, a, obj, m, value);
                }
                var template = obj as FrameworkTemplate;
                if (template != null) { MakeFactory(ctx, template, e); return; }
                foreach (var node in e.Nodes())
                {
                    var c = node as XElement;
                    if (c != null && c.Name.LocalName.Contains(".")) { PropertyElement(ctx, obj, e, c); continue; }
                    if (c != null) { AddContent(ctx, c, obj, c, Build(ctx, c)); continue; }
                    var t = node as XText;
                    if (t != null && !string.IsNullOrWhiteSpace(t.Value)) AddContent(ctx, t, obj, null, Text(t));
                }
            }
            finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
        }

        // Text content: whitespace runs become one space, dropped at the start and end of the element's content.
        static string Text(XText t)
        {
            var s = System.Text.RegularExpressions.Regex.Replace(t.Value, @"\s+", " ");
            if (t.PreviousNode == null) s = s.TrimStart();
            if (t.NextNode == null) s = s.TrimEnd();
            return s;
        }

        // Content: into a dictionary (by key), a list, or the type's content property.
        static void AddContent(Context ctx, XObject at, object obj, XElement item, object value)
        {
            if (obj is IDictionary || obj is IList) { AddItem(ctx, at, obj, item, value); return; }
            var m = ContentMember(obj.GetType());
            if (m == null) throw Error(ctx, at, obj.GetType().Name + " takes no content");
            var current = Get(obj, m);
            if ((current is IList || current is IDictionary) && !(m.CanSet && value != null && m.Type.IsInstanceOfType(value) && !(current is IList && ((IList)current).Count > 0)))
                AddItem(ctx, at, current, item, value);
            else Assign(ctx, at, obj, m, value);
        }

        static void AddItem(Context ctx, XObject at, object collection, XElement item, object value)
        {
            var dict = collection as IDictionary;
            if (dict != null) { dict[Key(ctx, item, value)] = value; return; }
            var itemType = collection.GetType().GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>)).Select(i => i.GetGenericArguments()[0]).FirstOrDefault() ?? typeof(object);
            var s = value as string;
            if (s != null && typeof(Documents.Inline).IsAssignableFrom(itemType)) value = new Documents.Run { Text = s };
            else if (s != null) value = ConvertString(ctx, at, s, itemType);
            if (value != null && !itemType.IsInstanceOfType(value)) throw Error(ctx, at, "a " + value.GetType().Name + " cannot go into a " + collection.GetType().Name);
            try { ((IList)collection).Add(value); }
            catch (Exception ex) when (!(ex is XamlParseException)) { throw Error(ctx, at, "adding to " + collection.GetType().Name + " failed: " + ex.Message, ex); }
        }

        // x:Key, else x:Name, else a style's TargetType.
        static object Key(Context ctx, XElement item, object value)
        {
            var key = item == null ? null : item.Attribute(XName.Get("Key", XamlNamespaces.Xaml)) ?? item.Attribute(XName.Get("Name", XamlNamespaces.Xaml));
            if (key != null) return key.Value.StartsWith("{") ? Extension(ctx, item, key, key.Value, null) : key.Value;
            var style = value as Style;
            if (style != null && style.TargetType != null) return style.TargetType;
            throw Error(ctx, (XObject)item ?? new XText(""), "a resource needs an x:Key");
        }

        // <Type.Property> inside an element: one value, or items for the collection the property holds.
        static void PropertyElement(Context ctx, object obj, XElement e, XElement p)
        {
            var m = FindMember(ctx, p, obj, e, p.Name);
            var nodes = p.Nodes().Where(n => n is XElement || n is XText && !string.IsNullOrWhiteSpace(((XText)n).Value)).ToList();
            object current = null;
            foreach (var node in nodes)
            {
                var c = node as XElement;
                var value = c != null ? Build(ctx, c) : ((XText)node).Value.Trim();
                if (nodes.Count == 1 && m.CanSet && (value == null || value is string || m.Type.IsInstanceOfType(value)))
                {
                    Assign(ctx, p, obj, m, value);
                    return;
                }
                if (current == null) current = Get(obj, m);
                if (current == null && m.CanSet && (typeof(IList).IsAssignableFrom(m.Type) || typeof(IDictionary).IsAssignableFrom(m.Type)) && m.Type.GetConstructor(Type.EmptyTypes) != null)
                {
                    current = Activator.CreateInstance(m.Type);
                    Assign(ctx, p, obj, m, current);
                }
                if (!(current is IList || current is IDictionary)) throw Error(ctx, p, "'" + m.Name + "' takes one value");
                AddItem(ctx, node, current, c, value); // at once: later resources may refer to earlier ones
            }
        }

        // A template keeps its content's XML; each Build parses it again into fresh elements with their own name scope.
        static void MakeFactory(Context ctx, FrameworkTemplate template, XElement e)
        {
            var content = e.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains("."));
            if (content == null) return;
            var outer = new List<object>(ctx.Outer);
            outer.AddRange(ctx.Stack);
            string file = ctx.File;
            var asm = ctx.Assembly;
            var component = ctx.Component;
            template.Factory = () =>
            {
                var t = new Context { File = file, Assembly = asm, Component = component, TemplatedParent = _templatedParent, Outer = outer };
                var root = Build(t, content) as FrameworkElement;
                if (root == null) throw Error(t, content, "a template's content must be a FrameworkElement");
                root.OwnNameScope = t.Names;
                Finish(t);
                return root;
            };
        }

        // ----- members -----

        static Member FindMember(Context ctx, XObject at, object obj, XElement e, XName xname)
        {
            var type = obj.GetType();
            var name = xname.LocalName;
            int dot = name.IndexOf('.');
            Type owner = type;
            if (dot >= 0)
            {
                owner = FindType(ctx.Assembly, XName.Get(name.Substring(0, dot), xname.NamespaceName.Length > 0 ? xname.NamespaceName : e.GetDefaultNamespace().NamespaceName));
                if (owner == null) throw Error(ctx, at, "unknown type '" + name.Substring(0, dot) + "'");
                name = name.Substring(dot + 1);
            }
            var m = new Member { Name = name };
            if (owner.IsAssignableFrom(type))
            {
                m.Event = type.GetEvent(name);
                if (m.Event != null) return m;
                for (var t = type; t != null && m.Property == null; t = t.BaseType)
                    m.Property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (m.Property != null && m.Property.GetIndexParameters().Length > 0) m.Property = null;
                m.Dp = Dp(type, name);
            }
            else
            {
                m.AttachedSet = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static);
                m.AttachedGet = owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static);
                m.Dp = Dp(owner, name);
                if (m.AttachedSet != null && m.AttachedSet.GetParameters().Length != 2) m.AttachedSet = null;
                if (m.AttachedGet != null && m.AttachedGet.GetParameters().Length != 1) m.AttachedGet = null;
            }
            m.Type = m.Property != null ? m.Property.PropertyType : m.AttachedSet != null ? m.AttachedSet.GetParameters()[1].ParameterType
                   : m.AttachedGet != null ? m.AttachedGet.ReturnType : m.Dp != null ? m.Dp.PropertyType : null;
            if (m.Type == null) throw Error(ctx, at, "'" + xname.LocalName + "' is not a property or event of " + type.FullName);
            return m;
        }

        static DependencyProperty Dp(Type type, string name)
        {
            var dp = DependencyProperty.FromName(type, name);
            if (dp != null) return dp;
            var f = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return f == null ? null : f.GetValue(null) as DependencyProperty;
        }

        static Member ContentMember(Type type)
        {
            var attr = (ContentPropertyAttribute)type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).FirstOrDefault();
            foreach (var n in attr != null ? new[] { attr.Name } : ContentNames)
            {
                PropertyInfo p = null;
                for (var t = type; t != null && p == null; t = t.BaseType) p = t.GetProperty(n, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                var dp = Dp(type, n);
                if (p != null || dp != null) return new Member { Name = n, Property = p, Dp = dp, Type = p != null ? p.PropertyType : dp.PropertyType };
            }
            return null;
        }

        static object Get(object obj, Member m)
        {
            if (m.Property != null && m.Property.GetGetMethod() != null) return m.Property.GetValue(obj, null);
            if (m.AttachedGet != null) return m.AttachedGet.Invoke(null, new[] { obj });
            var d = obj as DependencyObject;
            return m.Dp != null && d != null ? d.GetValue(m.Dp) : null;
        }

        static void Assign(Context ctx, XObject at, object obj, Member m, object value)
        {
            if (value == Skip) return;
            var binding = value as Binding;
            if (binding != null && !typeof(Binding).IsAssignableFrom(m.Type)) value = new BindingExpression(binding);
            var d = obj as DependencyObject;
            if (value is Expression)
            {
                if (m.Dp == null || d == null) throw Error(ctx, at, "'" + m.Name + "' is not a dependency property and cannot be bound");
                d.SetValue(m.Dp, value);
                ctx.Bound.Add(d);
                return;
            }
            if (value is string) value = ConvertString(ctx, at, (string)value, m.Type);
            else if (value != null && !m.Type.IsInstanceOfType(value)) value = TypeConverterHelper.ConvertTo(value, m.Type);
            try
            {
                if (m.Property != null && m.Property.GetSetMethod() != null) m.Property.SetValue(obj, value, null);
                else if (m.AttachedSet != null) m.AttachedSet.Invoke(null, new[] { obj, value });
                else if (m.Dp != null && d != null) d.SetValue(m.Dp, value);
                else throw Error(ctx, at, "'" + m.Name + "' of " + obj.GetType().Name + " cannot be set");
            }
            catch (TargetInvocationException ex) { throw Error(ctx, at, "setting '" + m.Name + "' failed: " + ex.InnerException.Message, ex.InnerException); }
            catch (ArgumentException ex) { throw Error(ctx, at, "setting '" + m.Name + "' failed: " + ex.Message, ex); }
        }

        // An event handler: the component's method of that name whose signature fits the event.
        static void Join(Context ctx, XObject at, object obj, EventInfo ev, string method)
        {
            for (var t = ctx.Component == null ? null : ctx.Component.GetType(); t != null; t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name != method) continue;
                    var handler = Delegate.CreateDelegate(ev.EventHandlerType, ctx.Component, mi, false);
                    if (handler != null) { ev.AddEventHandler(obj, handler); return; }
                }
            throw Error(ctx, at, "no method '" + method + "' fitting event " + ev.Name + " on " + (ctx.Component == null ? "(no component)" : ctx.Component.GetType().FullName));
        }

        static DependencyProperty SetterProperty(Context ctx, XElement e, string name)
        {
            int dot = name.LastIndexOf('.');
            if (dot >= 0) return ResolveProperty(TypeName(ctx, e, name.Substring(0, dot)), name);
            var style = ctx.Stack.OfType<Style>().LastOrDefault();
            return style == null || style.TargetType == null ? null : ResolveProperty(style.TargetType, name);
        }

        // ----- values -----

        static object Value(Context ctx, XElement e, XObject at, string text, Member m)
        {
            if (text.StartsWith("{}")) return text.Substring(2);
            return text.StartsWith("{") ? Extension(ctx, e, at, text, m) : text;
        }

        static object ConvertString(Context ctx, XObject at, string s, Type type)
        {
            if (type == typeof(object) || type == typeof(string)) return s;
            var e = at as XElement ?? at.Parent;
            if (type == typeof(Type)) return TypeName(ctx, e, s);
            object v;
            try { v = TypeConverterHelper.ConvertTo(s, type); }
            catch (Exception ex) { throw Error(ctx, at, "'" + s + "' is not a valid " + type.Name, ex); }
            if (v != null && !(Nullable.GetUnderlyingType(type) ?? type).IsInstanceOfType(v)) throw Error(ctx, at, "cannot convert '" + s + "' to " + type.FullName);
            return v;
        }

        // {Name positional, Key=Value, ...}
        static object Extension(Context ctx, XElement e, XObject at, string text, Member m)
        {
            var body = text.Trim();
            if (!body.EndsWith("}")) throw Error(ctx, at, "unclosed markup extension " + text);
            body = body.Substring(1, body.Length - 2).Trim();
            int sp = body.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
            var name = sp < 0 ? body : body.Substring(0, sp);
            var args = Split(sp < 0 ? "" : body.Substring(sp + 1));
            var first = args.Count > 0 ? Unquote(args[0]) : null;
            int colon = name.IndexOf(':');
            if (colon >= 0 && e.GetNamespaceOfPrefix(name.Substring(0, colon)) == XamlNamespaces.Xaml) name = "x:" + name.Substring(colon + 1);
            switch (name)
            {
                case "x:Null":
                    return null;
                case "x:Type":
                    return TypeName(ctx, e, first);
                case "x:Static":
                    {
                        int dot = first.LastIndexOf('.');
                        var type = TypeName(ctx, e, first.Substring(0, dot));
                        var member = first.Substring(dot + 1);
                        var f = type.GetField(member, BindingFlags.Public | BindingFlags.Static);
                        if (f != null) return f.GetValue(null);
                        var p = type.GetProperty(member, BindingFlags.Public | BindingFlags.Static);
                        if (p != null) return p.GetValue(null, null);
                        throw Error(ctx, at, "no static member " + first);
                    }
                case "StaticResource":
                    return Resource(ctx, at, first);
                case "RelativeSource":
                    // Only a positional mode name is read here, such as {RelativeSource Self};
                    // Silverlight 5 also accepts named arguments such as Mode, AncestorType and
                    // AncestorLevel.
                    return new RelativeSource((RelativeSourceMode)Enum.Parse(typeof(RelativeSourceMode), first, true));
                case "TemplateBinding":
                    {
                        var parent = ctx.TemplatedParent;
                        if (parent == null) return Skip;
                        var dp = ResolveProperty(parent.GetType(), first);
                        if (dp == null) throw Error(ctx, at, "TemplateBinding: " + parent.GetType().Name + " has no property " + first);
                        return new TemplateBindingExpression(parent, dp);
                    }
                case "Binding":
                    {
                        var b = new Binding();
                        foreach (var arg in args)
                        {
                            int eq = EqualsAt(arg);
                            if (eq < 0) { b.Path = new PropertyPath(Unquote(arg)); continue; }
                            var key = arg.Substring(0, eq).Trim();
                            var raw = arg.Substring(eq + 1).Trim();
                            var prop = typeof(Binding).GetProperty(key);
                            if (prop == null) throw Error(ctx, at, "Binding has no property " + key);
                            object v = raw.StartsWith("{") && !raw.StartsWith("{}") ? Extension(ctx, e, at, raw, null) : Unquote(raw.StartsWith("{}") ? raw.Substring(2) : raw);
                            if (v is string) v = ConvertString(ctx, at, (string)v, prop.PropertyType);
                            prop.SetValue(b, v, null);
                        }
                        return b;
                    }
            }
            throw Error(ctx, at, "unknown markup extension {" + name + "}");
        }

        // Splits on the commas outside braces and quotes; backslash escapes the next character.
        static List<string> Split(string s)
        {
            var parts = new List<string>();
            var cur = new System.Text.StringBuilder();
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length) { cur.Append(s[++i]); continue; }
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '{') depth++;
                else if (!quoted && c == '}') depth--;
                else if (!quoted && depth == 0 && c == ',') { parts.Add(cur.ToString().Trim()); cur.Clear(); continue; }
                cur.Append(c);
            }
            if (cur.ToString().Trim().Length > 0) parts.Add(cur.ToString().Trim());
            return parts;
        }

        static int EqualsAt(string arg)
        {
            int eq = arg.IndexOf('='), brace = arg.IndexOf('{'), quote = arg.IndexOf('\'');
            return eq < 0 || (brace >= 0 && brace < eq) || (quote >= 0 && quote < eq) ? -1 : eq;
        }

        static string Unquote(string s)
        {
            s = s.Trim();
            return s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'' ? s.Substring(1, s.Length - 2) : s;
        }

        // StaticResource: the objects being built, those around a template's definition, the templated parent's tree, the application.
        static object Resource(Context ctx, XObject at, string key)
        {
            object v;
            for (int i = ctx.Stack.Count - 1; i >= 0; i--) if (TryResource(ctx.Stack[i], key, out v)) return v;
            for (int i = ctx.Outer.Count - 1; i >= 0; i--) if (TryResource(ctx.Outer[i], key, out v)) return v;
            var fe = ctx.TemplatedParent as FrameworkElement;
            if (fe != null && (v = fe.FindResource(key)) != null) return v;
            var app = Application.Current;
            if (app != null && app.Resources.Contains(key)) return app.Resources[key];
            throw Error(ctx, at, "StaticResource '" + key + "' not found");
        }

        static bool TryResource(object o, string key, out object value)
        {
            var fe = o as FrameworkElement;
            var rd = o as ResourceDictionary ?? (fe != null && fe.HasResources ? fe.Resources : null) ?? (o is Application ? ((Application)o).Resources : null);
            value = rd != null && rd.Contains(key) ? rd[key] : null;
            return rd != null && rd.Contains(key);
        }

        // ----- types -----

        // "prefix:Name" or "Name" (the default xmlns) as the element e sees it.
        static Type TypeName(Context ctx, XElement e, string name)
        {
            name = name.Trim();
            int colon = name.IndexOf(':');
            var ns = colon < 0 ? e.GetDefaultNamespace() : e.GetNamespaceOfPrefix(name.Substring(0, colon));
            var type = ns == null ? null : FindType(ctx.Assembly, XName.Get(name.Substring(colon + 1), ns.NamespaceName));
            if (type == null) throw Error(ctx, e, "unknown type '" + name + "'");
            return type;
        }

        // The type an element names: its xmlns's CLR namespaces, in the XAML's own assembly first, then every loaded
        // assembly, then (once) every assembly beside the program.
        static Type FindType(Assembly preferred, XName name)
        {
            var key = (preferred == null ? "" : preferred.FullName) + "|" + name.NamespaceName + "|" + name.LocalName;
            lock (_types)
            {
                Type type;
                if (_types.TryGetValue(key, out type)) return type;
                for (int pass = 0; pass < 2 && type == null; pass++)
                {
                    if (pass == 1 && !LoadBaseDirectory()) break;
                    foreach (var ns in XamlNamespaces.ClrNamespaces(name.NamespaceName))
                    {
                        var full = ns + "." + name.LocalName;
                        type = preferred == null ? null : preferred.GetType(full);
                        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                            if (type == null && !a.IsDynamic) type = a.GetType(full);
                        if (type != null) break;
                    }
                }
                if (type != null) _types[key] = type;
                return type;
            }
        }

        static bool LoadBaseDirectory()
        {
            if (_loadedBaseDirectory) return false;
            _loadedBaseDirectory = true;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    var n = AssemblyName.GetAssemblyName(file);
                    if (!loaded.Contains(n.Name)) Assembly.Load(n);
                }
                catch (Exception) { }
            }
            return true;
        }
    }

    // {TemplateBinding Property}: the templated parent's value of the property, kept up to date (one way).
    internal sealed class TemplateBindingExpression : Expression
    {
        readonly DependencyObject _source;
        readonly DependencyProperty _sourceProperty;
        DependencyObject _target;
        DependencyProperty _dp;

        internal TemplateBindingExpression(DependencyObject source, DependencyProperty sourceProperty) { _source = source; _sourceProperty = sourceProperty; }

        internal override void Attach(DependencyObject target, DependencyProperty dp)
        {
            _target = target;
            _dp = dp;
            _source.InternalPropertyChanged += OnSourceChanged;
            Refresh();
        }

        internal override void Detach()
        {
            _source.InternalPropertyChanged -= OnSourceChanged;
            _target = null;
        }

        void OnSourceChanged(DependencyPropertyChangedEventArgs e) { if (e.Property == _sourceProperty) Refresh(); }

        internal override void Refresh()
        {
            if (_target != null) _target.SetValueFromExpression(_dp, TypeConverterHelper.ConvertTo(_source.GetValue(_sourceProperty), _dp.PropertyType));
        }
    }

    internal static class TypeConverterHelper
    {
        // Converts a value (often a string from XAML) to the target type.
        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || type == null || type == typeof(object) || type.IsInstanceOfType(value)) return value;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            var s = value as string;
            if (s != null)
            {
                var ci = CultureInfo.InvariantCulture;
                if (t.IsEnum) return Enum.Parse(t, s.Trim(), true);
                if (t == typeof(double)) return s.Trim() == "Auto" ? double.NaN : double.Parse(s, ci);
                if (t == typeof(bool)) return bool.Parse(s);
                if (t == typeof(string)) return s;
                if (t == typeof(Media.Color)) return Media.Color.Parse(s);
                if (t == typeof(Media.Brush) || t == typeof(Media.SolidColorBrush)) return new Media.SolidColorBrush(Media.Color.Parse(s));
                if (t == typeof(Media.FontFamily)) return new Media.FontFamily(s);
                if (t == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
                if (t == typeof(PropertyPath)) return new PropertyPath(s);
                if (t == typeof(Thickness) || t == typeof(CornerRadius) || t == typeof(Point) || t == typeof(Size) || t == typeof(Rect))
                {
                    var n = Array.ConvertAll(s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries), x => double.Parse(x, ci));
                    if (t == typeof(Thickness)) return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
                    if (t == typeof(CornerRadius)) return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]);
                    if (t == typeof(Point)) return new Point(n[0], n[1]);
                    if (t == typeof(Size)) return new Size(n[0], n[1]);
                    return new Rect(n[0], n[1], n[2], n[3]);
                }
                if (t == typeof(FontWeight)) return typeof(FontWeights).GetProperty(s.Trim()).GetValue(null);
                if (t == typeof(FontStyle)) return typeof(FontStyles).GetProperty(s.Trim()).GetValue(null);
                if (t == typeof(Input.Cursor)) return typeof(Input.Cursors).GetProperty(s.Trim()).GetValue(null);
                if (t == typeof(TextDecorationCollection)) return s.Trim() == "Underline" ? TextDecorations.Underline : null;
                if (t == typeof(GridLength))
                {
                    s = s.Trim();
                    if (s == "Auto") return GridLength.Auto;
                    if (s.EndsWith("*")) return new GridLength(s.Length == 1 ? 1 : double.Parse(s.TrimEnd('*'), ci), GridUnitType.Star);
                    return new GridLength(double.Parse(s, ci));
                }
                // Only a time span string converts here; Silverlight's XAML also accepts Automatic
                // and Forever as a Duration.
                if (t == typeof(Duration)) return new Duration(TimeSpan.Parse(s, ci));
                if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, ci);
                if (t == typeof(Media.ImageSource)) return new Media.Imaging.BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
                if (t == typeof(object)) return s;
            }
            if (t == typeof(string)) return Convert.ToString(value, CultureInfo.CurrentCulture);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t) && !t.IsEnum) return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            if (t.IsEnum && value is int) return Enum.ToObject(t, value);
            return value;
        }
    }
}
