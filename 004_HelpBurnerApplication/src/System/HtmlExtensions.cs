using System.Text.RegularExpressions;

namespace System
{
    static class HtmlExtensions
    {
        /// <summary>
        /// The part of a rich text box's HTML that goes into an exported page: the inside of its
        /// body when it is a whole document, otherwise the text as it is. heading is the rich text
        /// block's number in the topic (0 for the introduction); the result does not depend on it.
        /// </summary>
        public static string GetExportHtml(string html, int heading)
        {
            if (html == null)
            {
                return string.Empty;
            }
            Match body = Regex.Match(html, @"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            return body.Success ? body.Groups[1].Value : html;
        }
    }
}
