// Stands in for C1.Silverlight's VisualStateHelper: goes to a state of the control's template through the VisualStateManager.
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight
{
    public static class VisualStateHelper
    {
        public static bool GoToState(Control control, string stateName, bool useTransitions) { return VisualStateManager.GoToState(control, stateName, useTransitions); }
    }
}
