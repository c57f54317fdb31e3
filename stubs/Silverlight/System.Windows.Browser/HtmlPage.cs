// Stand-in for Silverlight 5's browser bridge (System.Windows.Browser): a plain DOM, no script engine; navigations are told to the host.
// The DOM holds elements with attributes, styles, properties and children; innerHTML is parsed into and written from them.
// Eval reads property paths and runs "name={}"; other script cannot run and gives an opaque script object.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        static HtmlWindow _window = new HtmlWindow();
        static HtmlDocument _document = new HtmlDocument();
        public static HtmlWindow Window { get { return _window; } }
        public static HtmlDocument Document { get { return _document; } }
        // The <object> element of the plug-in, in the page's body.
        public static HtmlElement Plugin { get { return _document.Plugin; } }
        /// <summary>
        /// This is always true in this stub. Silverlight gives false where the plug-in has no
        /// access to the page, such as when it runs out of browser.
        /// </summary>
        public static bool IsEnabled { get { return true; } }
        internal static void Reset() { _window = new HtmlWindow(); _document = new HtmlDocument(); }
    }

    public class ScriptObject
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public virtual object GetProperty(string name) { object v; return _properties.TryGetValue(name, out v) ? v : null; }
        public object GetProperty(int index) { return GetProperty(index.ToString(CultureInfo.InvariantCulture)); }
        public virtual void SetProperty(string name, object value) { _properties[name] = value; }
        public void SetProperty(int index, object value) { SetProperty(index.ToString(CultureInfo.InvariantCulture), value); }
        /// <summary>
        /// Nothing runs and null comes back. In Silverlight this calls the script function that the
        /// object stands for.
        /// </summary>
        public virtual object InvokeSelf(params object[] args) { return null; }
    }

    // What script the stand-in cannot run gives: its members and calls give itself, nothing runs.
    internal sealed class OpaqueScriptObject : ScriptObject
    {
        public override object GetProperty(string name) { return base.GetProperty(name) ?? this; }
        public override object InvokeSelf(params object[] args) { return this; }
    }

    public class HtmlObject : ScriptObject { }

    public sealed class ScriptObjectCollection : IEnumerable<ScriptObject>
    {
        readonly List<HtmlElement> _items;
        internal ScriptObjectCollection(List<HtmlElement> items) { _items = items; }
        public int Count { get { return _items.Count; } }
        public ScriptObject this[int index] { get { return _items[index]; } }
        public IEnumerator<ScriptObject> GetEnumerator() { return _items.Cast<ScriptObject>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    // An element, or a text node (TagName "").
    public sealed class HtmlElement : HtmlObject
    {
        static readonly string[] VoidTags = { "br", "hr", "img", "input", "meta", "link", "param" };
        readonly List<HtmlElement> _children = new List<HtmlElement>();
        readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();
        readonly Dictionary<string, string> _styles = new Dictionary<string, string>();
        internal string Text; // a text node's text

        internal HtmlElement(string tagName) { TagName = tagName; }

        public string TagName { get; private set; }
        public string Id { get { return GetAttribute("id"); } set { SetAttribute("id", value); } }
        public HtmlElement Parent { get; private set; }
        public ScriptObjectCollection Children { get { return new ScriptObjectCollection(_children); } }

        public string GetAttribute(string name) { string v; return _attributes.TryGetValue(name, out v) ? v : null; }
        public void SetAttribute(string name, string value) { _attributes[name] = value; }
        public string GetStyleAttribute(string name) { string v; return _styles.TryGetValue(name, out v) ? v : null; }
        public void SetStyleAttribute(string name, string value) { _styles[name] = value; }

        public void AppendChild(HtmlElement element)
        {
            if (element.Parent != null) element.Parent.RemoveChild(element);
            _children.Add(element);
            element.Parent = this;
        }

        // Removing an element that is not a child fails, as the browser's removeChild does.
        public void RemoveChild(HtmlElement element)
        {
            if (!_children.Remove(element)) throw new InvalidOperationException("Failed to Invoke: removeChild.");
            element.Parent = null;
        }

        public override object GetProperty(string name)
        {
            switch (name)
            {
                case "innerHTML": return InnerHtml();
                case "firstChild": return _children.FirstOrDefault();
                case "parentNode": return Parent;
                case "tagName": return TagName;
                default: return base.GetProperty(name);
            }
        }

        public override void SetProperty(string name, object value)
        {
            if (name != "innerHTML") { base.SetProperty(name, value); return; }
            foreach (var c in _children.ToArray()) RemoveChild(c);
            Parse(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
        }

        string InnerHtml()
        {
            var sb = new StringBuilder();
            foreach (var c in _children) c.Write(sb);
            return sb.ToString();
        }

        void Write(StringBuilder sb)
        {
            if (TagName.Length == 0) { sb.Append(Text); return; }
            sb.Append('<').Append(TagName);
            foreach (var a in _attributes) sb.Append(' ').Append(a.Key).Append("=\"").Append(a.Value).Append('"');
            if (_styles.Count > 0) sb.Append(" style=\"").Append(string.Join(";", _styles.Select(s => s.Key + ":" + s.Value))).Append('"');
            if (VoidTags.Contains(TagName)) { sb.Append("/>"); return; }
            sb.Append('>').Append(InnerHtml()).Append("</").Append(TagName).Append('>');
        }

        // Tags, attributes and text; comments are skipped and entities kept as written.
        void Parse(string html)
        {
            var open = new Stack<HtmlElement>();
            open.Push(this);
            int i = 0;
            while (i < html.Length)
            {
                if (html[i] != '<')
                {
                    int next = html.IndexOf('<', i);
                    if (next < 0) next = html.Length;
                    open.Peek().AppendChild(new HtmlElement("") { Text = html.Substring(i, next - i) });
                    i = next;
                    continue;
                }
                int end = html.IndexOf('>', i);
                if (end < 0) end = html.Length - 1;
                var tag = html.Substring(i + 1, end - i - 1).Trim();
                i = end + 1;
                if (tag.StartsWith("!")) continue;
                if (tag.StartsWith("/"))
                {
                    var closing = tag.Substring(1).Trim().ToLowerInvariant();
                    if (open.Any(e => e != this && e.TagName == closing))
                        while (open.Pop().TagName != closing) { }
                    continue;
                }
                bool selfClosing = tag.EndsWith("/");
                var m = Regex.Match(tag.TrimEnd('/'), @"^([\w:-]+)(.*)$", RegexOptions.Singleline);
                if (!m.Success) continue;
                var element = new HtmlElement(m.Groups[1].Value.ToLowerInvariant());
                foreach (Match a in Regex.Matches(m.Groups[2].Value, @"([\w:-]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s""']+)))?"))
                {
                    var value = a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Value;
                    if (a.Groups[1].Value.ToLowerInvariant() != "style") { element.SetAttribute(a.Groups[1].Value, value); continue; }
                    foreach (var decl in value.Split(';'))
                    {
                        int colon = decl.IndexOf(':');
                        if (colon > 0) element.SetStyleAttribute(decl.Substring(0, colon).Trim(), decl.Substring(colon + 1).Trim());
                    }
                }
                open.Peek().AppendChild(element);
                if (!selfClosing && !VoidTags.Contains(element.TagName)) open.Push(element);
            }
        }
    }

    public sealed class HtmlDocument : HtmlObject
    {
        internal HtmlDocument()
        {
            DocumentElement = new HtmlElement("html");
            Body = new HtmlElement("body");
            DocumentElement.AppendChild(Body);
            // The plug-in's id is fixed here, not read from a host page.
            Plugin = new HtmlElement("object") { Id = "silverlightControl" };
            Body.AppendChild(Plugin);
        }

        internal HtmlElement Plugin;
        public HtmlElement DocumentElement { get; private set; }
        public HtmlElement Body { get; private set; }
        public HtmlElement CreateElement(string tagName) { return new HtmlElement(tagName.ToLowerInvariant()); }
    }

    public class HtmlWindow : HtmlObject
    {
        public HtmlWindow()
        {
            var screen = new ScriptObject();
            // The screen is fixed at 1024 by 768 here. In the browser these properties give the
            // size of the real screen.
            screen.SetProperty("width", 1024.0);
            screen.SetProperty("height", 768.0);
            SetProperty("screen", screen);
        }

        public void Navigate(Uri navigateToUri) { Navigate(navigateToUri, "_self"); }
        /// <summary>
        /// No page is loaded. Only a line of "navigate: ", the URI as written and the target is
        /// added to Hosting.Dialogs.Seen.
        /// </summary>
        public void Navigate(Uri navigateToUri, string target) { Hosting.Dialogs.Seen.Add("navigate: " + navigateToUri.OriginalString + " " + target); }
        /// <summary>
        /// targetFeatures is ignored and this same window comes back. Silverlight returns the
        /// window that was opened.
        /// </summary>
        public HtmlWindow Navigate(Uri navigateToUri, string target, string targetFeatures) { Navigate(navigateToUri, target); return this; }

        // "a.b.c" reads window properties; "name={}" sets a new object; anything else gives an opaque script object.
        public object Eval(string code)
        {
            var s = code.Trim().TrimEnd(';').Trim();
            var assign = Regex.Match(s, @"^([A-Za-z_$][\w$]*)\s*=\s*\{\s*\}$");
            if (assign.Success)
            {
                var o = new ScriptObject();
                SetProperty(assign.Groups[1].Value, o);
                return o;
            }
            if (!Regex.IsMatch(s, @"^[A-Za-z_$][\w$]*(\.[A-Za-z_$][\w$]*)*$")) return new OpaqueScriptObject();
            object value = this;
            foreach (var name in s.Split('.'))
            {
                var so = value as ScriptObject;
                value = so == null ? null : so.GetProperty(name);
            }
            return value;
        }
    }
}
