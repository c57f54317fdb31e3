// Stand-in for Silverlight 5's TextBlock, TextBox and PasswordBox (text kept, no rendering; size from a fixed glyph width).
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public class TextChangedEventArgs : RoutedEventArgs { }
    public enum TextTrimming { None, WordEllipsis }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }

    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata("", OnTextChanged));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), new PropertyMetadata(new FontFamily("Portable User Interface")));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(TextBlock), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(TextBlock), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming), typeof(TextBlock), null);
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(TextBlock), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(TextBlock), null);

        InlineCollection _inlines;

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value ?? ""); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public TextDecorationCollection TextDecorations { get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); } set { SetValue(TextDecorationsProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        public TextTrimming TextTrimming { get { return (TextTrimming)GetValue(TextTrimmingProperty); } set { SetValue(TextTrimmingProperty, value); } }
        public double LineHeight { get { return (double)GetValue(LineHeightProperty); } set { SetValue(LineHeightProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        /// <summary>
        /// Setting Text does not rebuild this collection in the stub, so Inlines can disagree with
        /// Text, whereas Silverlight replaces the inlines with a single Run when Text is set.
        /// </summary>
        public InlineCollection Inlines { get { return _inlines ?? (_inlines = new InlineCollection(this)); } }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((TextBlock)d).InvalidateMeasure(); }

        /// <summary>
        /// Padding, LineHeight, FontFamily, FontWeight and FontStyle do not enter this stub's size,
        /// unlike Silverlight's TextBlock, whose measured size depends on them.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) { return TextMetrics.Measure(Text, FontSize, availableSize.Width, TextWrapping == TextWrapping.Wrap); }
    }

    // The stand-in's text measurement: every glyph is 0.6 em wide, lines are 1.2 em high.
    internal static class TextMetrics
    {
        internal static Size Measure(string text, double fontSize, double width, bool wrap)
        {
            text = text ?? "";
            double glyph = fontSize * 0.6, line = fontSize * 1.2;
            int lines = 0; double widest = 0;
            foreach (var l in text.Split('\n'))
            {
                double w = l.Length * glyph;
                // Wrapping cuts a line into as many width-sized pieces as its length needs, with
                // no regard to word breaks, unlike Silverlight. For example, at font size 11 each
                // glyph is 6.6 wide, so 10 glyphs are 66 wide; in width 30 that gives ceil(2.2) =
                // 3 lines, and the widest line counts as 30.
                int n = wrap && !double.IsInfinity(width) && width > 0 ? Math.Max(1, (int)Math.Ceiling(w / width)) : 1;
                lines += n;
                widest = Math.Max(widest, n > 1 ? width : w);
            }
            return new Size(widest, lines * line);
        }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", OnTextChanged));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBox), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), null);
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBox), null);
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(TextBox), null);
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(TextBox), null);
        public static readonly DependencyProperty SelectionForegroundProperty = DependencyProperty.Register("SelectionForeground", typeof(Brush), typeof(TextBox), null);
        public static readonly DependencyProperty SelectionBackgroundProperty = DependencyProperty.Register("SelectionBackground", typeof(Brush), typeof(TextBox), null);

        int _selectionStart, _selectionLength;

        public string Text { get { return (string)GetValue(TextProperty) ?? ""; } set { SetValue(TextProperty, value ?? ""); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public bool AcceptsReturn { get { return (bool)GetValue(AcceptsReturnProperty); } set { SetValue(AcceptsReturnProperty, value); } }
        public int MaxLength { get { return (int)GetValue(MaxLengthProperty); } set { SetValue(MaxLengthProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); } set { SetValue(HorizontalScrollBarVisibilityProperty, value); } }
        public ScrollBarVisibility VerticalScrollBarVisibility { get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); } set { SetValue(VerticalScrollBarVisibilityProperty, value); } }
        public Brush SelectionForeground { get { return (Brush)GetValue(SelectionForegroundProperty); } set { SetValue(SelectionForegroundProperty, value); } }
        public Brush SelectionBackground { get { return (Brush)GetValue(SelectionBackgroundProperty); } set { SetValue(SelectionBackgroundProperty, value); } }

        public event TextChangedEventHandler TextChanged;
        public event RoutedEventHandler SelectionChanged;

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (TextBox)d;
            int len = t.Text.Length;
            t._selectionStart = Math.Min(t._selectionStart, len);
            t._selectionLength = Math.Min(t._selectionLength, len - t._selectionStart);
            t.InvalidateMeasure();
            if (t.TextChanged != null) t.TextChanged(t, new TextChangedEventArgs { OriginalSource = t });
        }

        public int SelectionStart
        {
            get { return _selectionStart; }
            set { Select(value, 0); }
        }

        public int SelectionLength
        {
            get { return _selectionLength; }
            set { Select(_selectionStart, value); }
        }

        public string SelectedText
        {
            get { return Text.Substring(_selectionStart, _selectionLength); }
            set
            {
                int start = _selectionStart;
                Text = Text.Substring(0, start) + value + Text.Substring(start + _selectionLength);
                Select(start + (value ?? "").Length, 0);
            }
        }

        /// <summary>
        /// A negative or out-of-range start or length is clamped here, whereas Silverlight's Select
        /// throws for a negative start or length.
        /// </summary>
        public void Select(int start, int length)
        {
            int len = Text.Length;
            _selectionStart = Math.Max(0, Math.Min(start, len));
            _selectionLength = Math.Max(0, Math.Min(length, len - _selectionStart));
            if (SelectionChanged != null) SelectionChanged(this, new RoutedEventArgs { OriginalSource = this });
        }

        public void SelectAll() { Select(0, Text.Length); }

        // Typing through the host: replaces the selection with the text.
        internal void Type(string text) { if (!IsReadOnly) SelectedText = text; }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The size is the text measure plus a fixed 8 wide and 6 high, with at least one
            // line's height, rather than coming from a control template as in Silverlight.
            var s = TextMetrics.Measure(Text, FontSize, availableSize.Width, TextWrapping == TextWrapping.Wrap);
            return new Size(s.Width + 8, Math.Max(s.Height, FontSize * 1.2) + 6);
        }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata("", OnPasswordChanged));
        public string Password { get { return (string)GetValue(PasswordProperty); } set { SetValue(PasswordProperty, value ?? ""); } }
        public char PasswordChar { get; set; }
        public event RoutedEventHandler PasswordChanged;
        static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var p = (PasswordBox)d;
            if (p.PasswordChanged != null) p.PasswordChanged(p, new RoutedEventArgs { OriginalSource = p });
        }
    }
}

