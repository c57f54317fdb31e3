// Stand-in for how Silverlight's XAML maps xmlns URIs to CLR namespaces (shared by the run-time loader and the XAML build step).
namespace System.Windows.Markup
{
    internal static class XamlNamespaces
    {
        internal const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        static readonly string[] Presentation =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Effects", "System.Windows.Media.Imaging",
            "System.Windows.Media.Media3D", "System.Windows.Documents", "System.Windows.Data", "System.Windows.Input",
            "System.Windows.Markup", "System.Windows.Ink", "System.Windows.Navigation"
        };
        static readonly string[] Sdk = { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Data", "System.Windows.Navigation" };
        static readonly string[] Toolkit = { "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Controls.Theming", "System.Windows.Controls.DataVisualization.Charting" };

        // The CLR namespaces an xmlns stands for (none for the designer and compatibility namespaces).
        internal static string[] ClrNamespaces(string xmlns)
        {
            if (xmlns.StartsWith("clr-namespace:"))
            {
                var s = xmlns.Substring("clr-namespace:".Length);
                int semi = s.IndexOf(';');
                return new[] { (semi < 0 ? s : s.Substring(0, semi)).Trim() };
            }
            switch (xmlns)
            {
                case "http://schemas.microsoft.com/winfx/2006/xaml/presentation":
                case "http://schemas.microsoft.com/client/2007":
                    return Presentation;
                case "http://schemas.microsoft.com/winfx/2006/xaml/presentation/sdk":
                    return Sdk;
                case "http://schemas.microsoft.com/winfx/2006/xaml/presentation/toolkit":
                    return Toolkit;
                default:
                    return new string[0];
            }
        }

        // Subtrees that the build step does not read for fields (visual states have names of their own).
        internal static bool IsIgnoredPropertyElement(string localName) { return localName == "VisualStateManager.VisualStateGroups"; }
    }
}
