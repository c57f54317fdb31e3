// Stand-in for Silverlight 5's XamlParseException: a XAML file that cannot be loaded (the message names the file and line).
namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
        public XamlParseException() { }
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
        public int LineNumber { get; internal set; }
        public int LinePosition { get; internal set; }
    }
}
