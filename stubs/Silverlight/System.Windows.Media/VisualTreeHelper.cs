// Stand-in for Silverlight 5's VisualTreeHelper over the stand-in's element tree.
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            var u = reference as UIElement;
            return u == null ? null : u.VisualParent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            var u = reference as UIElement;
            return u == null ? 0 : u.VisualChildren.Count();
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren.ElementAt(childIndex);
        }

        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            var found = new List<UIElement>();
            Hit(subtree, intersectingPoint, found);
            found.Reverse();
            return found;
        }

        static void Hit(UIElement e, Point p, List<UIElement> found)
        {
            if (e == null || e.Visibility != Visibility.Visible || !e.IsHitTestVisible) return;
            var o = e.RootOffset();
            if (new Rect(o, e.RenderSize).Contains(p)) found.Add(e);
            foreach (var c in e.VisualChildren) Hit(c, p, found);
        }

        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Rect intersectingRect, UIElement subtree)
        {
            // Only the rectangle's top-left corner is tested here, so the result is what lies
            // under that one point. Silverlight returns every element that intersects the whole
            // rectangle.
            return FindElementsInHostCoordinates(new Point(intersectingRect.X, intersectingRect.Y), subtree);
        }

        public static IEnumerable<Controls.Primitives.Popup> GetOpenPopups(Window window) { return Controls.Primitives.Popup.Open.ToList(); }
    }
}
