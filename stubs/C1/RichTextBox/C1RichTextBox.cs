// Stands in for C1.Silverlight.RichTextBox's C1RichTextBox: an editor over a C1Document (part 002) with Text, Html (read and
// written through HtmlAgilityPack), a selection whose formatting can be read and changed, typing, spell checking (an
// ISpellCheckableEditor for part 003) and mouse events raised for the element at the caret (there is no layout to hit-test).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using C1.Silverlight.RichTextBox.Documents;
using C1.Silverlight.SpellChecker;

namespace C1.Silverlight.RichTextBox
{
    public class C1RichTextBox : Control, ISpellCheckableEditor
    {
        readonly C1Document _document = new C1Document();
        int _selStart, _selLength;

        public C1Document Document { get { return _document; } }
        public ISpellChecker SpellChecker { get; set; }
        public C1TextRange Selection { get { return new C1TextRange(this, _selStart, _selLength); } }

        public event EventHandler SelectionChanged;
        public event MouseEventHandler ElementMouseEnter;
        public event MouseEventHandler ElementMouseLeave;
        public event MouseButtonEventHandler ElementMouseLeftButtonUp;

        // The paragraphs' text joined by "\n"; setting it makes a plain paragraph of each line.
        public string Text
        {
            get { return string.Join("\n", Lines().Select(l => string.Concat(l.Runs.Select(r => r.Text)))); }
            set
            {
                _document.Blocks.Clear();
                if (!string.IsNullOrEmpty(value))
                    foreach (var line in value.Replace("\r\n", "\n").Split('\n'))
                    {
                        var p = new C1Paragraph();
                        if (line.Length > 0) p.Inlines.Add(new C1Run { Text = line });
                        _document.Blocks.Add(p);
                    }
                Select(_selStart, _selLength);
            }
        }

        public string Html
        {
            get { return GetHtml(HtmlEncoding.Xhtml); }
            set
            {
                HtmlFilter.Read(value, _document);
                Select(_selStart, _selLength);
            }
        }

        public string GetHtml(HtmlEncoding encoding) { return HtmlFilter.Write(_document); }

        public void Select(int start, int length)
        {
            int len = Text.Length;
            _selStart = Math.Max(0, Math.Min(start, len));
            _selLength = Math.Max(0, Math.Min(length, len - _selStart));
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }

