/*
 * Fills text templates by replacing every token of the form [%Name%] with a value set beforehand
 * through AddTag; tokens without a value become empty. Templates come either as a string or as a
 * file read from a fixed folder under My Documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Shapes;

namespace HelpBurnerApplication.Publishing
{
    public class TextTemplateParser
    {
        /// <summary>
        /// Matches [% then one or more letters, digits or underscores, then %]; the whole token
        /// including brackets is the lookup key.
        /// </summary>
        private string _matchPattern = @"(\[%\w+%\])";

        private Dictionary<string, string> _templateTags = new Dictionary<string, string>();

        /// <summary>
        /// Keys must be full tokens such as "[%Title%]". A second add for the same tag is ignored,
        /// so call RemoveTag first to change a value.
        /// </summary>
        public void AddTag(string Tag)
        {
            if (!_templateTags.ContainsKey(Tag))
                _templateTags.Add(Tag, string.Empty);
        }

        public void AddTag(string Tag, string Value)
        {
            if (!_templateTags.ContainsKey(Tag))
                _templateTags.Add(Tag, Value ?? string.Empty);
        }

        public void AddTag(string Tag, Object Value)
        {
            // Calls ToString on Value, so a null object throws here.
            if (!_templateTags.ContainsKey(Tag))
                _templateTags.Add(Tag, Value.ToString());
        }

        public void RemoveTag(string Tag)
        {
            _templateTags.Remove(Tag);
        }
        public void ClearTags()
        {
            _templateTags.Clear();
        }

        string _replaceTagHandler(Match token)
        {
            if (_templateTags.ContainsKey(token.Value))
            {
                string Value = null;
                _templateTags.TryGetValue(token.Value, out Value);
                if (Value == null)
                    return token.Value;
                return Value;
            }
            // Unknown tokens are removed: with only "[%Title%]" = "Intro",
            // "<h1>[%Title%]</h1>[%Other%]" becomes "<h1>Intro</h1>".
            return string.Empty;
        }

        public string ParseTemplateString(string Template)
        {
            MatchEvaluator Evaluator = new MatchEvaluator(_replaceTagHandler);

            string Result = Regex.Replace(Template, _matchPattern, Evaluator);

            return Result;
        }

        public string ParseTemplateFile(string TemplateFilename)
        {
            string Buffer = _fileToBuffer(TemplateFilename);
            // A missing template file gives null rather than an empty string.
            return Buffer != null ? ParseTemplateString(Buffer) : null;
        }

        /// <summary>Reads the template file from the HTML templates folder under My Documents</summary>
        /// <param name="Filename">The name of the template file</param>
        private string _fileToBuffer(string Filename)
        {
            string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // Templates are always looked up under HelpBurner\Templates\HTML in the user's
            // Documents folder; Filename may include subfolders.
            string path = System.IO.Path.Combine(documents, "HelpBurner", "Templates", "HTML");
            string file = System.IO.Path.Combine(path, Filename);

            if (!File.Exists(file))
                return null;

            using (var reader = new StreamReader(file))
            {
                string Buffer = reader.ReadToEnd();
                reader.Close();

                return Buffer;
            }
        }
    }
}
