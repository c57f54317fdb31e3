namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A set of lines drawn with text. Sets are compared by reference with the members of
    /// <see cref="C1TextDecorations"/>.
    /// </summary>
    public class C1TextDecorationCollection
    {
        string _name;

        internal C1TextDecorationCollection(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    /// <summary>
    /// The decoration sets in use.
    /// </summary>
    public static class C1TextDecorations
    {
        public static readonly C1TextDecorationCollection Underline = new C1TextDecorationCollection("Underline");
    }
}
