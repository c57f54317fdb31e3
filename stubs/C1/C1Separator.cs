// Stands in for C1.Silverlight's C1Separator: a line between menu items.
using System.Windows.Controls;

namespace C1.Silverlight
{
    public class C1Separator : Control
    {
    }
}
