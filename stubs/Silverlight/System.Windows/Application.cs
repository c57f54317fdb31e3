// Stand-in for Silverlight 5's Application, Window and MessageBox. The host sets the out-of-browser,
// install and trust flags; resources are the files a part embeds; dialogs are answered from the host's queue.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Resources;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);
    public delegate void CheckAndDownloadUpdateCompletedEventHandler(object sender, CheckAndDownloadUpdateCompletedEventArgs e);

    public sealed class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; internal set; }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public sealed class CheckAndDownloadUpdateCompletedEventArgs : EventArgs
    {
        public bool UpdateAvailable { get; internal set; }
        public Exception Error { get; internal set; }
    }

    public enum InstallState { NotInstalled, Installing, Installed, InstallFailed }

    public class Application
    {
        UIElement _rootVisual;
        ResourceDictionary _resources = new ResourceDictionary();

        public Application() { Current = this; }

        public static Application Current { get; internal set; }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event EventHandler InstallStateChanged;
        public event CheckAndDownloadUpdateCompletedEventHandler CheckAndDownloadUpdateCompleted;

        public ResourceDictionary Resources { get { return _resources; } set { _resources = value; } }
        public bool IsRunningOutOfBrowser { get; internal set; }
        public bool HasElevatedPermissions { get; internal set; }
        public InstallState InstallState { get; internal set; }
        public Window MainWindow { get; internal set; }
        public SilverlightHost Host { get { return _host; } }
        readonly SilverlightHost _host = new SilverlightHost();

        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                if (_rootVisual != null) return; // Silverlight sets the root visual once
                _rootVisual = value;
                if (value != null) value.SetLive(true);
            }
        }

        public bool Install()
        {
            if (InstallState == InstallState.Installed || IsRunningOutOfBrowser) throw new InvalidOperationException("Application is already installed.");
            // The state jumps straight to Installed, with no consent prompt and no Installing
            // stage, and InstallStateChanged is raised once, later, on the dispatcher. Silverlight
            // asks the user first.
            InstallState = InstallState.Installed;
            Dispatcher.BeginInvoke(() => { if (InstallStateChanged != null) InstallStateChanged(this, EventArgs.Empty); });
            return true;
        }

        internal System.Windows.Threading.Dispatcher Dispatcher { get { return System.Windows.Threading.Dispatcher.Current; } }

        public void CheckAndDownloadUpdateAsync()
        {
            // Nothing is checked here: the completion always reports UpdateAvailable false and a
            // null Error. Silverlight compares the package against its origin.
            Dispatcher.BeginInvoke(() => { if (CheckAndDownloadUpdateCompleted != null) CheckAndDownloadUpdateCompleted(this, new CheckAndDownloadUpdateCompletedEventArgs()); });
        }

        internal void RaiseStartup(StartupEventArgs e) { if (Startup != null) Startup(this, e); }
        internal void RaiseExit() { if (Exit != null) Exit(this, EventArgs.Empty); }

        // Returns true when the program handled the exception.
        internal bool RaiseUnhandledException(Exception ex)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            if (UnhandledException != null) UnhandledException(this, e);
            return e.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator) { Markup.XamlLoader.LoadComponent(component, resourceLocator); }

        // "/Assembly;component/path", "path" (the application's assembly) or an absolute file address.
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            Assembly asm;
            string path;
            if (!ResolveResource(uriResource, out asm, out path)) return null;
            var s = asm == null ? null : asm.GetManifestResourceStream(path);
            return s == null ? null : new StreamResourceInfo(s, null);
        }

        public static StreamResourceInfo GetResourceStream(StreamResourceInfo zipPackageStreamResourceInfo, Uri uriResource)
        {
            using (var zip = new IO.Compression.ZipArchive(zipPackageStreamResourceInfo.Stream, IO.Compression.ZipArchiveMode.Read, true))
            {
                var entry = zip.GetEntry(uriResource.OriginalString.TrimStart('/'));
                if (entry == null) return null;
                var ms = new MemoryStream();
                using (var es = entry.Open()) es.CopyTo(ms);
                ms.Position = 0;
                return new StreamResourceInfo(ms, null);
            }
        }

        internal static bool ResolveResource(Uri uri, out Assembly asm, out string path)
        {
            asm = null;
            path = null;
            if (uri == null) return false;
            var s = uri.OriginalString.Replace('\\', '/');
            int c = s.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (c >= 0)
            {
                var name = s.Substring(0, c).TrimStart('/');
                path = s.Substring(c + ";component/".Length);
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if (string.Equals(a.GetName().Name, name, StringComparison.OrdinalIgnoreCase)) { asm = a; break; }
                if (asm == null) try { asm = Assembly.Load(name); } catch (Exception) { }
            }
            else
            {
                asm = Current != null ? Current.GetType().Assembly : null;
                path = s.TrimStart('/');
            }
            if (asm == null) return false;
            foreach (var n in asm.GetManifestResourceNames())
                if (string.Equals(n, path, StringComparison.OrdinalIgnoreCase)) { path = n; return true; }
            return false;
        }

        // One layout pass over a tree, at the host's window size for the root.
        internal static void LayoutRoot(UIElement root)
        {
            var size = Current != null && Current.MainWindow != null ? new Size(Current.MainWindow.Width, Current.MainWindow.Height) : new Size(1024, 768);
            bool changed = !root.IsLayoutValid; // LayoutUpdated follows only a pass that had something to lay out
            root.Measure(size);
            root.Arrange(new Rect(0, 0, size.Width, size.Height));
            foreach (var p in Controls.Primitives.Popup.Open.ToArray())
                if (p.Child != null && !p.IsLive) { p.Child.Measure(size); p.Child.Arrange(new Rect(p.HorizontalOffset, p.VerticalOffset, p.Child.DesiredSize.Width, p.Child.DesiredSize.Height)); }
            var fe = root as FrameworkElement;
            if (fe != null && changed) fe.RaiseLayoutUpdated();
            if (changed) Media.CompositionTarget.Resume();
        }
    }

    public sealed class SilverlightHost
    {
        public Content Content { get { return _content; } }
        readonly Content _content = new Content();
        /// <summary>
        /// Source is the same fixed address wherever the program was loaded from. Silverlight
        /// reports the package's real location.
        /// </summary>
        public Uri Source { get { return new Uri("http://localhost/ClientBin/HelpBurnerApplication.xap"); } }
        public Interop.Settings Settings { get { return _settings; } }
        readonly Interop.Settings _settings = new Interop.Settings();
    }

    public sealed class Content
    {
        /// <summary>
        /// With no main window, these report a fixed 1024 by 768 rather than a measured plug-in
        /// size.
        /// </summary>
        public double ActualWidth { get { var w = Application.Current == null ? null : Application.Current.MainWindow; return w == null ? 1024 : w.Width; } }
        public double ActualHeight { get { var w = Application.Current == null ? null : Application.Current.MainWindow; return w == null ? 768 : w.Height; } }
    }

    public enum WindowState { Normal, Minimized, Maximized }

    public sealed class Window : DependencyObject
    {
        public Window() { Width = 1024; Height = 768; }
        public double Width { get; set; }
        public double Height { get; set; }
        public WindowState WindowState { get; set; }
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler Closed;
        internal bool IsClosed;

        // Raises Closing; returns false when a handler cancelled it.
        public void Close()
        {
            var e = new ClosingEventArgs(true);
            if (Closing != null) Closing(this, e);
            if (e.Cancel) return;
            IsClosed = true;
            if (Closed != null) Closed(this, EventArgs.Empty);
        }
    }

    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText) { return Show(messageText, "", MessageBoxButton.OK); }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            // Nothing is shown. The result is the next queued "message" answer, parsed by enum
            // name or number and ignoring case, or OK when the queue is empty or the text does not
            // parse. The caption and button are ignored, so even an OK-only box can return Cancel,
            // Yes or No, which Silverlight's modal box never does.
            var answer = Hosting.Dialogs.Take("message");
            MessageBoxResult r;
            if (answer == null || !Enum.TryParse(answer, true, out r)) r = MessageBoxResult.OK;
            Hosting.Dialogs.Seen.Add("message: " + messageText + " -> " + r);
            return r;
        }
    }
}

namespace System.ComponentModel
{
    public class ClosingEventArgs : CancelEventArgs
    {
        public ClosingEventArgs(bool isCancelable) { IsCancelable = isCancelable; }
        public bool IsCancelable { get; private set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; private set; }
        public string ContentType { get; private set; }
    }
}

namespace System.Windows.Hosting
{
    // Answers for dialogs (open, save, folder, message), queued by the host's `answer` command or a test.
    public static class Dialogs
    {
        static readonly Dictionary<string, Queue<string>> _answers = new Dictionary<string, Queue<string>>();
        // What the user was shown (a message and its answer, a page or folder opened), a line each, for the host to print.
        internal static readonly List<string> Seen = new List<string>();

        public static void Answer(string kind, string value)
        {
            lock (_answers)
            {
                Queue<string> q;
                if (!_answers.TryGetValue(kind, out q)) _answers[kind] = q = new Queue<string>();
                q.Enqueue(value);
            }
        }

        internal static string Take(string kind)
        {
            lock (_answers)
            {
                Queue<string> q;
                return _answers.TryGetValue(kind, out q) && q.Count > 0 ? q.Dequeue() : null;
            }
        }

        internal static void Clear() { lock (_answers) _answers.Clear(); Seen.Clear(); }
    }
}
