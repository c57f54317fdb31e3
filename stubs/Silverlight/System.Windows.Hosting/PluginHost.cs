// Plays the Silverlight browser plug-in: creates the application, raises Startup, shows the RootVisual, then runs the
// commands of DESIGN.md ("The start") against the element tree, pumping the dispatcher until idle after each.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace System.Windows.Hosting
{
    public sealed class PluginHost
    {
        PluginHost() { }

        public Application App { get; private set; }
        public bool HasQuit { get; private set; }
        // Errors the program did not handle, as the plug-in would report them.
        public List<Exception> Errors { get; private set; }

        public static PluginHost Start(Func<Application> createApp, params string[] args)
        {
            Dispatcher.Reset();
            FocusManager.Reset();
            Popup.Open.Clear();
            HtmlPage.Reset();
            Dialogs.Clear();
            UIElement.Captured = null;
            IO.IsolatedStorage.IsolatedStorageSettings.Reset();
            Application.Current = null;
            // the user's documents folder exists on a desktop
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            var host = new PluginHost { Errors = new List<Exception>() };
            Dispatcher.ExceptionHandler = host.Handle;
            Dispatcher.Idle = host.Layout;
            var app = createApp();
            host.App = app;
            // The running and install flags come only from the command-line switches. For example,
            // --out-of-browser alone gives an installed, out-of-browser, non-elevated application
            // with a new MainWindow.
            bool oob = args.Contains("--out-of-browser");
            app.IsRunningOutOfBrowser = oob;
            app.HasElevatedPermissions = oob && args.Contains("--elevated");
            app.InstallState = oob || args.Contains("--installed") ? InstallState.Installed : InstallState.NotInstalled;
            if (oob) app.MainWindow = new Window();
            // Startup always gets empty InitParams, whereas the plug-in passes the initParams set
            // on its host page.
            host.Guard(() => app.RaiseStartup(new StartupEventArgs { InitParams = new Dictionary<string, string>() }));
            host.Pump();
            return host;
        }

        // The start: runs the commands read from standard input until quit or end of input.
        public static int Run(Func<Application> createApp, string[] args)
        {
            var host = Start(createApp, args);
            string line;
            while (!host.HasQuit && (line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                try
                {
                    var output = host.Execute(line);
                    if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                }
                foreach (var e in host.Errors) Console.WriteLine("unhandled: " + e);
                host.Errors.Clear();
            }
            if (!host.HasQuit) host.Quit();
            return 0;
        }

        bool Handle(Exception ex)
        {
            if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            if (App != null && App.RaiseUnhandledException(ex)) return true;
            Errors.Add(ex);
            return true;
        }

        void Guard(Action a)
        {
            try { a(); }
            catch (Exception ex) { Handle(ex); }
        }

        void Layout()
        {
            if (App != null && App.RootVisual != null) Application.LayoutRoot(App.RootVisual);
        }

        public void Pump()
        {
            Layout();
            Dispatcher.Current.PumpUntilIdle(); // lays the tree out again after each pass that did work
        }

        // Runs one command line; returns what it prints.
        public string Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3);
            var cmd = parts[0];
            string arg1 = parts.Length > 1 ? parts[1] : null, rest = parts.Length > 2 ? parts[2] : "";
            string path = parts.Length > 1 ? line.Trim().Substring(cmd.Length).Trim() : null; // the rest of the line: a PATH that may hold spaces
            string result = null;
            switch (cmd)
            {
                case "click": { var e = Find(path); Guard(() => Click(e)); break; }
                case "rightclick": { var e = Find(path); Guard(() => RightClick(e)); break; }
                case "text": { var e = Find(arg1); Guard(() => Text(e, rest)); break; }
                case "key": { var e = Find(arg1); Guard(() => Key(e, rest)); break; }
                case "select": { var e = Find(arg1); Guard(() => Select(e, int.Parse(rest, CultureInfo.InvariantCulture))); break; }
                case "check": { var e = Find(arg1); Guard(() => Check(e, bool.Parse(rest))); break; }
                case "answer": Dialogs.Answer(arg1, rest); break;
                case "dump": Pump(); result = Dump(arg1 == null ? null : Find(arg1)); break;
                case "wait": Dispatcher.Current.Pump(int.Parse(arg1, CultureInfo.InvariantCulture)); break;
                case "quit": Quit(); break;
                default: throw new ArgumentException("unknown command " + cmd);
            }
            Pump();
            // what the user was shown meanwhile (messages, pages and folders opened), a line each, before the result
            result = string.Join(Environment.NewLine, Dialogs.Seen.Concat(new[] { result }).Where(l => !string.IsNullOrEmpty(l)));
            Dialogs.Seen.Clear();
            return result;
        }

        // ----- finding elements -----
        IEnumerable<UIElement> Roots()
        {
            if (App != null && App.RootVisual != null) yield return App.RootVisual;
            foreach (var p in Popup.Open.ToArray()) if (p.Child != null && !p.IsLive) yield return p.Child;
        }

        static IEnumerable<UIElement> Descendants(UIElement root)
        {
            var queue = new Queue<UIElement>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var e = queue.Dequeue();
                yield return e;
                var popup = e as Popup;
                if (popup != null && !popup.IsOpen) continue;
                foreach (var c in e.VisualChildren) queue.Enqueue(c);
            }
        }

        // PATH: x:Names joined by '/'; NAME#N takes the N-th (from 0) element of that name. A step that names no element
        // takes one whose text is that step as dump shows it (a menu item's header, a button's content).
        public UIElement Find(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("no path");
            IEnumerable<UIElement> scope = Roots().ToList();
            UIElement found = null;
            foreach (var seg in path.Split('/'))
            {
                var name = seg;
                int index = 0;
                int hash = seg.LastIndexOf('#');
                if (hash > 0) { name = seg.Substring(0, hash); index = int.Parse(seg.Substring(hash + 1), CultureInfo.InvariantCulture); }
                var elements = scope.SelectMany(Descendants).Distinct().OfType<FrameworkElement>().ToList();
                found = elements.Where(fe => fe.Name == name).Skip(index).FirstOrDefault()
                    ?? elements.Where(fe => TextOf(fe) == name).Skip(index).FirstOrDefault();
                if (found == null) throw new ArgumentException("not found: " + seg + " in " + path);
                scope = new[] { found };
            }
            return found;
        }

        // ----- input -----
        static Point Center(UIElement e)
        {
            var o = e.RootOffset();
            return new Point(o.X + e.RenderSize.Width / 2, o.Y + e.RenderSize.Height / 2);
        }

        public void Click(UIElement e)
        {
            var c = e as Control;
            if (c != null && c.IsTabStop) c.Focus();
            var p = Center(e);
            // The events go straight to the given element at its centre, with no hit testing. An
            // element lying over it does not take them, unlike real input, which reaches the
            // topmost element under the pointer.
            e.RaiseMouseEnter(new MouseEventArgs(p));
            e.RaiseMouseLeftButtonDown(new MouseButtonEventArgs(p) { ClickCount = 1 });
            Dispatcher.Current.PumpUntilIdle();
            e.RaiseMouseLeftButtonUp(new MouseButtonEventArgs(p) { ClickCount = 1 });
            e.RaiseMouseLeave(new MouseEventArgs(p));
        }

        public void RightClick(UIElement e)
        {
            // Only MouseRightButtonUp is raised. Silverlight raises MouseRightButtonDown first, so
            // a handler on that event sees nothing here.
            e.RaiseMouseRightButtonUp(new MouseButtonEventArgs(Center(e)));
        }

        // Presses the left button at `from`, moves to `to` and releases there (points relative to the element).
        public void Drag(UIElement e, Point from, Point to)
        {
            var o = e.RootOffset();
            Point a = new Point(o.X + from.X, o.Y + from.Y), b = new Point(o.X + to.X, o.Y + to.Y);
            e.RaiseMouseEnter(new MouseEventArgs(a));
            e.RaiseMouseMove(new MouseEventArgs(a));
            e.RaiseMouseLeftButtonDown(new MouseButtonEventArgs(a) { ClickCount = 1 });
            Dispatcher.Current.PumpUntilIdle();
            (UIElement.Captured ?? e).RaiseMouseMove(new MouseEventArgs(new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2)));
            (UIElement.Captured ?? e).RaiseMouseMove(new MouseEventArgs(b));
            (UIElement.Captured ?? e).RaiseMouseLeftButtonUp(new MouseButtonEventArgs(b) { ClickCount = 1 });
        }

        public void Text(UIElement e, string value)
        {
            var c = e as Control;
            if (c != null) c.Focus();
            var tb = e as TextBox;
            if (tb != null) { tb.SelectAll(); tb.Type(value); }
            else
            {
                var type = e.GetType().GetMethod("Type", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
                var prop = e.GetType().GetProperty("Text") ?? e.GetType().GetProperty("Password");
                if (type != null) type.Invoke(e, new object[] { value });
                else if (prop != null) prop.SetValue(e, value, null);
                else throw new ArgumentException(e.GetType().Name + " takes no text");
            }
            // Only the last character plays KeyDown and KeyUp, and it is not typed a second time.
            // Real typing raises such a pair for every character.
            if (value.Length > 0) KeyPress(e, value.Substring(value.Length - 1), false);
        }

        public void Key(UIElement e, string key)
        {
            var c = e as Control;
            if (c != null && FocusManager.GetFocusedElement() != c) c.Focus();
            KeyPress(e, key, true);
        }

        // Plays KeyDown, the character typed (into a text box) and KeyUp; KEY may carry Ctrl+/Shift+/Alt+.
        void KeyPress(UIElement e, string key, bool type)
        {
            var mods = ModifierKeys.None;
            while (key.Length > 1 && key.Contains("+"))
            {
                int plus = key.IndexOf('+');
                var m = key.Substring(0, plus);
                if (m == "Ctrl") mods |= ModifierKeys.Control;
                else if (m == "Shift") mods |= ModifierKeys.Shift;
                else if (m == "Alt") mods |= ModifierKeys.Alt;
                else break;
                key = key.Substring(plus + 1);
            }
            int platform;
            var k = ParseKey(key, out platform);
            Keyboard.Modifiers = mods;
            try
            {
                var down = new KeyEventArgs(k) { PlatformKeyCode = platform };
                e.RaiseKeyDown(down);
                var tb = e as TextBox;
                if (type && tb != null && !down.Handled && mods == ModifierKeys.None && key.Length == 1) tb.Type(key);
                e.RaiseKeyUp(new KeyEventArgs(k) { PlatformKeyCode = platform });
            }
            finally { Keyboard.Modifiers = ModifierKeys.None; }
        }

        static Input.Key ParseKey(string key, out int platform)
        {
            platform = 0;
            Input.Key k;
            if (key.Length == 1)
            {
                char ch = char.ToUpperInvariant(key[0]);
                if (ch >= 'A' && ch <= 'Z') { platform = ch; return Input.Key.A + (ch - 'A'); }
                if (ch >= '0' && ch <= '9') { platform = ch; return Input.Key.D0 + (ch - '0'); }
                if (ch == ' ') { platform = 32; return Input.Key.Space; }
                switch (ch) { case ',': platform = 188; break; case '.': platform = 190; break; case ';': platform = 186; break; case '-': platform = 189; break; }
                return Input.Key.Unknown;
            }
            if (Enum.TryParse(key, true, out k)) return k;
            throw new ArgumentException("unknown key " + key);
        }

        public void Select(UIElement e, int index)
        {
            var s = e as Selector;
            if (s == null)
            {
                var prop = e.GetType().GetProperty("SelectedIndex");
                if (prop == null) throw new ArgumentException(e.GetType().Name + " has no selection");
                prop.SetValue(e, index, null);
                return;
            }
            var container = s.ItemContainerGenerator.ContainerFromIndex(index) as UIElement;
            if (container != null) Click(container);
            if (s.SelectedIndex != index) s.SelectedIndex = index;
        }

        public void Check(UIElement e, bool value)
        {
            var t = e as ToggleButton;
            if (t == null) throw new ArgumentException(e.GetType().Name + " cannot be checked");
            if (t.IsChecked != value) Click(t);
            if (t.IsChecked != value) t.IsChecked = value;
        }

        public bool Quit()
        {
            var w = App.MainWindow;
            if (App.IsRunningOutOfBrowser && w != null)
            {
                Guard(w.Close);
                Pump();
                if (!w.IsClosed) return false;
            }
            Guard(App.RaiseExit);
            HasQuit = true;
            return true;
        }

        // ----- dump -----
        public string Dump(UIElement start)
        {
            var sb = new StringBuilder();
            if (start != null) Dump(start, 0, sb);
            else
            {
                foreach (var r in Roots()) Dump(r, 0, sb);
            }
            return sb.ToString().TrimEnd();
        }

        static void Dump(UIElement e, int depth, StringBuilder sb)
        {
            sb.Append(' ', depth * 2).Append(e.GetType().Name);
            var fe = e as FrameworkElement;
            if (fe != null && !string.IsNullOrEmpty(fe.Name)) sb.Append(" #").Append(fe.Name);
            var text = TextOf(e);
            if (text != null) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            var toggle = e as ToggleButton;
            if (toggle != null) sb.Append(toggle.IsChecked == true ? " [checked]" : " [unchecked]");
            var popup = e as Popup;
            if (e.Visibility == Visibility.Collapsed) { sb.Append(" [collapsed]").AppendLine(); return; }
            if (popup != null && !popup.IsOpen) { sb.Append(" [closed]").AppendLine(); return; }
            sb.AppendLine();
            foreach (var c in e.VisualChildren) Dump(c, depth + 1, sb);
        }

        static string TextOf(UIElement e)
        {
            var tb = e as TextBlock;
            if (tb != null) return tb.Text;
            var box = e as TextBox;
            if (box != null) return box.Text;
            var cc = e as ContentControl;
            if (cc != null && cc.Content is string) return (string)cc.Content;
            var prop = e.GetType().GetProperty("Text", BindingFlags.Public | BindingFlags.Instance);
            if (prop != null && prop.PropertyType == typeof(string) && prop.GetIndexParameters().Length == 0)
            {
                try { return (string)prop.GetValue(e, null); } catch (Exception) { return null; }
            }
            var header = e.GetType().GetProperty("Header", BindingFlags.Public | BindingFlags.Instance);
            return header != null ? header.GetValue(e, null) as string : null;
        }
    }
}
