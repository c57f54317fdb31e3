// Stands in for the namespace C1.Silverlight.RichTextBox.Unsupported, which part 004 imports but takes nothing from.
namespace C1.Silverlight.RichTextBox.Unsupported
{
    internal static class NamespaceMarker
    {
    }
}
