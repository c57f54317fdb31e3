using System.Collections.Generic;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The marker drawn before each item of a <see cref="C1List"/>.
    /// </summary>
    public enum TextMarkerStyle
    {
        None,
        Disc,
        Circle,
        Square,
        Box,
        LowerRoman,
        UpperRoman,
        LowerLatin,
        UpperLatin,
        Decimal
    }

    /// <summary>
    /// A bulleted or numbered list.
    /// </summary>
    public class C1List : C1Block
    {
        public C1List()
        {
            MarkerStyle = TextMarkerStyle.Disc;
            ListItems = new C1TextElementCollection<C1ListItem>(this);
        }

        public TextMarkerStyle MarkerStyle { get; set; }

        public C1TextElementCollection<C1ListItem> ListItems { get; private set; }

        internal override IEnumerable<C1TextElement> Children
        {
            get { return ListItems; }
        }
    }

    /// <summary>
    /// One item of a <see cref="C1List"/>, holding blocks.
    /// </summary>
    public class C1ListItem : C1Block
    {
        public C1ListItem()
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
