using System.Collections.Generic;
using System.Text;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Byte-to-character tables of the single-byte Windows code pages named by \ansicpg.
    /// </summary>
    internal static class CodePage
    {
        /// <summary>
        /// Returns the characters of bytes 128 to 255 in the code page with the given number, or
        /// null for a page that is unknown or not single-byte.
        /// </summary>
        public static Dictionary<int, char> GetCodePage(string name)
        {
            int number;
            var encoding = int.TryParse(name, out number) ? CodePagesEncodingProvider.Instance.GetEncoding(number) : null;
            if (encoding == null || !encoding.IsSingleByte)
            {
                return null;
            }
            var bytes = new byte[128];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(128 + i);
            }
            var chars = encoding.GetChars(bytes);
            var table = new Dictionary<int, char>();
            for (int i = 0; i < chars.Length; i++)
            {
                table[128 + i] = chars[i];
            }
            return table;
        }
    }
}
