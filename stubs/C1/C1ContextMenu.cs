// Stands in for C1.Silverlight's C1ContextMenu: a list of menu items shown in a Popup at a point; a clicked item closes it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace C1.Silverlight
{
    public class C1ContextMenu : ItemsControl
    {
        Popup _popup;

        // position is relative to owner, or to the page when owner is null
        public void Show(UIElement owner, Point position)
        {
            if (owner != null)
            {
                var origin = owner.TransformToVisual(null).Transform(new Point());
                position = new Point(origin.X + position.X, origin.Y + position.Y);
            }
            if (_popup == null) _popup = new Popup { Child = this };
            _popup.HorizontalOffset = position.X;
            _popup.VerticalOffset = position.Y;
            _popup.IsOpen = true;
        }

        public void Hide()
        {
            if (_popup != null) _popup.IsOpen = false;
        }
    }
}
