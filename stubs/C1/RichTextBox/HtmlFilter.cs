// Stands in for the HTML import and export of C1.Silverlight.RichTextBox (C1RichTextBox.Html, GetHtml): HtmlAgilityPack parses;
// p/div/h1-h6 become paragraphs (text-align and margin-left theirs), ul/ol/li lists, a links, and b/strong, i/em, u, font and
// CSS styles the format of the runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;
using HtmlAgilityPack;

namespace C1.Silverlight.RichTextBox
{
    internal static class HtmlFilter
    {
        // ----- reading -----
        internal static void Read(string html, C1Document document)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html ?? "");
            document.Blocks.Clear();
            var reader = new Reader();
            reader.Read(doc.DocumentNode.SelectSingleNode("//body") ?? doc.DocumentNode, document.Blocks, new Dictionary<string, object>());
            reader.Close();
        }

        sealed class Reader
        {
            C1Paragraph _paragraph;                      // the paragraph inline content goes to, opened by the first text
            C1TextElementCollection<C1Inline> _inlines;  // the paragraph's inlines or those of the link being read

            internal void Read(HtmlNode node, C1TextElementCollection<C1Block> blocks, Dictionary<string, object> format)
            {
                foreach (var n in node.ChildNodes)
                {
                    if (n.NodeType == HtmlNodeType.Text) Text(HtmlEntity.DeEntitize(n.InnerText), blocks, format);
                    if (n.NodeType != HtmlNodeType.Element) continue;
                    var f = Format(n, format);
                    switch (n.Name)
                    {
                        case "p": case "div": case "blockquote": case "h1": case "h2": case "h3": case "h4": case "h5": case "h6":
                            Close();
                            int count = blocks.Count;
                            Read(n, blocks, f);
                            if (blocks.Count == count) Inlines(blocks, f);
                            Close();
                            break;
                        case "ul": case "ol":
                            Close();
                            var list = new C1List { MarkerStyle = n.Name == "ol" ? TextMarkerStyle.Decimal : TextMarkerStyle.Disc };
                            blocks.Add(list);
                            foreach (var li in n.Elements("li"))
                            {
                                var item = new C1ListItem();
                                list.ListItems.Add(item);
                                Read(li, item.Blocks, Format(li, f));
                                Close();
                            }
                            break;
                        case "br":
                            Close();
                            break;
                        case "a":
                            var link = new C1Hyperlink { TargetName = n.GetAttributeValue("target", null) };
                            var href = HtmlEntity.DeEntitize(n.GetAttributeValue("href", ""));
                            if (href.Length > 0) link.NavigateUri = new Uri(href, UriKind.RelativeOrAbsolute);
                            Inlines(blocks, f).Add(link);
                            var paragraph = _paragraph;
                            var outer = _inlines;
                            _inlines = link.Inlines;
                            Read(n, blocks, f);
                            _inlines = _paragraph == paragraph ? outer : _paragraph == null ? null : _paragraph.Inlines;
                            break;
                        case "script": case "style": case "head": case "title":
                            break;
                        // Any other tag, such as table, td or img, adds only its children's text
                        // here, so images are dropped and table cells run into the surrounding
                        // paragraph; the library's HTML filter builds tables and images.
                        default:
                            Read(n, blocks, f);
                            break;
                    }
                }
            }

            // Ends the open paragraph, dropping the white space at its end.
            internal void Close()
            {
                if (_paragraph == null) return;
                var last = C1RichTextBox.Runs(_paragraph).LastOrDefault(r => r.Text.Length > 0);
                if (last != null) last.Text = last.Text.TrimEnd(' ');
                _paragraph = null;
            }

            C1TextElementCollection<C1Inline> Inlines(C1TextElementCollection<C1Block> blocks, Dictionary<string, object> format)
            {
                if (_paragraph == null)
                {
                    _paragraph = new C1Paragraph();
                    object align, margin;
                    if (format.TryGetValue("TextAlignment", out align)) _paragraph.TextAlignment = (C1TextAlignment)align;
                    if (format.TryGetValue("Margin", out margin)) _paragraph.Margin = (Thickness)margin;
                    blocks.Add(_paragraph);
                    _inlines = _paragraph.Inlines;
                }
                return _inlines;
            }

            // White space collapses to one space, and none starts a paragraph.
            void Text(string text, C1TextElementCollection<C1Block> blocks, Dictionary<string, object> format)
            {
                text = Regex.Replace(text, "[ \t\r\n]+", " ");
                var last = _paragraph == null ? null : C1RichTextBox.Runs(_paragraph).LastOrDefault(r => r.Text.Length > 0);
                if (last == null || last.Text.EndsWith(" ")) text = text.TrimStart(' ');
                if (text.Length == 0) return;
                var run = new C1Run { Text = text };
                foreach (var kv in format) if (kv.Key != "TextAlignment" && kv.Key != "Margin") run.Style[kv.Key] = kv.Value;
                Inlines(blocks, format).Add(run);
            }
        }

        // The format of an element's content: its parent's, changed by its tag and its style attribute.
        static Dictionary<string, object> Format(HtmlNode n, Dictionary<string, object> parent)
        {
            var f = new Dictionary<string, object>(parent);
            switch (n.Name)
            {
                case "b": case "strong": case "h1": case "h2": case "h3": case "h4": case "h5": case "h6": f["FontWeight"] = FontWeights.Bold; break;
                case "i": case "em": f["FontStyle"] = FontStyles.Italic; break;
                case "u": f["TextDecorations"] = C1TextDecorations.Underline; break;
                case "font":
                    if (n.Attributes["color"] != null) f["Foreground"] = Brush(n.Attributes["color"].Value);
                    if (n.Attributes["face"] != null) f["FontFamily"] = new FontFamily(n.Attributes["face"].Value.Split(',')[0].Trim());
                    break;
            }
            foreach (var declaration in HtmlEntity.DeEntitize(n.GetAttributeValue("style", "")).Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon < 0) continue;
                string name = declaration.Substring(0, colon).Trim().ToLowerInvariant(), value = declaration.Substring(colon + 1).Trim(), v = value.ToLowerInvariant();
                int weight;
                double size;
                C1TextAlignment align;
                switch (name)
                {
                    case "font-weight": f["FontWeight"] = v == "bold" || v == "bolder" || int.TryParse(v, out weight) && weight >= 600 ? FontWeights.Bold : FontWeights.Normal; break;
                    case "font-style": f["FontStyle"] = v == "italic" || v == "oblique" ? FontStyles.Italic : FontStyles.Normal; break;
                    case "text-decoration": f["TextDecorations"] = v.Contains("underline") ? C1TextDecorations.Underline : null; break;
                    case "color": f["Foreground"] = Brush(value); break;
                    case "background-color": f["Background"] = Brush(value); break;
                    case "font-family": f["FontFamily"] = new FontFamily(value.Split(',')[0].Trim().Trim('\'', '"')); break;
                    case "font-size":
                        // pixels as they are, points at 96 pixels to 72 points
                        if (double.TryParse(v.Replace("px", "").Replace("pt", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out size)) f["FontSize"] = v.EndsWith("pt") ? size * 96 / 72 : size;
                        break;
                    case "margin-left":
                        if (double.TryParse(v.Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out size)) f["Margin"] = new Thickness(size, 0, 0, 0);
                        break;
                    case "text-align": if (Enum.TryParse(value, true, out align)) f["TextAlignment"] = align; break;
                }
            }
            return f;
        }

        static Brush Brush(string color) { return new SolidColorBrush(WebColor.ToColor(color)); }

        // ----- writing -----
        internal static string Write(C1Document document)
        {
            var sb = new StringBuilder();
            foreach (var b in document.Blocks) WriteBlock(b, sb);
            return sb.ToString();
        }

        static void WriteBlock(C1Block block, StringBuilder sb)
        {
            // Only lists and paragraphs are written in this stub, so a block of any other kind,
            // such as a table, leaves no HTML, unlike the library's HTML export.
            var list = block as C1List;
            if (list != null)
            {
                var tag = list.MarkerStyle >= TextMarkerStyle.LowerRoman ? "ol" : "ul";
                sb.Append('<').Append(tag).Append('>');
                foreach (var item in list.ListItems)
                {
                    sb.Append("<li>");
                    // an item of one plain paragraph holds its text directly
                    var only = item.Blocks.Count == 1 ? item.Blocks[0] as C1Paragraph : null;
                    if (only != null && only.Style.Count == 0) WriteInlines(only, sb);
                    else foreach (var b in item.Blocks) WriteBlock(b, sb);
                    sb.Append("</li>");
                }
                sb.Append("</").Append(tag).Append('>');
            }
            else if (block is C1Paragraph)
            {
                sb.Append("<p").Append(StyleAttribute(block)).Append('>');
                WriteInlines(block, sb);
                sb.Append("</p>");
            }
        }

        static void WriteInlines(C1TextElement element, StringBuilder sb)
        {
            foreach (var e in element)
            {
                var link = e as C1Hyperlink;
                var run = e as C1Run;
                if (link != null)
                {
                    sb.Append("<a href=\"").Append(Encode(link.NavigateUri == null ? "" : link.NavigateUri.OriginalString)).Append('"');
                    if (!string.IsNullOrEmpty(link.TargetName)) sb.Append(" target=\"").Append(Encode(link.TargetName)).Append('"');
                    sb.Append(StyleAttribute(link)).Append('>');
                    WriteInlines(link, sb);
                    sb.Append("</a>");
                }
                else if (e is C1Span)
                {
                    sb.Append("<span").Append(StyleAttribute(e)).Append('>');
                    WriteInlines(e, sb);
                    sb.Append("</span>");
                }
                else if (run != null && run.Text.Length > 0)
                {
                    var style = StyleAttribute(run);
                    if (style.Length == 0) sb.Append(Encode(run.Text));
                    else sb.Append("<span").Append(style).Append('>').Append(Encode(run.Text)).Append("</span>");
                }
            }
        }

        // The values set on the element itself, as CSS.
        static string StyleAttribute(C1TextElement e)
        {
            var css = new List<string>();
            var s = e.Style;
            object v;
            if (s.TryGetValue("FontFamily", out v) && v != null) css.Add("font-family:" + ((FontFamily)v).Source);
            if (s.TryGetValue("FontSize", out v)) css.Add(string.Format(CultureInfo.InvariantCulture, "font-size:{0}px", v));
            if (s.TryGetValue("FontWeight", out v)) css.Add("font-weight:" + ((FontWeight)v == FontWeights.Normal ? "normal" : "bold"));
            if (s.TryGetValue("FontStyle", out v)) css.Add("font-style:" + ((FontStyle)v == FontStyles.Italic ? "italic" : "normal"));
            if (s.TryGetValue("TextDecorations", out v)) css.Add("text-decoration:" + (v == C1TextDecorations.Underline ? "underline" : "none"));
            if (s.TryGetValue("Foreground", out v) && v is SolidColorBrush) css.Add("color:" + Css(((SolidColorBrush)v).Color));
            if (s.TryGetValue("Background", out v) && v is SolidColorBrush) css.Add("background-color:" + Css(((SolidColorBrush)v).Color));
            if (s.TryGetValue("TextAlignment", out v)) css.Add("text-align:" + v.ToString().ToLowerInvariant());
            if (s.TryGetValue("Margin", out v)) css.Add(string.Format(CultureInfo.InvariantCulture, "margin-left:{0}px", ((Thickness)v).Left));
            return css.Count == 0 ? "" : " style=\"" + Encode(string.Join(";", css)) + "\"";
        }

        static string Css(Color c) { return c.A == 0 ? "transparent" : string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B); }

        static string Encode(string s) { return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;"); }
    }
}
