// Stand-in for Silverlight's StretchDirection (Viewbox.StretchDirection; kept, not applied).
namespace System.Windows.Controls
{
    public enum StretchDirection { UpOnly, DownOnly, Both }
}
