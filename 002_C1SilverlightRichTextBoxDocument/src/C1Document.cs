using System.Collections.Generic;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A rich-text document: a sequence of blocks whose elements inherit its formatting.
    /// </summary>
    public class C1Document : C1TextElement
    {
        public C1Document()
        {
            Blocks = new C1TextElementCollection<C1Block>(this);
        }

        public C1TextElementCollection<C1Block> Blocks { get; private set; }

        internal override IEnumerable<C1TextElement> Children
        {
            get { return Blocks; }
        }
    }
}
