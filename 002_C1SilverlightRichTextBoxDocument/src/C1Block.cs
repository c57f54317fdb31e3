using System.Collections.Generic;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// An element that starts on a new line: a paragraph, a list or a list item.
    /// </summary>
    public abstract class C1Block : C1TextElement
    {
    }

    /// <summary>
    /// A paragraph of inlines.
    /// </summary>
    public class C1Paragraph : C1Block
    {
        public C1Paragraph()
        {
            Inlines = new C1TextElementCollection<C1Inline>(this);
        }

        public C1TextElementCollection<C1Inline> Inlines { get; private set; }

        internal override IEnumerable<C1TextElement> Children
        {
            get { return Inlines; }
        }
    }
}
