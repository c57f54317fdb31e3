// Stand-in for Silverlight 5's Timeline: a duration and the Completed event (the stand-in does not animate over time).
using System.Collections.ObjectModel;

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; }
        public event EventHandler Completed;

        // The values the timeline starts from and leaves on its target, given the target's current value.
        internal virtual object StartValue(object current) { return current; }
        internal virtual object EndValue(object current) { return current; }

        internal void RaiseCompleted() { if (Completed != null) Completed(this, EventArgs.Empty); }
    }

    public sealed class TimelineCollection : Collection<Timeline> { }
}
