// Stand-in for ComponentOne's C1Image (C1.Silverlight.Imaging): a plain element; the XAML sets only element properties.
using System.Windows;

namespace C1.Silverlight.Imaging
{
    public class C1Image : FrameworkElement
    {
    }
}
