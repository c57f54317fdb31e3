using System.Collections.Generic;
using System.Windows;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// An element that flows inside a paragraph.
    /// </summary>
    public abstract class C1Inline : C1TextElement
    {
    }

    /// <summary>
    /// A run of text with one formatting.
    /// </summary>
    public class C1Run : C1Inline
    {
        string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }
    }

    /// <summary>
    /// A group of inlines.
    /// </summary>
    public class C1Span : C1Inline
    {
        public C1Span()
        {
            Inlines = new C1TextElementCollection<C1Inline>(this);
        }

        public C1TextElementCollection<C1Inline> Inlines { get; private set; }

        internal override IEnumerable<C1TextElement> Children
        {
            get { return Inlines; }
        }
    }

    /// <summary>
    /// A span that links to <see cref="NavigateUri"/>.
    /// </summary>
    public class C1Hyperlink : C1Span
    {
        public System.Uri NavigateUri { get; set; }

        public string TargetName { get; set; }
    }

    /// <summary>
    /// An inline that shows a UI element, such as a picture.
    /// </summary>
    public class C1InlineUIContainer : C1Inline
    {
        public FrameworkElement Child { get; set; }
    }
}
