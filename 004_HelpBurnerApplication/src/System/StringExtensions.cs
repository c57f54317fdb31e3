using System.Text;

namespace System
{
    static class StringExtensions
    {
        /// <summary>
        /// Lower-cases the text and keeps the letters a-z and digits; every other run of
        /// characters becomes one '-', with none at either end. "My Topic (v2)!" gives
        /// "my-topic-v2". A text with none of them gives "topic".
        /// </summary>
        public static string MakeWebSafe(this string text)
        {
            StringBuilder safe = new StringBuilder();
            foreach (char c in text.ToLowerInvariant())
            {
                if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
                {
                    safe.Append(c);
                }
                else if (safe.Length > 0 && safe[safe.Length - 1] != '-')
                {
                    safe.Append('-');
                }
            }
            string result = safe.ToString().TrimEnd('-');
            return result.Length > 0 ? result : "topic";
        }
    }
}
