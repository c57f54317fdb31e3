// Stand-in for Silverlight 5's VisualStateManager, VisualStateGroup and VisualState: going to a state of the groups on a
// control's template root begins the state's storyboard, which puts its end values on at once (no transitions).
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows
{
    public static class VisualStateManager
    {
        static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(Collection<VisualStateGroup>), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (Collection<VisualStateGroup>)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null) obj.SetValue(VisualStateGroupsProperty, groups = new Collection<VisualStateGroup>());
            return groups;
        }

        // The state is found by its x:Name in the template's name scope.
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            var root = control.TemplateRoot as FrameworkElement;
            var state = root == null ? null : root.FindName(stateName) as VisualState;
            if (state == null || !GetVisualStateGroups(root).Cast<VisualStateGroup>().Any(g => g.States.Contains(state))) return false;
            if (state.Storyboard != null) state.Storyboard.Begin();
            return true;
        }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        readonly Collection<VisualState> _states = new Collection<VisualState>();

        public IList States { get { return _states; } }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public Storyboard Storyboard { get; set; }
    }
}
