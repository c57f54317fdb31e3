// Stands in for C1.Silverlight's C1TextBoxBase: a TextBox whose C1Text follows Text and may also be null.
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight
{
    public class C1TextBoxBase : TextBox
    {
        public static readonly DependencyProperty C1TextProperty = DependencyProperty.Register("C1Text", typeof(string), typeof(C1TextBoxBase), new PropertyMetadata(null, OnC1TextChanged));

        bool _syncing;

        public C1TextBoxBase()
        {
            TextChanged += (s, e) => Sync(() => C1Text = Text);
        }

        public string C1Text { get { return (string)GetValue(C1TextProperty); } set { SetValue(C1TextProperty, value); } }

        static void OnC1TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var t = (C1TextBoxBase)d;
            t.Sync(() => t.Text = t.C1Text);
        }

        void Sync(System.Action a)
        {
            if (_syncing) return;
            _syncing = true;
            try { a(); }
            finally { _syncing = false; }
        }
    }
}
