// Stands in for C1.Silverlight's VisualStateHelper: the stand-in's templates hold no visual states (they do not animate),
// so going to a state finds none.
using System.Windows.Controls;

namespace C1.Silverlight
{
    public static class VisualStateHelper
    {
        public static bool GoToState(Control control, string stateName, bool useTransitions) { return false; }
    }
}
