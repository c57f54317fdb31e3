// Stand-in for the Silverlight Toolkit's WrapPanel: children left to right, wrapping onto a new line when the width is used up.
namespace System.Windows.Controls
{
    /// <summary>
    /// Wraps horizontally only; the Toolkit panel's Orientation, ItemWidth and ItemHeight
    /// properties are absent here.
    /// </summary>
    public class WrapPanel : Panel
    {
        protected override Size MeasureOverride(Size availableSize)
        {
            double x = 0, line = 0, width = 0, height = 0;
            foreach (var c in Children)
            {
                c.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                if (x > 0 && x + c.DesiredSize.Width > availableSize.Width) { height += line; x = line = 0; }
                x += c.DesiredSize.Width;
                line = Math.Max(line, c.DesiredSize.Height);
                width = Math.Max(width, x);
            }
            return new Size(width, height + line);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double x = 0, y = 0, line = 0;
            foreach (var c in Children)
            {
                if (x > 0 && x + c.DesiredSize.Width > finalSize.Width) { y += line; x = line = 0; }
                c.Arrange(new Rect(x, y, c.DesiredSize.Width, c.DesiredSize.Height));
                x += c.DesiredSize.Width;
                line = Math.Max(line, c.DesiredSize.Height);
            }
            return finalSize;
        }
    }
}
