// Stands in for C1.Silverlight's C1HeaderedContentControl: a content control with a Header and the header's font and colours.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C1.Silverlight
{
    public class C1HeaderedContentControl : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(C1HeaderedContentControl), null);
        /// <summary>
        /// In this stub the header font and brush values can be set only through SetValue with
        /// these fields, because no matching properties wrap them; the library's control also
        /// exposes them as ordinary properties such as HeaderFontFamily and HeaderForeground.
        /// </summary>
        public static readonly DependencyProperty HeaderFontFamilyProperty = DependencyProperty.Register("HeaderFontFamily", typeof(FontFamily), typeof(C1HeaderedContentControl), null);
        public static readonly DependencyProperty HeaderFontSizeProperty = DependencyProperty.Register("HeaderFontSize", typeof(double), typeof(C1HeaderedContentControl), new PropertyMetadata(11.0));
        public static readonly DependencyProperty HeaderFontStretchProperty = DependencyProperty.Register("HeaderFontStretch", typeof(FontStretch), typeof(C1HeaderedContentControl), null);
        public static readonly DependencyProperty HeaderFontStyleProperty = DependencyProperty.Register("HeaderFontStyle", typeof(FontStyle), typeof(C1HeaderedContentControl), null);
        public static readonly DependencyProperty HeaderFontWeightProperty = DependencyProperty.Register("HeaderFontWeight", typeof(FontWeight), typeof(C1HeaderedContentControl), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty HeaderForegroundProperty = DependencyProperty.Register("HeaderForeground", typeof(Brush), typeof(C1HeaderedContentControl), null);
        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(C1HeaderedContentControl), null);

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
    }
}
