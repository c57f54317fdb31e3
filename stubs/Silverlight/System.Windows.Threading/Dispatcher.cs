// Stand-in for Silverlight 5's UI-thread dispatcher and DispatcherTimer, run by the host's loop.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class DispatcherOperation { }

    public sealed class Dispatcher
    {
        static Dispatcher _current = new Dispatcher();
        readonly Queue<Action> _queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        Thread _thread = Thread.CurrentThread;

        internal static Dispatcher Current { get { return _current; } }

        // A fresh dispatcher owned by the calling thread (each host start).
        internal static void Reset() { _current = new Dispatcher(); }

        // Runs after each pass that did work (the host lays out the tree here).
        internal static Action Idle;
        // Gets an exception thrown by queued work; returns true when it was handled.
        internal static Func<Exception, bool> ExceptionHandler;

        public bool CheckAccess() { return Thread.CurrentThread == _thread; }

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (_queue) _queue.Enqueue(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        bool RunQueued()
        {
            bool ran = false;
            while (true)
            {
                Action a;
                lock (_queue)
                {
                    if (_queue.Count == 0) break;
                    a = _queue.Dequeue();
                }
                ran = true;
                Run(a);
            }
            foreach (var t in Timers.ToArray())
            {
                if (t.IsEnabled && DateTime.UtcNow >= t.Due)
                {
                    t.Due = DateTime.UtcNow + t.Interval;
                    ran = true;
                    Run(t.RaiseTick);
                }
            }
            return ran;
        }

        static void Run(Action a)
        {
            try { a(); }
            catch (Exception ex)
            {
                if (ExceptionHandler == null || !ExceptionHandler(ex)) throw;
            }
        }

        // Runs queued work, due timers and layout until nothing is left.
        internal void PumpUntilIdle()
        {
            while (RunQueued())
            {
                if (Idle != null) Idle();
            }
        }

        // Runs the loop for the given time (the host's `wait`).
        internal void Pump(int ms)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            do
            {
                PumpUntilIdle();
                Thread.Sleep(5);
            } while (DateTime.UtcNow < end);
            PumpUntilIdle();
        }
    }

    public class DispatcherTimer
    {
        internal DateTime Due;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            var d = Dispatcher.Current;
            if (!d.Timers.Contains(this)) d.Timers.Add(this);
            Due = DateTime.UtcNow + Interval;
            IsEnabled = true;
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Current.Timers.Remove(this);
        }

        internal void RaiseTick() { if (Tick != null) Tick(this, EventArgs.Empty); }
    }
}
