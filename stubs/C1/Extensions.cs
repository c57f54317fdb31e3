// Stands in for C1.Silverlight's extension helpers: enum values, addresses, tree walks, type tests and bindings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace C1.Silverlight
{
    public static class Extensions
    {
        public static IEnumerable<T> GetEnumValues<T>(this Type enumType) { return Enum.GetValues(enumType).Cast<T>(); }

        // An absolute address as it is; a relative one against the folder of the application's package; empty gives null.
        public static Uri GetAbsoluteUri(this string uriString)
        {
            if (string.IsNullOrEmpty(uriString)) return null;
            Uri uri;
            if (Uri.TryCreate(uriString, UriKind.Absolute, out uri)) return uri;
            return new Uri(Application.Current.Host.Source, uriString);
        }

        // The first descendant (depth first, the element itself excluded) that matches.
        public static DependencyObject FindChild(this DependencyObject element, Func<DependencyObject, bool> predicate)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (predicate(child)) return child;
                var found = FindChild(child, predicate);
                if (found != null) return found;
            }
            return null;
        }

        public static Type GetNonNullableType(this Type type) { return Nullable.GetUnderlyingType(type) ?? type; }

        public static bool IsNumeric(this Type type)
        {
            switch (Type.GetTypeCode(type.GetNonNullableType()))
            {
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32: case TypeCode.UInt32:
                case TypeCode.Int64: case TypeCode.UInt64: case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return !type.GetNonNullableType().IsEnum;
                default:
                    return false;
            }
        }

        public static T New<T>(this Type type) { return (T)Activator.CreateInstance(type); }

        public static GeneralTransform C1TransformToVisual(this UIElement element, UIElement visual) { return element.TransformToVisual(visual); }

        // The element's parents, nearest first, up to the root of its tree (the child of a popup is such a root).
        public static List<FrameworkElement> GetAllParents(this FrameworkElement element)
        {
            var parents = new List<FrameworkElement>();
            for (var p = VisualTreeHelper.GetParent(element) as FrameworkElement; p != null && !(p is Popup); p = VisualTreeHelper.GetParent(p) as FrameworkElement)
                parents.Add(p);
            return parents;
        }

        // The part of the element not clipped away by its parents or the plug-in's area (at offset from the root), in its own coordinates.
        public static Rect GetAccumulatedClip(this FrameworkElement element, Point offset)
        {
            var clip = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
            var content = Application.Current.Host.Content;
            clip.Intersect(new Rect(-offset.X, -offset.Y, content.ActualWidth, content.ActualHeight));
            foreach (var p in element.GetAllParents())
                if (p.Clip != null && !clip.IsEmpty) clip.Intersect(p.TransformToVisual(element).TransformBounds(p.Clip.Bounds));
            return clip.IsEmpty ? new Rect() : clip;
        }

        public static BindingExpression SetBinding(this FrameworkElement target, DependencyProperty dp, object source, string path)
        {
            return target.SetBinding(dp, new Binding(path) { Source = source });
        }
    }
}
