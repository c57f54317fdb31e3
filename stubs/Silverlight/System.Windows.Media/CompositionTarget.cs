// Stand-in for Silverlight 5's CompositionTarget: the stand-in has no render clock, so Rendering is raised from the
// dispatcher's queue while handlers are attached, for at most 60 frames after each new subscription or layout pass that
// changed something.
using System.Windows.Threading;

namespace System.Windows.Media
{
    public static class CompositionTarget
    {
        const int MaxFrames = 60;
        static EventHandler _rendering;
        static Dispatcher _dispatcher;
        static bool _queued;
        static int _frames;

        public static event EventHandler Rendering
        {
            add { Own(); _rendering += value; Resume(); }
            remove { Own(); _rendering -= value; }
        }

        // Called after a layout pass that changed something.
        internal static void Resume() { Own(); _frames = 0; Queue(); }

        // Handlers attached during an earlier host run (another dispatcher) are dropped.
        static void Own()
        {
            if (_dispatcher == Dispatcher.Current) return;
            _dispatcher = Dispatcher.Current;
            _rendering = null;
            _queued = false;
        }

        static void Queue()
        {
            if (_queued || _rendering == null || _frames >= MaxFrames) return;
            _queued = true;
            _dispatcher.BeginInvoke(Frame);
        }

        static void Frame()
        {
            if (_dispatcher != Dispatcher.Current) return;
            _queued = false;
            _frames++;
            var handler = _rendering;
            if (handler != null) handler(null, EventArgs.Empty);
            Queue();
        }
    }
}
