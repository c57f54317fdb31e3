namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The horizontal alignment of the lines of a block.
    /// </summary>
    public enum C1TextAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }
}
