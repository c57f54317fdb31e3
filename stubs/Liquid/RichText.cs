// Stands in for the namespace Liquid.RichText, which part 004 imports but takes nothing from.
namespace Liquid.RichText
{
    internal static class NamespaceMarker
    {
    }
}
