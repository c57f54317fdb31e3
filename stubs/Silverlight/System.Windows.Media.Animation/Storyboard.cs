// Stand-in for Silverlight 5's Storyboard: Begin puts each animation's start and then end value on its target at once and raises
// Completed through the dispatcher; Stop drops a Completed not yet raised.
namespace System.Windows.Media.Animation
{
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        readonly TimelineCollection _children = new TimelineCollection();
        int _run; // each Begin or Stop starts a new run; a Completed queued by an older run is dropped

        public TimelineCollection Children { get { return _children; } }

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.SetValue(TargetProperty, target); }
        public static DependencyObject GetTarget(Timeline timeline) { return (DependencyObject)timeline.GetValue(TargetProperty); }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.SetValue(TargetPropertyProperty, path); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }

        public void Begin()
        {
            int run = ++_run;
            foreach (var child in _children)
            {
                var target = GetTarget(child) ?? GetTarget(this);
                var path = GetTargetProperty(child) ?? GetTargetProperty(this);
                if (target == null || path == null) continue;
                var dp = path.DependencyProperty ?? Markup.XamlLoader.ResolveProperty(target.GetType(), path.Path.Trim('(', ')'));
                if (dp == null) continue;
                target.SetValue(dp, child.StartValue(target.GetValue(dp)));
                target.SetValue(dp, Markup.TypeConverterHelper.ConvertTo(child.EndValue(target.GetValue(dp)), dp.PropertyType));
            }
            Dispatcher.BeginInvoke(() =>
            {
                if (run != _run) return;
                foreach (var child in _children) child.RaiseCompleted();
                RaiseCompleted();
            });
        }

        public void Stop() { _run++; }
    }
}
