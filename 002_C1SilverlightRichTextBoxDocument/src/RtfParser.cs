using System.Globalization;
using System.Text;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Splits a RTF string into tokens: group starts and ends, keywords, \'hh controls and runs of
    /// literal text.
    /// </summary>
    internal class RtfParser
    {
        string _rtf;
        int _pos;

        public RtfParser(string rtf)
        {
            _rtf = rtf ?? string.Empty;
        }

        /// <summary>
        /// The group depth. It already holds the inner depth when a GroupStart is returned and the
        /// outer depth when a GroupEnd is returned.
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// Returns the next token; at the end of the input an Eof token, again on every call.
        /// </summary>
        public RtfToken GetToken()
        {
            var token = new RtfToken();

            // literal text, including the escaped \\, \{ and \}; raw CR/LF are dropped
            var sb = new StringBuilder();
            while (_pos < _rtf.Length)
            {
                var c = _rtf[_pos];
                if (c == '\\' && _pos + 1 < _rtf.Length && "\\{}".IndexOf(_rtf[_pos + 1]) >= 0)
                {
                    sb.Append(_rtf[_pos + 1]);
                    _pos += 2;
                    continue;
                }
                if (c == '\\' || c == '{' || c == '}')
                {
                    break;
                }
                if (c != '\r' && c != '\n')
                {
                    sb.Append(c);
                }
                _pos++;
            }
            if (sb.Length > 0)
            {
                token.Type = RtfTokenType.Text;
                token.Value = sb.ToString();
                return token;
            }

            if (_pos >= _rtf.Length)
            {
                token.Type = RtfTokenType.Eof;
                return token;
            }

            switch (_rtf[_pos++])
            {
                case '{':
                    Level++;
                    token.Type = RtfTokenType.GroupStart;
                    break;
                case '}':
                    Level--;
                    token.Type = RtfTokenType.GroupEnd;
                    break;
                default:
                    ReadControl(token);
                    break;
            }
            return token;
        }

        void ReadControl(RtfToken token)
        {
            token.Type = RtfTokenType.Keyword;
            var start = _pos;
            while (_pos < _rtf.Length && IsLetter(_rtf[_pos]))
            {
                _pos++;
            }

            if (_pos == start)
            {
                // a control symbol such as \* or \~, or \'hh carrying one byte in hex
                if (_pos >= _rtf.Length)
                {
                    token.Type = RtfTokenType.Eof;
                    return;
                }
                var symbol = _rtf[_pos++];
                token.Value = symbol.ToString();
                if (symbol == '\'')
                {
                    token.Type = RtfTokenType.Control;
                    var hex = _rtf.Substring(_pos, System.Math.Min(2, _rtf.Length - _pos));
                    _pos += hex.Length;
                    int value;
                    token.HasParameter = int.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) && hex.Length == 2;
                    token.Parameter = value;
                }
                return;
            }

            // a control word with an optional signed number; a space after it belongs to it
            token.Value = _rtf.Substring(start, _pos - start);
            start = _pos;
            if (_pos < _rtf.Length && _rtf[_pos] == '-')
            {
                _pos++;
            }
            while (_pos < _rtf.Length && _rtf[_pos] >= '0' && _rtf[_pos] <= '9')
            {
                _pos++;
            }
            int parameter;
            if (int.TryParse(_rtf.Substring(start, _pos - start), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out parameter))
            {
                token.HasParameter = true;
                token.Parameter = parameter;
            }
            else
            {
                _pos = start;
            }
            if (_pos < _rtf.Length && _rtf[_pos] == ' ')
            {
                _pos++;
            }
        }

        static bool IsLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }
    }
}