        // Typing through the host: replaces the selection (keeping the format of its first run) or inserts at the caret.
        internal void Type(string text)
        {
            var parts = (text ?? "").Replace("\r\n", "\n").Split('\n');
            int start = _selStart, length = _selLength;
            Insert(start, parts[0], length > 0);
            start += parts[0].Length;
            Delete(start, start + length);
            for (int i = 1; i < parts.Length; i++)
            {
                SplitParagraph(start++);
                Insert(start, parts[i], false);
                start += parts[i].Length;
            }
            Select(start, 0);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter) Type("\n");
            else if ((e.Key == Key.Back || e.Key == Key.Delete) && _selLength > 0) Type("");
            else if (e.Key == Key.Back && _selStart > 0) { Select(_selStart - 1, 1); Type(""); }
            else if (e.Key == Key.Delete && _selStart < Text.Length) { Select(_selStart, 1); Type(""); }
            else if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control) Select(0, Text.Length);
            else if (e.Key == Key.Left && Keyboard.Modifiers == ModifierKeys.Shift && _selStart > 0) Select(_selStart - 1, _selLength + 1);
            else return;
            e.Handled = true;
        }

        protected override void OnMouseEnter(MouseEventArgs e) { if (ElementMouseEnter != null) ElementMouseEnter(ElementAt(_selStart), e); }
        protected override void OnMouseLeave(MouseEventArgs e) { if (ElementMouseLeave != null) ElementMouseLeave(ElementAt(_selStart), e); }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) { if (ElementMouseLeftButtonUp != null) ElementMouseLeftButtonUp(ElementAt(_selStart), e); }

        // A right click on a misspelled word (the word at the caret) shows the spell checker's suggestions.
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            if (SpellChecker == null) return;
            string text = Text;
            int start = _selStart, end = _selStart;
            while (start > 0 && IsWordChar(text[start - 1])) start--;
            while (end < text.Length && IsWordChar(text[end])) end++;
            var word = text.Substring(start, end - start);
            if (word.Length == 0 || !SpellChecker.CheckText(word).Any()) return;
            e.Handled = true;
            SpellChecker.ShowSuggestionsMenu(this, e.GetPosition(null), word, correct => { Select(start, word.Length); Type(correct); });
        }

        static bool IsWordChar(char c) { return char.IsLetterOrDigit(c) || c == '\''; }

        // ----- ISpellCheckableEditor -----
        Control ISpellCheckableEditor.Control { get { return this; } }
        int ISpellCheckableEditor.SelectionStart { get { return _selStart; } }
        string ISpellCheckableEditor.SelectedText { get { return Text.Substring(_selStart, _selLength); } set { Type(value); } }
        void ISpellCheckableEditor.BeginSpell() { }
        bool ISpellCheckableEditor.HasMoreText() { return false; }
        void ISpellCheckableEditor.EndSpell() { }

        // ----- the document as text: a line per paragraph, each run at its offset in Text -----
        sealed class Line
        {
            internal C1Paragraph Paragraph;
            internal int Start, End;
            internal readonly List<C1Run> Runs = new List<C1Run>();
            internal readonly List<int> Starts = new List<int>();
        }

        List<Line> Lines()
        {
            var lines = new List<Line>();
            int pos = 0;
            foreach (var p in Paragraphs(_document))
            {
                var line = new Line { Paragraph = p, Start = pos };
                foreach (var r in Runs(p)) { line.Runs.Add(r); line.Starts.Add(pos); pos += r.Text.Length; }
                line.End = pos++;
                lines.Add(line);
            }
            return lines;
        }

        // The paragraphs in reading order, those of list items included.
        static IEnumerable<C1Paragraph> Paragraphs(C1TextElement e)
        {
            foreach (var c in e)
            {
                if (c is C1Paragraph) yield return (C1Paragraph)c;
                else if (c is C1Block) foreach (var p in Paragraphs(c)) yield return p;
            }
        }

        internal static IEnumerable<C1Run> Runs(C1TextElement e)
        {
            foreach (var c in e)
            {
                if (c is C1Run) yield return (C1Run)c;
                else foreach (var r in Runs(c)) yield return r;
            }
        }

        Line LineAt(int offset)
        {
            var lines = Lines();
            if (lines.Count == 0)
            {
                _document.Blocks.Add(new C1Paragraph());
                lines = Lines();
            }
            return lines.FirstOrDefault(l => offset <= l.End) ?? lines[lines.Count - 1];
        }

        // The run of the line at offset: the one holding the character after it (after) or before it, else the nearest; -1 for none.
        static int RunAt(Line line, int offset, bool after)
        {
            for (int i = 0; i < line.Runs.Count; i++)
            {
                int s = line.Starts[i], e = s + line.Runs[i].Text.Length;
                if (after ? s <= offset && offset < e : s < offset && offset <= e) return i;
            }
            return line.Runs.Count == 0 ? -1 : offset <= line.Start ? 0 : line.Runs.Count - 1;
        }

        // The run at the caret, else its paragraph (what the element mouse events report).
        C1TextElement ElementAt(int offset)
        {
            var line = Lines().FirstOrDefault(l => offset <= l.End);
            if (line == null) return _document;
            int i = RunAt(line, offset, false);
            return i < 0 ? (C1TextElement)line.Paragraph : line.Runs[i];
        }

        internal static C1TextElementCollection<C1Inline> InlinesOf(C1TextElement e) { return e is C1Paragraph ? ((C1Paragraph)e).Inlines : ((C1Span)e).Inlines; }
        internal static C1TextElementCollection<C1Block> BlocksOf(C1TextElement e) { return e is C1Document ? ((C1Document)e).Blocks : ((C1ListItem)e).Blocks; }

        // Takes an element out of its parent, and a span, list item or list left empty by that out of theirs.
        static void Remove(C1TextElement e)
        {
            var parent = e.Parent;
            if (e is C1Inline) InlinesOf(parent).Remove((C1Inline)e);
            else if (e is C1ListItem) ((C1List)parent).ListItems.Remove((C1ListItem)e);
            else BlocksOf(parent).Remove((C1Block)e);
            if ((parent is C1Span || parent is C1ListItem || parent is C1List) && !parent.Any()) Remove(parent);
        }

        static void CopyStyle(C1TextElement from, C1TextElement to) { foreach (var kv in from.Style) to.Style[kv.Key] = kv.Value; }

        // Makes offset fall between two runs, splitting the run that holds it.
        void SplitRun(int offset)
        {
            foreach (var line in Lines())
                for (int i = 0; i < line.Runs.Count; i++)
                {
                    var r = line.Runs[i];
                    int k = offset - line.Starts[i];
                    if (k <= 0 || k >= r.Text.Length) continue;
                    var tail = new C1Run { Text = r.Text.Substring(k) };
                    CopyStyle(r, tail);
                    r.Text = r.Text.Substring(0, k);
                    var inlines = InlinesOf(r.Parent);
                    inlines.Insert(inlines.IndexOf(r) + 1, tail);
                    return;
                }
        }

        // The runs wholly inside [start, end), after splitting the runs at both ends.
        internal List<C1Run> SplitRuns(int start, int end)
        {
            SplitRun(start);
            SplitRun(end);
            var runs = new List<C1Run>();
            foreach (var line in Lines())
                for (int i = 0; i < line.Runs.Count; i++)
                    if (line.Starts[i] >= start && line.Starts[i] + line.Runs[i].Text.Length <= end && line.Runs[i].Text.Length > 0) runs.Add(line.Runs[i]);
            return runs;
        }

        // The elements whose format a range reports: the runs it overlaps, or the element at its start.
        internal List<C1TextElement> Covered(int start, int length)
        {
            var runs = new List<C1TextElement>();
            foreach (var line in Lines())
                for (int i = 0; i < line.Runs.Count; i++)
                    if (line.Starts[i] < start + length && line.Starts[i] + line.Runs[i].Text.Length > start) runs.Add(line.Runs[i]);
            if (runs.Count == 0) runs.Add(ElementAt(start));
            return runs;
        }

        internal List<C1Paragraph> ParagraphsIn(int start, int length)
        {
            return Lines().Where(l => l.Start <= start + length && l.End >= start).Select(l => l.Paragraph).ToList();
        }

        void Insert(int offset, string text, bool after)
        {
            if (text.Length == 0) return;
            var line = LineAt(offset);
            int i = RunAt(line, offset, after);
            if (i < 0) line.Paragraph.Inlines.Add(new C1Run { Text = text });
            else line.Runs[i].Text = line.Runs[i].Text.Insert(Math.Max(0, Math.Min(offset - line.Starts[i], line.Runs[i].Text.Length)), text);
        }

        void Delete(int start, int end)
        {
            if (end <= start) return;
            var lines = Lines();
            var first = LineAt(start).Paragraph;
            var joined = lines.Where(l => l.Start > start && l.Start <= end).Select(l => l.Paragraph).ToList();
            foreach (var r in SplitRuns(start, end)) Remove(r);
            // the paragraphs whose start was deleted join the first one
            foreach (var p in joined)
            {
                while (p.Inlines.Count > 0)
                {
                    var inline = p.Inlines[0];
                    p.Inlines.RemoveAt(0);
                    first.Inlines.Add(inline);
                }
                Remove(p);
            }
        }

        // Ends the paragraph at offset; what follows goes to a new paragraph with the same format.
        void SplitParagraph(int offset)
        {
            SplitRun(offset);
            var line = LineAt(offset);
            var p = line.Paragraph;
            var next = new C1Paragraph();
            CopyStyle(p, next);
            int i = Enumerable.Range(0, line.Runs.Count).FirstOrDefault(k => line.Starts[k] >= offset && line.Runs[k].Text.Length > 0, -1);
            if (i >= 0)
            {
                C1TextElement top = line.Runs[i];
                while (top.Parent != p) top = top.Parent;
                for (int k = p.Inlines.IndexOf((C1Inline)top); p.Inlines.Count > k; )
                {
                    var inline = p.Inlines[k];
                    p.Inlines.RemoveAt(k);
                    next.Inlines.Add(inline);
                }
            }
            var blocks = BlocksOf(p.Parent);
            blocks.Insert(blocks.IndexOf(p) + 1, next);
        }
    }

    // The encodings GetHtml writes.
    public enum HtmlEncoding
    {
        Xhtml
    }
}
