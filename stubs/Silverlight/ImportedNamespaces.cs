// Stand-in for Silverlight namespaces that part 004 imports but takes nothing from (a namespace exists only with a type in it).
namespace System.Windows.Printing { internal static class NamespaceMarker { } }
namespace System.Windows.Controls.Navigation { internal static class NamespaceMarker { } }
namespace System.Windows.Automation { internal static class NamespaceMarker { } }
namespace System.Windows.Graphics { internal static class NamespaceMarker { } }
namespace System.Json { internal static class NamespaceMarker { } }
