// Stand-in for Silverlight 5's DesignerProperties: the stand-in never runs inside a designer.
using System.Windows;

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool GetIsInDesignMode(DependencyObject element) { return false; }
    }
}
