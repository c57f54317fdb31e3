// Stand-in for the Silverlight Toolkit's DataField: a labelled field holding one editing control as its Content.
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class DataField : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(FrameworkElement), typeof(DataField), new PropertyMetadata(null, OnContentChanged));

        public FrameworkElement Content { get { return (FrameworkElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var f = (DataField)d;
            var old = e.OldValue as FrameworkElement;
            if (old != null) old.SetLogicalParent(null);
            f.RemoveVisualChild(old);
            var n = e.NewValue as FrameworkElement;
            if (n != null) n.SetLogicalParent(f);
            f.AddVisualChild(n);
        }

        internal override IEnumerable<UIElement> VisualChildren { get { if (Content != null) yield return Content; } }
    }
}
