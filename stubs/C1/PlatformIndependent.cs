// Stands in for C1.Silverlight's PlatformIndependent: dispatcher calls and template fixes that differ between platforms.
using System;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight
{
    public static class PlatformIndependent
    {
        public static void C1BeginInvoke(DependencyObject element, Action action) { element.Dispatcher.BeginInvoke(action); }

        // Silverlight takes a ContentControl template as it is.
        public static ControlTemplate AdjustContentControlTemplate(ControlTemplate template) { return template; }
    }
}