namespace System.Windows.Documents
{
    public abstract class TextElement : DependencyObject
    {
        string _text;
        internal InlineCollection Owner; // the text block's inlines this run shows in
        public string Text { get { return _text; } set { _text = value; if (Owner != null) Owner.Sync(); } }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }
        public FontFamily FontFamily { get; set; }
    }

    public abstract class Inline : TextElement
    {
        public TextDecorationCollection TextDecorations { get; set; }
    }

    public sealed class Run : Inline { }
    public sealed class LineBreak : Inline { }

    public sealed class InlineCollection : System.Collections.ObjectModel.Collection<Inline>
    {
        readonly System.Windows.Controls.TextBlock _owner;
        internal InlineCollection(System.Windows.Controls.TextBlock owner) { _owner = owner; }
        protected override void InsertItem(int index, Inline item) { base.InsertItem(index, item); item.Owner = this; Sync(); }
        protected override void RemoveItem(int index) { this[index].Owner = null; base.RemoveItem(index); Sync(); }
        protected override void ClearItems() { foreach (var i in this) i.Owner = null; base.ClearItems(); Sync(); }
        internal void Sync()
        {
            var sb = new System.Text.StringBuilder();
            foreach (var i in this) sb.Append(i is LineBreak ? "\n" : i.Text);
            _owner.SetValue(System.Windows.Controls.TextBlock.TextProperty, sb.ToString());
        }
    }
}
