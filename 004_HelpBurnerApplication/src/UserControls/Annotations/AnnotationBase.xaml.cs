/*
 * Builds an annotation control and, once the XAML parts are loaded, adds a 6-pixel gray square
 * with a hand cursor to the bottom-right corner of its layout root.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using C1.Silverlight;

namespace HelpBurnerApplication.UserControls.Annotations
{
    public partial class AnnotationBase : UserControl
    {
        public AnnotationBase()
        {
            InitializeComponent();
            // This runs after InitializeComponent because that call assigns LayoutRoot.
            Rectangle r = new Rectangle();
            r.HorizontalAlignment = HorizontalAlignment.Right;
            r.VerticalAlignment = VerticalAlignment.Bottom;
            r.Width = r.Height = 6;
            r.Stroke = new SolidColorBrush(Colors.Gray);
            r.StrokeThickness = 1;
            r.Fill = new SolidColorBrush(Colors.LightGray);
            r.Cursor = Cursors.Hand;
            LayoutRoot.Children.Add(r);
        }
    }
}
