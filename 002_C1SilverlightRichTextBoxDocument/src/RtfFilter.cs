/*
 * Converts RTF text into a C1Document tree and writes a C1Document back out as RTF. Reading pulls
 * tokens from RtfParser in one loop. Group braces push and pop saved formatting on a stack, and
 * text and character escapes append to the current run. Keywords set run or paragraph formatting,
 * or hand off to helpers that read a color table, font table, field or picture directly from the
 * parser. Writing first collects the fonts and solid-brush colors found in the tree into tables,
 * then walks the tree recursively and writes only formatting that differs from what was last
 * written. Both directions share the color and font tables and the _doc field, so an instance
 * handles one conversion at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// Provides an ability to convert a RTF string into a C1Document and to build a RTF presentation for a C1Document.
    /// </summary>
    /// <remarks>
    /// <para>
    /// RtfFilter converts a RTF string into a C1Document and builds a RTF presentation for a C1Document while preserving
    /// the maximum possible degree of information, including paragraph styles corresponding to rich styles available in the MS Word.
    /// </para>
    /// <para>
    /// RtfFilter can be useful for analysis of document structure and also as an example of parsing a RTF string.
    /// </para>
    /// </remarks>
    public class RtfFilter
    {
        /// <summary>
        /// Color table indexed by RTF color number. It is filled from \colortbl when reading and
        /// from the document's solid brushes when writing.
        /// </summary>
        List<Color> _colorTable = new List<Color>();
        /// <summary>
        /// Font names keyed by RTF font number. Reading stores the name given for each \fN entry;
        /// writing assigns keys 0, 1, 2... in the order fonts are found.
        /// </summary>
        Dictionary<int, string> _fontTable = new Dictionary<int, string>();
        /// <summary>
        /// One entry per open RTF group: a detached paragraph holding one run, whose styles record
        /// the formatting in force when the group opened.
        /// </summary>
        Stack<C1Paragraph> _stateStack = new Stack<C1Paragraph>();
        /// <summary>
        /// Maps \'xx byte values to characters. It starts as code page 1252 and is replaced when
        /// \ansicpg is read.
        /// </summary>
        Dictionary<int, char> _codePage = CodePage.GetCodePage("1252");

        /// <summary>
        /// The document being built while reading, or the document being written while building
        /// RTF.
        /// </summary>
        C1Document _doc;
        RtfParser _parser;
        /// <summary>
        /// Used only when writing. It holds the formatting last written, so each Set* method writes
        /// a keyword only when the value changes.
        /// </summary>
        C1Paragraph _currentStyle;
        /// <summary>
        /// Last \slN value, in twentieths of a point, kept until \slmult says how to read it.
        /// </summary>
        int _lineSpacingParameter;
        /// <summary>
        /// Hyperlink created at \fldrslt whose content is still being read. _pendingLinkLevel is
        /// the parser level at that point, and the link closes once a group end drops below it.
        /// </summary>
        C1Hyperlink _pendingLink;
        int _pendingLinkLevel;
        bool _skipFallback;

        /// <summary>
        /// Converts a RTF string into a C1Document.
        /// </summary>
        /// <param name="rtf">
        /// RTF string to use for creating a new <see cref="C1Document"/> object.
        /// </param>
        /// <returns>
        /// A <see cref="C1Document"/> containing parsing result of the <b>rtf</b> string.
        /// </returns>
        public C1Document ConvertToDocument(string rtf)
        {
            // Every call starts from a fresh document and reset tables, so an instance can be
            // reused for several conversions.
            return ParseDocument(rtf);
        }

        /// <summary>
        /// Builds a RTF presentation for a C1Document.
        /// </summary>
        /// <param name="doc">
        /// <see cref="C1Document"/> object to use for generating a RTF presentation.
        /// </param>
        /// <returns>
        /// A string containing RTF presentation for the <b>doc</b> C1Document.
        /// </returns>
        public string ConvertFromDocument(C1Document doc)
        {
            // Rebuilds the font and color tables from doc, discarding anything left from a
            // previous conversion.
            return GetRtf(doc);
        }

        C1Document ParseDocument(string rtf)
        {
            // init document
            _doc = new C1Document();
            _doc.FontSize = 16; // same as in MS Word RTF
            // The document starts with one paragraph holding one empty run. The helpers that find
            // the last paragraph and the last inline rely on at least one of each being present.
            C1Paragraph par = new C1Paragraph();
            _doc.Blocks.Add(par);
            C1Run run = new C1Run();
            par.Inlines.Add(run);

            // init state
            _colorTable.Clear();
            // Reset everything a previous call may have left, including a code page changed by an
            // earlier \ansicpg.
            _fontTable.Clear();
            _stateStack.Clear();
            _codePage = CodePage.GetCodePage("1252");
            _pendingLink = null;
            _lineSpacingParameter = 0;
            _skipFallback = false;
            _parser = new RtfParser(rtf);

            // parse contents
            for (RtfToken token = _parser.GetToken(); token != null && token.Type != RtfTokenType.Eof; token = _parser.GetToken())
            {
                // Token types not listed here are ignored.
                switch (token.Type)
                {
                    case RtfTokenType.GroupStart:
                        PushState();
                        break;
                    case RtfTokenType.GroupEnd:
                        PopState();
                        break;
                    case RtfTokenType.Text:
                        HandleText(token);
                        break;
                    case RtfTokenType.Control:
                        HandleControl(token);
                        break;
                    case RtfTokenType.Keyword:
                        HandleKeyword(token);
                        break;
                }
            }

            // remove a blank paragraph created upon initialization
            var lastIndex = _doc.Blocks.Count - 1;
            par = _doc.Blocks[lastIndex] as C1Paragraph;
            // Example: RTF ending in \par} leaves a last paragraph with just one empty run,
            // because the run PopState asks for reuses that empty run; that paragraph is dropped.
            // Only the last block is checked.
            if (par != null && par.Inlines.Count == 1)
            {
                run = par.Inlines[0] as C1Run;
                if (run != null && string.IsNullOrEmpty(run.Text))
                {
                    _doc.Blocks.RemoveAt(lastIndex);
                }
            }

            return _doc;
        }

        #region ** tokens

        void HandleText(RtfToken token)
        {
            // the character after \uN is its fallback for readers without Unicode
            AddText(_skipFallback ? token.Value.Substring(1) : token.Value);
            _skipFallback = false;
        }

        void HandleControl(RtfToken token)
        {
            switch (token.Value)
            {
                case "'":
                    if (_skipFallback || !token.HasParameter) { _skipFallback = false; break; }
                    char ch;
                    // Bytes below 128 are taken as the same character code. Higher bytes are
                    // looked up in the current code page and fall back to the raw byte value when
                    // the page has no entry or no page was loaded.
                    if (token.Parameter < 128 || _codePage == null || !_codePage.TryGetValue(token.Parameter, out ch))
                    {
                        ch = (char)token.Parameter;
                    }
                    AddText(ch.ToString());
                    break;
                default:
                    // Any other control symbol is only written to the console and adds nothing to
                    // the document.
                    Console.WriteLine(token.Value);
                    break;
            }
        }

        void HandleKeyword(RtfToken token)
        {
            _skipFallback = false; // a keyword after \uN means there was no fallback character
            switch (token.Value)
            {
                #region ** keywords

                // document codepage
                case "ansicpg":
                    // This replaces the default 1252 table for every later \'xx token of this document.
                    _codePage = CodePage.GetCodePage(token.Parameter.ToString());
                    break;

                // color table
                case "colortbl":
                    HandleColorTable(token);
                    break;

                // font table
                case "fonttbl":
                    HandleFontTable(token);
                    string fontFamily;
                    // Font 0 becomes the document's default family, which matches the \deff0 that
                    // GetRtf writes.
                    if (_fontTable.TryGetValue(0, out fontFamily))
                    {
                        _doc.FontFamily = new FontFamily(fontFamily);
                    }
                    break;

                // object (can be a hyperlink)
                case "field":
                    HandleField(token);
                    break;

                // embedded object, e.g. picture
                case "pict":
                    HandlePicture(token);
                    break;

                // paragraph marker
                case "par":
                    GetNewParagraph();
                    break;

                // paragraph background color
                case "cbpat":
                    // The color number indexes the table read from \colortbl; GetColor handles
                    // numbers outside that table.
                    GetLastParagraph().Background = new SolidColorBrush(GetColor(token.Parameter));
                    break;

                // paragraph alignment
                case "ql":
                    GetLastParagraph().TextAlignment = C1TextAlignment.Left;
                    break;
                case "qc":
                    GetLastParagraph().TextAlignment = C1TextAlignment.Center;
                    break;
                case "qr":
                    GetLastParagraph().TextAlignment = C1TextAlignment.Right;
                    break;
                case "qj":
                    GetLastParagraph().TextAlignment = C1TextAlignment.Justify;
                    break;

                // paragraph spacing a/b
                case "sb":
                    // Spacing and indents are in twips (1/1440 inch) and become 96-dpi pixels:
                    // \sb240 gives 240 / 1440 * 96 = 16 px of space before the paragraph.
                    var thickB = GetLastParagraph().Margin;
                    var valueB = (((float)token.Parameter) / 1440) * 96;
                    GetLastParagraph().Margin = new Thickness(thickB.Left, valueB, thickB.Right, thickB.Bottom);
                    break;
                case "sa":
                    var thickA = GetLastParagraph().Margin;
                    var valueA = (((float)token.Parameter) / 1440) * 96;
                    GetLastParagraph().Margin = new Thickness(thickA.Left, thickA.Top, thickA.Right, valueA);
                    break;

                // paragraph indentation l/r
                case "li":
                    var thickL = GetLastParagraph().Margin;
                    var valueL = (((float)token.Parameter) / 1440) * 96;
                    GetLastParagraph().Margin = new Thickness(valueL, thickL.Top, thickL.Right, thickL.Bottom);
                    break;
                case "ri":
                    var thickR = GetLastParagraph().Margin;
                    var valueR = (((float)token.Parameter) / 1440) * 96;
                    GetLastParagraph().Margin = new Thickness(thickR.Left, thickR.Top, valueR, thickR.Bottom);
                    break;

                // paragraph line spacing
                case "sl":
                    // Only stored here. The value is applied when \slmult arrives, so \sl without
                    // \slmult has no effect.
                    _lineSpacingParameter = token.Parameter;
                    break;
                case "slmult":
                    // Ignored when no nonzero \sl came before. The stored value is not cleared, so
                    // a later \slmult reuses it.
                    if (_lineSpacingParameter != 0)
                    {
                        var par = GetLastParagraph();
                        if (token.Parameter == 1) // multiple
                        {
                            // Multiple spacing, where 240 means single: \sl360\slmult1 gives 360 /
                            // 240 = 1.5.
                            par.LineHeight = Math.Abs(_lineSpacingParameter / 240f);
                        }
                        else // exact
                        {
                            // Exact spacing in twentieths of a point is turned into pixels, then
                            // divided by the current font size in pixels to give a multiple. For
                            // example, \sl240 is 12 pt or 16 px, and with a 16 px font it gives
                            // 1.0.
                            var valueLH = (Math.Abs(_lineSpacingParameter) / 20f / 72) * 96;
                            par.LineHeight = valueLH / GetLastInline().FontSize;
                        }
                    }
                    break;

                // font
                case "f":
                    // Formatting keywords go through GetNewRun, which reuses the last run while it
                    // is still empty. So \f1\fs24 before any text both land on the same run.
                    GetNewRun().FontFamily = new FontFamily(GetFont(token.Parameter));
                    break;

                // font size
                case "fs":
                    // Size is in half-points: \fs24 is 12 pt, which gives 24 / 2 / 72 * 96 = 16
                    // px.
                    GetNewRun().FontSize = ((float)token.Parameter / 2 / 72) * 96;
                    break;

                // font color
                case "cf":
                    GetNewRun().Foreground = new SolidColorBrush(GetColor(token.Parameter));
                    break;

                // character bolding
                case "b":
                    // \b and \b1 turn bold on, and only an explicit \b0 turns it off. \i and the
                    // underline keywords below follow the same rule.
                    GetNewRun().FontWeight = token.HasParameter && token.Parameter == 0 ? FontWeights.Normal : FontWeights.Bold;
                    break;

                // character italics
                case "i":
                    GetNewRun().FontStyle = token.HasParameter && token.Parameter == 0 ? FontStyles.Normal : FontStyles.Italic;
                    break;

                // character underline
                case "ul":
                case "uld":
                case "uldash":
                case "uldashd":
                case "uldashdd":
                case "uldb":
                    // Every underline variant listed here maps to a plain underline.
                    GetNewRun().TextDecorations = token.HasParameter && token.Parameter == 0 ? null : C1TextDecorations.Underline;
                    break;
                case "ulnone":
                    GetNewRun().TextDecorations = null;
                    break;

                // reset to default
                case "pard":
                    // \pard drops all local formatting of the current paragraph. \plain does the
                    // same for character formatting, on a fresh run.
                    GetLastParagraph().Style.Clear();
                    break;
                case "plain":
                    GetNewRun().Style.Clear();
                    break;

                // unicode characters
                case "u":
                    AddText(((char)token.Parameter).ToString());
                    _skipFallback = true;
                    break;

                // special character markings
                case "tab":
                    AddText("\t");
                    break;
                case "line":
                case "page":
                    AddText("\n");
                    break;
                case "emdash":
                    AddText("—");
                    break;
                case "endash":
                case "_":
                    AddText("-");
                    break;
                case "emspace":
                case "enspace":
                case "~":
                    AddText(" ");
                    break;
                case "bullet":
                    AddText("●");
                    break;
                case "lquote":
                    AddText("‘");
                    break;
                case "rquote":
                    AddText("’");
                    break;
                case "ldblquote":
                    AddText("“");
                    break;
                case "rdblquote":
                    AddText("”");
                    break;

                // date and time markings
                case "chdate":
                case "chdpa":
                    // Date and time keywords insert the current date or time at the moment of
                    // parsing.
                    AddText(DateTime.Today.ToShortDateString());
                    break;
                case "chdpl":
                    AddText(DateTime.Today.ToLongDateString());
                    break;
                case "chtime":
                    AddText(DateTime.Now.ToShortTimeString());
                    break;

                // intentionally skipped destinations
                case "*":
                // Ignorable destinations (\*), the style sheet and document info are consumed in
                // full and add nothing to the document.
                case "stylesheet":
                case "info":
                    SkipGroup();
                    PopState(); // SkipGroup ate the group's closing brace
                    break;

                #endregion
            }
        }

        /// <summary>
        /// Reads \colortbl entries straight from the parser until the table's group ends. Each text
        /// token (the ';' that ends an entry) adds the color built from the \red, \green and \blue
        /// values seen since the previous entry. An entry with no values, such as a leading ';',
        /// becomes opaque black at that index.
        /// </summary>
        void HandleColorTable(RtfToken token)
        {
            byte r = 0, g = 0, b = 0;
            var done = false;
            while (!done)
            {
                token = _parser.GetToken();
                switch (token.Type)
                {
                    case RtfTokenType.Keyword:
                        switch (token.Value)
                        {
                            case "red":
                                r = (byte)token.Parameter;
                                break;
                            case "green":
                                g = (byte)token.Parameter;
                                break;
                            case "blue":
                                b = (byte)token.Parameter;
                                break;
                        }
                        break;
                    case RtfTokenType.Eof:
                    case RtfTokenType.GroupEnd:
                        done = true;
                        break;
                    case RtfTokenType.Text:
                        _colorTable.Add(Color.FromArgb(255, r, g, b));
                        // The channels are reset so that a component missing from the next entry
                        // reads as 0.
                        r = g = b = 0;
                        break;
                }
            }
            PopState(); // the table's closing brace was read here
        }

        /// <summary>
        /// Reads the font table straight from the parser. level is the parser depth when the table
        /// keyword was read. Text one level deeper is an entry's name, groups nested deeper still
        /// are skipped, and the table ends at the first group end that takes the depth below level.
        /// </summary>
        void HandleFontTable(RtfToken token)
        {
            var level = _parser.Level;
            var fontId = 0;

            var done = false;
            while (!done)
            {
                token = _parser.GetToken();
                switch (token.Type)
                {
                    case RtfTokenType.Keyword:
                        if (token.Value == "f")
                        {
                            // The last \fN seen names the entry whose text follows.
                            fontId = token.Parameter;
                        }
                        break;
                    case RtfTokenType.Text:
                        if (_parser.Level == level + 1) // expecting semicolon right after the font name
                        {
                            // Example: the text 'MyFont;' in entry {\f1 ...MyFont;} stores MyFont
                            // under key 1. Empty names are not stored.
                            var fontName = token.Value.TrimEnd(';');
                            if (!string.IsNullOrEmpty(fontName))
                            {
                                _fontTable[fontId] = fontName;
                            }
                        }
                        break;
                    case RtfTokenType.GroupEnd:
                        if (_parser.Level < level)
                        {
                            done = true;
                        }
                        break;
                    case RtfTokenType.GroupStart:
                        // Groups nested inside an entry are skipped whole, so their text is never
                        // taken as a font name.
                        if (_parser.Level > level + 1)
                        {
                            SkipGroup();
                        }
                        break;
                    case RtfTokenType.Eof:
                        done = true;
                        break;
                }
            }
            PopState(); // the table's closing brace was read here
        }

        /// <summary>
        /// Reads a \field group up to its \fldrslt. The first non-blank text after \fldinst is kept
        /// as the instruction, and only a HYPERLINK instruction produces anything. In every case
        /// the field result that follows is left to the main loop as ordinary content.
        /// </summary>
        void HandleField(RtfToken token)
        {
            var isInstruction = false;
            var fieldInstruction = string.Empty;

            var done = false;
            while (!done)
            {
                token = _parser.GetToken();

                switch (token.Type)
                {
                    case RtfTokenType.Text:
                        if (isInstruction)
                        {
                            var instruction = token.Value.Trim();
                            if (instruction.Length > 0)
                            {
                                fieldInstruction = instruction;
                                isInstruction = false;
                            }
                        }
                        break;
                    // A \* before \fldinst arrives here as a keyword with no matching case and is
                    // ignored, so the instruction group is read rather than skipped.
                    case RtfTokenType.Keyword:
                        switch (token.Value)
                        {
                            case "fldinst":
                                isInstruction = true;
                                break;
                            case "fldrslt": // we can handle a HYPERLINK instruction only, nothing more
                                if (fieldInstruction.StartsWith("HYPERLINK", StringComparison.OrdinalIgnoreCase))
                                {
                                    var hl = new C1Hyperlink();
                                    // Drops the 9-character word HYPERLINK and the surrounding
                                    // spaces and quotes: HYPERLINK "docs/a.htm" gives docs/a.htm.
                                    var link = fieldInstruction.Substring(9).Trim(' ', '"');
                                    hl.TargetName = link;
                                    if (link.Length > 0)
                                    {
                                        try
                                        {
                                            // A colon marks the link as absolute. Text that the
                                            // Uri constructor rejects leaves NavigateUri unset,
                                            // while TargetName still holds the text.
                                            hl.NavigateUri = new Uri(link, link.IndexOf(':') > -1 ? UriKind.Absolute : UriKind.Relative);
                                        }
                                        catch { } // we don't care there
                                    }
                                    CopyStyle(hl, GetLastInline());
                                    _pendingLink = hl; // save it to keep track of the level at which it ends
                                    _pendingLinkLevel = _parser.Level;

                                    var inlines = GetLastParagraph().Inlines;
                                    // Inserted just before the paragraph's last inline, the run
                                    // currently collecting text, so the result text lands after
                                    // the link. PopState later moves those inlines into the link.
                                    inlines.Insert(inlines.Count - 1, hl);
                                }
                                // Reading stops at \fldrslt for any kind of field, so the result
                                // text of other fields stays in the document as plain text.
                                done = true;
                                break;
                        }
                        break;
                    case RtfTokenType.GroupStart:
                        // Groups inside the field still push and pop, so the state stack stays in
                        // step with the braces.
                        PushState();
                        break;
                    case RtfTokenType.GroupEnd:
                        PopState();
                        break;
                    case RtfTokenType.Eof:
                        done = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Adds a light gray rectangle sized from \picwgoal and \pichgoal in place of the picture;
        /// the image data itself is not read.
        /// </summary>
        void HandlePicture(RtfToken token)
        {
            // add a rectangle placeholder for the picture (don't know how to render an actual image)
            var rect = new Rectangle();
            rect.Fill = new SolidColorBrush(Colors.LightGray);
            var container = new C1InlineUIContainer();
            container.Child = rect;
            CopyStyle(container, GetLastInline());

            // process the picture-specific tokens
            var done = false;
            while (!done)
            {
                token = _parser.GetToken();
                switch (token.Type)
                {
                    case RtfTokenType.Keyword:
                        switch (token.Value)
                        {
                            case "picwgoal":
                                // Twips to pixels: \picwgoal1440 gives a rectangle 96 px wide.
                                rect.Width = ((float)token.Parameter / 1440) * 96;
                                break;
                            case "pichgoal":
                                rect.Height = ((float)token.Parameter / 1440) * 96;
                                break;
                        }
                        break;
                    // The first text token, the picture data, ends the loop. The group's closing
                    // brace is then handled by the main loop.
                    case RtfTokenType.Text: // we don't need the binary data of a picture
                        done = true;
                        break;
                    case RtfTokenType.GroupStart:
                        SkipGroup();
                        break;
                    // A group end reached before any data closes the picture's group here, so its
                    // state is popped in this method.
                    case RtfTokenType.GroupEnd:
                        PopState();
                        done = true;
                        break;
                }
            }

            // Appended after the current run. Text that follows goes into a new run that copies
            // the container's style.
            GetLastParagraph().Inlines.Add(container);
        }

        #endregion

        #region ** traversing helpers

        void AddText(string text)
        {
            // Appends to the last run of the last paragraph. When the last inline is not a run,
            // such as a hyperlink or a picture container, a new run is started.
            var run = GetLastInline() as C1Run;
            if (run != null)
            {
                run.Text += text;
            }
            else
            {
                GetNewRun().Text = text;
            }
        }

        C1Paragraph GetLastParagraph()
        {
            // Assumes the last block is a paragraph; reading only ever adds paragraphs.
            return _doc.Blocks[_doc.Blocks.Count - 1] as C1Paragraph;
        }

        C1Paragraph GetNewParagraph()
        {
            return GetNewParagraph(true);
        }

        C1Paragraph GetNewParagraph(bool copyStyle)
        {
            // The new paragraph and its first run copy the style of the previous paragraph and its
            // last inline, so formatting carries across \par. The last inline is read before the
            // new paragraph is added, because afterwards it would be the new, empty run.
            var lastInline = GetLastInline();
            var run = new C1Run();
            if (copyStyle) CopyStyle(run, lastInline);
            var par = new C1Paragraph();
            if (copyStyle) CopyStyle(par, GetLastParagraph());
            _doc.Blocks.Add(par);
            par.Inlines.Add(run);
            return par;
        }

        C1Inline GetLastInline()
        {
            var par = GetLastParagraph();
            return par.Inlines[par.Inlines.Count - 1];
        }

        C1Run GetNewRun()
        {
            return GetNewRun(true);
        }

        C1Run GetNewRun(bool copyStyle)
        {
            // Returns the last run unchanged when it has no text, so formatting keywords in a row
            // do not create empty runs. Otherwise it appends a run which, with copyStyle, starts
            // from the last inline's style before the caller changes one property.
            var last = GetLastInline();
            var lastRun = last as C1Run;
            if (lastRun != null && string.IsNullOrEmpty(lastRun.Text))
            {
                return lastRun;
            }
            var newRun = new C1Run();
            GetLastParagraph().Inlines.Add(newRun);
            if (copyStyle) CopyStyle(newRun, last);
            return newRun;
        }

        Color GetColor(int index)
        {
            // Numbers out of range fall back to color 0, or to opaque black when no color table
            // was read.
            if (index < 0 || index >= _colorTable.Count)
            {
                return (_colorTable.Count > 0) ? _colorTable[0] : Color.FromArgb(255, 0, 0, 0); // by default
            }
            return _colorTable[index];
        }

        string GetFont(int index)
        {
            string fontFamily;
            // Unknown font numbers fall back to font 0, and then to an empty name.
            if (!_fontTable.TryGetValue(index, out fontFamily) && !_fontTable.TryGetValue(0, out fontFamily))
            {
                fontFamily = "";
            }
            return fontFamily;
        }

        void PushState()
        {
            // Takes a snapshot of the formatting at a group's opening brace, from the current
            // paragraph and its last inline. The snapshot paragraph is never added to the
            // document.
            var par = new C1Paragraph();
            var run = new C1Run();
            par.Inlines.Add(run);
            CopyStyle(par, GetLastParagraph());
            CopyStyle(run, GetLastInline());
            _stateStack.Push(par); // we'll use its style in PopState
        }

        void PopState()
        {
            // Restores formatting at a group's closing brace. An extra closing brace with an empty
            // stack is ignored.
            if (_stateStack.Count > 0)
            {
                // copy the formatting from the state's run into the new run created after the last group end
                var stateParagraph = _stateStack.Pop();
                var stateRun = (C1Run)stateParagraph.Inlines[0];
                // The run is taken without a style copy and then given exactly the saved run's
                // style. If the last run is still empty it is reused, so closing several groups in
                // a row does not add runs.
                var run = GetNewRun(false);
                CopyStyle(run, stateRun);

                var par = (C1Paragraph)run.Parent;
                // the document's own closing brace leaves its last paragraph's formatting as it is
                if (par != stateParagraph && _stateStack.Count > 0) CopyStyle(par, stateParagraph);

                // A hyperlink closes once the parser level falls below the level recorded at its
                // \fldrslt. Everything after the link in its paragraph is moved inside it, and
                // empty runs are dropped. The index i stays the same because each move removes the
                // item at i.
                if (_pendingLink != null && _parser.Level < _pendingLinkLevel) // hyperlink ends
                {
                    par = _pendingLink.Parent as C1Paragraph;
                    var inlines = par.Inlines;  // all inlines after hyperlink should be moved into hyperlink
                    var i = inlines.IndexOf(_pendingLink) + 1;
                    while (i < inlines.Count)
                    {
                        var inline = inlines[i];
                        inlines.RemoveAt(i);
                        run = inline as C1Run;
                        if (run == null || run.Text.Length > 0) // don't copy those empty runs
                        {
                            _pendingLink.Inlines.Add(inline);
                        }
                    }
                    _pendingLink = null; // resume normal processing
                }
            }
        }

        void CopyStyle(C1TextElement dest, C1TextElement source)
        {
            // Replaces dest's whole style with source's entries, so keys that source lacks are
            // removed from dest.
            dest.Style.Clear();
            foreach (var key in source.Style.Keys)
            {
                dest.Style[key] = source.Style[key];
            }
        }

        void SkipGroup()
        {
            // Reads and discards tokens until a group end takes the parser level below the level
            // at entry, which is the closing brace of the group being skipped, or until the end of
            // input.
            var level = _parser.Level;
            var stateCount = _stateStack.Count;
            var done = false;
            while (!done)
            {
                var token = _parser.GetToken();
                if (token.Type == RtfTokenType.Eof || token == null)
                {
                    done = true;
                }
                if (token.Type == RtfTokenType.GroupEnd && _parser.Level < level)
                {
                    done = true;
                }
            }
            while (_stateStack.Count < stateCount)
            {
                PopState();
            }
        }

        #endregion

        #region ** build presentation

        string GetRtf(C1Document doc)
        {
            _doc = doc;
            // The tables are filled first because the header must list every font and color before
            // the content refers to them by index.
            BuildFontAndColorTables();
            var sb = new StringBuilder();
            // Declares code page 1252 and font 0 as the default font. RenderText writes characters
            // below 256 directly and escapes the rest.
            sb.AppendLine(@"{\rtf1\ansi\ansicpg1252\deff0\deflang1033\deflangfe1033");

            // font table
            sb.AppendLine("{\\fonttbl");
            {
                foreach (var key in _fontTable.Keys)
                {
                    // One group per font, {\fN name;}, which HandleFontTable reads back under the
                    // same key.
                    sb.AppendFormat("{{\\f{0} {1};}}\r\n", key, _fontTable[key]);
                }
            }
            sb.AppendLine("}");

            // color table
            sb.AppendLine("{\\colortbl");
            {
                {
                    // No leading empty entry is written, so RTF color number N is _colorTable[N].
                    // That is the index GetColorKey returns and the one HandleColorTable rebuilds.
                    for (int i = 0; i < _colorTable.Count; i++)
                    {
                        Color clr = _colorTable[i];
                        sb.AppendFormat("\\red{0}\\green{1}\\blue{2};\r\n", clr.R, clr.G, clr.B);
                    }
                }
            }
            sb.AppendLine("}");

            // document
            _currentStyle = new C1Paragraph();
            RenderContent(doc, sb);
            sb.AppendLine("}");

            return sb.ToString();
        }

        void BuildFontAndColorTables()
        {
            _colorTable.Clear();
            _fontTable.Clear();
            FillTables(_doc);
        }

        void FillTables(C1TextElement e)
        {
            // Fonts are keyed by the table size at insertion, which gives 0, 1, 2... with no gaps.
            // They are compared by Source name so each family appears once.
            if (e.FontFamily != null && !_fontTable.ContainsValue(e.FontFamily.Source))
            {
                _fontTable.Add(_fontTable.Count, e.FontFamily.Source);
            }
            var bgBrush = e.Background as SolidColorBrush;
            if (bgBrush != null && !_colorTable.Contains(bgBrush.Color))
            {
                _colorTable.Add(bgBrush.Color);
            }
            var fgBrush = e.Foreground as SolidColorBrush;
            if (fgBrush != null && !_colorTable.Contains(fgBrush.Color))
            {
                _colorTable.Add(fgBrush.Color);
            }
            var brBrush = e.BorderBrush as SolidColorBrush;
            if (brBrush != null && !_colorTable.Contains(brBrush.Color))
            {
                _colorTable.Add(brBrush.Color);
            }
            // Recurses through the element's children, so nested spans, lists and hyperlinks
            // contribute too.
            foreach (C1TextElement item in e)
            {
                FillTables(item);
            }
        }

        void RenderContent(C1TextElement e, StringBuilder sb)
        {
            // Cases are tried in the order document, list item, block, hyperlink, span, run, UI
            // container, and the first match returns. This lets list items and hyperlinks get
            // their own rendering ahead of the general block and span cases.
            var doc = e as C1Document;
            if (doc != null)
            {
                foreach (C1TextElement item in e)
                {
                    RenderContent(item, sb);
                }
                return;
            }

            var li = e as C1ListItem;
            if (li != null)
            {
                RenderListItem(li, sb);
                return;
            }

            var bl = e as C1Block;
            if (bl != null)
            {
                RenderFormat(e, sb);
                foreach (C1TextElement item in e)
                {
                    RenderContent(item, sb);
                }
                // Paragraphs end with their own \par and \pard, so the next one starts from default
                // paragraph formatting; a list ends through its items' paragraphs.
                if (e is C1Paragraph)
                {
                    sb.AppendLine("\\par\\pard");
                    // Removing these keys returns _currentStyle's paragraph properties to their
                    // defaults, which matches what \pard resets in the reader. The next paragraph
                    // then writes its own alignment, margins, background and line height again, so
                    // two centered paragraphs each get \qc.
                    foreach (var key in new[] { "Background", "TextAlignment", "Margin", "LineHeight" }) _currentStyle.Style.Remove(key);
                }
                return;
            }

            var h = e as C1Hyperlink;
            if (h != null)
            {
                RenderHyperlink(h, sb);
                return;
            }

            var s = e as C1Span;
            if (s != null)
            {
                RenderFormat(e, sb);
                foreach (C1TextElement item in e)
                {
                    RenderContent(item, sb);
                }
                return;
            }

            var r = e as C1Run;
            if (r != null)
            {
                RenderFormat(e, sb);
                RenderText(r.Text, sb);
                return;
            }

            var ic = e as C1InlineUIContainer;
            if (ic != null)
            {
                RenderUIContainer(ic, sb);
                return;
            }
        }

        void RenderHyperlink(C1Hyperlink link, StringBuilder sb)
        {
            RenderFormat(link, sb);
            sb.Append("{\\field");
            // Uses the same field layout HandleField reads: the instruction with a quoted URI,
            // then the result group holding the link's content. A null NavigateUri is formatted as
            // empty quotes.
            sb.AppendFormat("{{\\*\\fldinst{{HYPERLINK \"{0}\"}}}}", link.NavigateUri);
            sb.Append("{\\fldrslt{");
            foreach (C1TextElement item in link)
            {
                RenderContent(item, sb);
            }
            sb.Append("}}}");
        }

        void RenderUIContainer(C1InlineUIContainer container, StringBuilder sb)
        {
            var el = container.Child;
            // Only the size is written, with no image data, so reading it back gives a sized
            // placeholder again. Pixels become twips, so 96 px gives \picwgoal1440, and a NaN size
            // is left out.
            sb.Append(@"{\pict\wmetafile8");
            if (!double.IsNaN(el.Width))
            {
                sb.AppendFormat("\\picwgoal{0}", (int)((el.Width * 1440) / 96));
            }
            if (!double.IsNaN(el.Height))
            {
                sb.AppendFormat("\\pichgoal{0}", (int)((el.Height * 1440) / 96));
            }
            sb.AppendLine("}");
        }

        void RenderListItem(C1ListItem item, StringBuilder sb)
        {
            // Writes a list item as its marker, a tab and the item's content. An item whose parent
            // is not a C1List is not written at all.
            var list = item.Parent as C1List;
            if (list != null)
            {
                RenderFormat(item, sb);
                switch (list.MarkerStyle)
                {
                    case TextMarkerStyle.Circle:
                    case TextMarkerStyle.Disc: // the opaque version seems to be default in MS Word
                    case TextMarkerStyle.Box:
                    case TextMarkerStyle.Square:
                        // All four shape styles produce the same \bullet marker.
                        sb.Append(@"\bullet\tab ");
                        break;
                    case TextMarkerStyle.Decimal:
                    case TextMarkerStyle.UpperLatin:
                    case TextMarkerStyle.LowerLatin:
                    case TextMarkerStyle.UpperRoman:
                    case TextMarkerStyle.LowerRoman:
                        // Letter and roman styles are also written as decimal numbers, from the
                        // item's 1-based position, so the third item gives '3.'. Other marker
                        // styles get no marker.
                        var index = list.ListItems.IndexOf(item);
                        sb.AppendFormat("{0}.\\tab ", index + 1);
                        break;
                }
                foreach (C1TextElement child in item)
                {
                    RenderContent(child, sb);
                }
            }
        }

        void RenderFormat(C1TextElement e, StringBuilder sb)
        {
            // Writes only the properties that differ from _currentStyle and updates it as it goes.
            // Paragraph properties are checked only for blocks.
            var len = sb.Length;

            SetFontFamily(e, sb);
            SetFontSize(e, sb);
            SetFontWeight(e, sb);
            SetFontStyle(e, sb);
            SetTextDecorations(e, sb);
            SetForeground(e, sb);
            SetBackground(e, sb);

            var block = e as C1Block;
            if (block != null)
            {
                SetTextAlignment(block, sb);
                SetMargin(block, sb);
                SetLineSpacing(block, sb);
            }

            // A line break follows the keywords only when some were written, which ends the last
            // control word before the text that follows.
            if (sb.Length != len)
                sb.AppendLine();
        }

        void SetFontFamily(C1TextElement e, StringBuilder sb)
        {
            var ff = e.FontFamily;
            // The FontFamily objects are compared directly with !=, while the key is found by name
            // through GetFontKey.
            if (ff != null && ff != _currentStyle.FontFamily)
            {
                _currentStyle.FontFamily = ff;
                sb.AppendFormat("\\f{0}", GetFontKey(ff));
            }
        }

        void SetFontSize(C1TextElement e, StringBuilder sb)
        {
            var fs = e.FontSize;
            if (fs != _currentStyle.FontSize)
            {
                _currentStyle.FontSize = fs;
                // Pixels to half-points, rounded: 16 px gives 16 / 96 * 72 * 2 = 24, written as
                // \fs24, which the reader turns back into 16 px.
                sb.AppendFormat(@"\fs{0}", (int)(fs / 96 * 72 * 2 + .5f));
            }
        }

        void SetFontWeight(C1TextElement e, StringBuilder sb)
        {
            var fw = e.FontWeight;
            if (fw != _currentStyle.FontWeight)
            {
                _currentStyle.FontWeight = fw;
                // Only Bold, ExtraBold, Black and ExtraBlack count as bold. Every other weight is
                // written as \b0.
                bool isBold = fw == FontWeights.Bold || fw == FontWeights.ExtraBold || fw == FontWeights.Black || fw == FontWeights.ExtraBlack;
                sb.Append(isBold ? @"\b" : @"\b0");
            }
        }

        void SetFontStyle(C1TextElement e, StringBuilder sb)
        {
            var fs = e.FontStyle;
            if (fs != _currentStyle.FontStyle)
            {
                _currentStyle.FontStyle = fs;
                // Only Italic writes \i; every other style writes \i0.
                sb.Append(e.FontStyle == FontStyles.Italic ? @"\i" : @"\i0");
            }
        }

        void SetTextDecorations(C1TextElement e, StringBuilder sb)
        {
            var td = e.TextDecorations;
            if (td != _currentStyle.TextDecorations)
            {
                _currentStyle.TextDecorations = td;
                // Any non-null decoration set is written as a single underline.
                sb.Append(e.TextDecorations != null ? @"\ul" : @"\ul0");
            }
        }

        void SetForeground(C1TextElement e, StringBuilder sb)
        {
            // Only solid brushes are written. Other brush types are skipped and leave
            // _currentStyle as it was.
            var fg = e.Foreground as SolidColorBrush;
            if (fg != null)
            {
                var fgColor = fg.Color;
                var fg2 = _currentStyle.Foreground as SolidColorBrush;
                // With no current solid brush the comparison uses Transparent, so a transparent
                // color is not written as the first foreground.
                var fgColor2 = (fg2 != null) ? fg2.Color : Colors.Transparent;
                if (fgColor != fgColor2)
                {
                    _currentStyle.Foreground = e.Foreground;
                    sb.AppendFormat("\\cf{0}", GetColorKey(fgColor));
                }
            }
        }

        void SetBackground(C1TextElement e, StringBuilder sb)
        {
            var bg = e.Background as SolidColorBrush;
            if (bg != null)
            {
                var bgColor = bg.Color;
                var bg2 = _currentStyle.Background as SolidColorBrush;
                var bgColor2 = (bg2 != null) ? bg2.Color : Colors.Transparent;
                if (bgColor != bgColor2)
                {
                    _currentStyle.Background = e.Background;
                    // Written as \cbpat, which the reader applies to the last paragraph's
                    // background.
                    sb.AppendFormat("\\cbpat{0}", GetColorKey(bgColor));
                }
            }
        }

        void SetTextAlignment(C1Block block, StringBuilder sb)
        {
            var alignment = block.TextAlignment;
            if (alignment != _currentStyle.TextAlignment)
            {
                _currentStyle.TextAlignment = alignment;
                switch (alignment)
                {
                    case C1TextAlignment.Left:
                        sb.Append(@"\ql");
                        break;
                    case C1TextAlignment.Right:
                        sb.Append(@"\qr");
                        break;
                    case C1TextAlignment.Center:
                        sb.Append(@"\qc");
                        break;
                    case C1TextAlignment.Justify:
                        sb.Append(@"\qj");
                        break;
                }
            }
        }

        void SetMargin(C1Block block, StringBuilder sb)
        {
            // Compares the effective margin from GetBlockMargin, not the block's own Margin, and
            // converts pixels to twips: a Left of 16 px gives \li240.
            var newMargin = GetBlockMargin(block);
            var margin = _currentStyle.Margin;
            if (newMargin.Left != margin.Left)
            {
                sb.AppendFormat("\\li{0}", (int)(newMargin.Left * 1440 / 96));
            }
            if (newMargin.Top != margin.Top)
            {
                sb.AppendFormat("\\sb{0}", (int)(newMargin.Top * 1440 / 96));
            }
            if (newMargin.Right != margin.Right)
            {
                sb.AppendFormat("\\ri{0}", (int)(newMargin.Right * 1440 / 96));
            }
            if (newMargin.Bottom != margin.Bottom)
            {
                sb.AppendFormat("\\sa{0}", (int)(newMargin.Bottom * 1440 / 96));
            }
            // Stored even when nothing was written, so later blocks compare against it.
            _currentStyle.Margin = newMargin;
        }

        void SetLineSpacing(C1Block block, StringBuilder sb)
        {
            var lh = block.LineHeight;
            if (lh != _currentStyle.LineHeight)
            {
                _currentStyle.LineHeight = lh;
                // Written as a multiple of single spacing: 1.5 gives \sl360\slmult1, which the
                // reader turns back into 360 / 240 = 1.5.
                sb.AppendFormat("\\sl{0}\\slmult1", (int)(lh * 240));
            }
        }

        static Thickness GetBlockMargin(C1Block block)
        {
            var newMargin = block.Margin;
            var padding = block.Padding;
            // Margin plus padding, where only the left side adds up through parent blocks.
            // Example: a paragraph with Left 10 and padding 2, inside a block whose effective Left
            // is 20, gives a Left of 32.
            var retval = new Thickness(newMargin.Left + padding.Left,
                                       newMargin.Top + padding.Top,
                                       newMargin.Right + padding.Right,
                                       newMargin.Bottom + padding.Bottom);
            var parentBlock = block.Parent as C1Block;
            if (parentBlock != null)
            {
                var parentMargin = GetBlockMargin(parentBlock);
                retval.Left += parentMargin.Left;
            }
            return retval;
        }

        int GetFontKey(FontFamily ff)
        {
            var fontName = ff.Source;
            // Searches the table by name; names that are not in the table map to key 0, the
            // default font.
            foreach (var key in _fontTable.Keys)
            {
                if (_fontTable[key] == fontName)
                {
                    return key;
                }
            }
            return 0;
        }

        int GetColorKey(Color clr)
        {
            // Colors that are not in the table map to 0, the first color.
            var index = _colorTable.IndexOf(clr);
            if (index >= 0)
                return index;
            return 0;
        }

        void RenderText(string text, StringBuilder sb)
        {
            // Escapes RTF special characters and writes typographic characters as keywords that
            // the reader recognizes.
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                switch (c)
                {
                    case '\t':
                        sb.Append(@"\tab ");
                        break;
                    case '\r':
                    case '\n':// a not obvious alternative to \r\n upon conversion from C1Document into RTF and back
                        sb.Append(@"\line ");
                        break;
                    case '\\':
                    case '{':
                    case '}':
                        // Backslash and braces are escaped with a backslash so they stay literal
                        // text.
                        sb.AppendFormat("\\{0}", c);
                        break;
                    case '•':
                        sb.Append(@"\bullet ");
                        break;
                    case '‘':
                        sb.Append(@"\lquote ");
                        break;
                    case '’':
                        sb.Append(@"\rquote ");
                        break;
                    case '“':
                        sb.Append(@"\ldblquote ");
                        break;
                    case '”':
                        sb.Append(@"\rdblquote ");
                        break;
                    default:
                        // Characters below 256 are written as they are.
                        if (c < 256)
                        {
                            sb.Append(c);
                        }
                        else // unicode character
                        {
                            sb.AppendFormat(@"\u{0}{1}", (int)c, '?');
                        }
                        break;
                }
            }
        }

        #endregion
    }
}
