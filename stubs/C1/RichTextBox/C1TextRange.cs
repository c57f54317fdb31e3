// Stands in for C1.Silverlight.RichTextBox's C1TextRange, as the rich text box's Selection: the format of the text it covers
// (null where the runs differ), and setting a format applies it to that text, splitting runs at the range's ends; it can
// also be made a hyperlink.
using System;
using System.Linq;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    public class C1TextRange
    {
        readonly C1RichTextBox _owner;
        readonly int _start, _length;

        internal C1TextRange(C1RichTextBox owner, int start, int length)
        {
            _owner = owner;
            _start = start;
            _length = length;
        }

        public FontWeight? FontWeight
        {
            get { return Common(e => (FontWeight?)e.FontWeight); }
            set { if (value != null) Apply(r => r.FontWeight = value.Value); }
        }

        public FontStyle? FontStyle
        {
            get { return Common(e => (FontStyle?)e.FontStyle); }
            set { if (value != null) Apply(r => r.FontStyle = value.Value); }
        }

        public C1TextDecorationCollection TextDecorations
        {
            get { return Common(e => e.TextDecorations); }
            set { Apply(r => r.TextDecorations = value); }
        }

        // The alignment of the paragraphs the range touches.
        public C1TextAlignment? TextAlignment
        {
            get
            {
                var values = _owner.ParagraphsIn(_start, _length).Select(p => p.TextAlignment).Distinct().ToList();
                return values.Count == 1 ? values[0] : (C1TextAlignment?)null;
            }
            set { if (value != null) foreach (var p in _owner.ParagraphsIn(_start, _length)) p.TextAlignment = value.Value; }
        }

        // Puts the range's runs that share the first one's parent into a new hyperlink, in their place.
        public void MakeHyperlink(Uri uri)
        {
            var runs = _owner.SplitRuns(_start, _start + _length);
            if (runs.Count == 0) return;
            var parent = runs[0].Parent;
            var inlines = C1RichTextBox.InlinesOf(parent);
            var link = new C1Hyperlink { NavigateUri = uri };
            inlines.Insert(inlines.IndexOf(runs[0]), link);
            foreach (var r in runs.Where(r => r.Parent == parent)) { inlines.Remove(r); link.Inlines.Add(r); }
        }

        T Common<T>(Func<C1TextElement, T> get) where T : class
        {
            var values = _owner.Covered(_start, _length).Select(get).Distinct().ToList();
            return values.Count == 1 ? values[0] : null;
        }

        T? Common<T>(Func<C1TextElement, T?> get) where T : struct
        {
            var values = _owner.Covered(_start, _length).Select(get).Distinct().ToList();
            return values.Count == 1 ? values[0] : null;
        }

        // An empty range (a caret) changes nothing.
        void Apply(Action<C1Run> set)
        {
            if (_length == 0) return;
            foreach (var r in _owner.SplitRuns(_start, _start + _length)) set(r);
        }
    }
}
