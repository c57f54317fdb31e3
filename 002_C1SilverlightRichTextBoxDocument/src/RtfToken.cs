namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// One piece of RTF input as returned by <see cref="RtfParser"/>.
    /// </summary>
    internal class RtfToken
    {
        public RtfTokenType Type { get; set; }

        /// <summary>
        /// The text of a Text token, or the name of a keyword without its backslash.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The signed number after a keyword, or the byte of a \'hh control.
        /// </summary>
        public int Parameter { get; set; }

        public bool HasParameter { get; set; }
    }
}
