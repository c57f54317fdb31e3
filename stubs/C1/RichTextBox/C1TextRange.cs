// Stands in for C1.Silverlight.RichTextBox's C1TextRange, as the rich text box's Selection: the format of the text it covers
// (null where the runs differ), and setting a format applies it to that text, splitting runs at the range's ends; it can
// also be made a hyperlink, its paragraphs put into a list or taken out of it, and indented.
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

        // The marker of the lists holding the paragraphs the range touches; null where they differ or one is in no list.
        // Setting it takes those paragraphs out of their lists, then puts the ones beside the first into one new list
        // (None or null leaves them out).
        public TextMarkerStyle? ListMarkerStyle
        {
            get
            {
                var values = _owner.ParagraphsIn(_start, _length).Select(p => p.Parent is C1ListItem ? ((C1List)p.Parent.Parent).MarkerStyle : (TextMarkerStyle?)null).Distinct().ToList();
                return values.Count == 1 ? values[0] : null;
            }
            set
            {
                var paragraphs = _owner.ParagraphsIn(_start, _length);
                foreach (var p in paragraphs) if (p.Parent is C1ListItem) Unwrap((C1ListItem)p.Parent);
                if (paragraphs.Count == 0 || value == null || value == TextMarkerStyle.None) return;
                var blocks = C1RichTextBox.BlocksOf(paragraphs[0].Parent);
                var list = new C1List { MarkerStyle = value.Value };
                blocks.Insert(blocks.IndexOf(paragraphs[0]), list);
                foreach (var p in paragraphs.Where(p => p.Parent == list.Parent))
                {
                    blocks.Remove(p);
                    var item = new C1ListItem();
                    item.Blocks.Add(p);
                    list.ListItems.Add(item);
                }
            }
        }

        // Moves the left edge of the paragraphs the range touches by step pixels, not below 0.
        public void ChangeIndent(double step)
        {
            foreach (var p in _owner.ParagraphsIn(_start, _length))
            {
                var m = p.Margin;
                p.Margin = new Thickness(Math.Max(0, m.Left + step), m.Top, m.Right, m.Bottom);
            }
        }

        // Puts an item's blocks in its list's place; the items after it go to a new list with the same marker.
        static void Unwrap(C1ListItem item)
        {
            var list = (C1List)item.Parent;
            var blocks = C1RichTextBox.BlocksOf(list.Parent);
            int at = blocks.IndexOf(list) + 1, i = list.ListItems.IndexOf(item);
            var rest = new C1List { MarkerStyle = list.MarkerStyle };
            while (list.ListItems.Count > i + 1)
            {
                var next = list.ListItems[i + 1];
                list.ListItems.RemoveAt(i + 1);
                rest.ListItems.Add(next);
            }
            list.ListItems.RemoveAt(i);
            if (rest.ListItems.Count > 0) blocks.Insert(at, rest);
            while (item.Blocks.Count > 0)
            {
                var b = item.Blocks[item.Blocks.Count - 1];
                item.Blocks.RemoveAt(item.Blocks.Count - 1);
                blocks.Insert(at, b);
            }
            if (list.ListItems.Count == 0) blocks.Remove(list);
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
