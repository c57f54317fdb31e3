// Stand-in for the Silverlight SDK's AutoCompleteBox: its text is edited in a TextBox inside it, which takes the focus
// given to the box; ItemsSource holds the items it would offer (no drop-down is shown).
using System.Collections;
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox), new PropertyMetadata("", OnTextChanged));
        readonly TextBox _textBox = new TextBox();

        public AutoCompleteBox()
        {
            AddVisualChild(_textBox);
            _textBox.TextChanged += (s, e) => Text = _textBox.Text;
        }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value ?? ""); } }
        public IEnumerable ItemsSource { get; set; }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { ((AutoCompleteBox)d)._textBox.Text = (string)e.NewValue; }

        protected override void OnGotFocus(RoutedEventArgs e) { if (FocusManager.GetFocusedElement() == this) _textBox.Focus(); }

        // Typing through the host goes to the inner TextBox.
        internal void Type(string text) { _textBox.SelectAll(); _textBox.Type(text); }

        internal override IEnumerable<UIElement> VisualChildren { get { yield return _textBox; } }
    }
}
