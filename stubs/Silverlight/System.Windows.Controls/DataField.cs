// Stand-in for the Silverlight Toolkit's DataField: a labelled field holding one editing control as its Content.
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class DataField : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(FrameworkElement), typeof(DataField), new PropertyMetadata(null, OnSingleChildChanged));

        public FrameworkElement Content { get { return (FrameworkElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<UIElement> VisualChildren { get { if (Content != null) yield return Content; } }
    }
}
