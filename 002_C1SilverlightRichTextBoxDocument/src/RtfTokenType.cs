/*
 * Declares an internal enum of six token kinds, usable only within its assembly.
 */
namespace C1.Silverlight.RichTextBox.Documents
{
    internal enum RtfTokenType
    {
        /// <summary>
        /// As the first member, this is the zero and default value.
        /// </summary>
        Eof,
        GroupStart,
        GroupEnd,
        Text,
        Keyword,
        Control
    }
}
