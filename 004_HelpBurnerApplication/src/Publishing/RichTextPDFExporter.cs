/*
 * Renders help content into a C1PdfDocument by moving a Cursor point through pageRect, a page
 * rectangle with 72-point margins, and starting a new page once the cursor passes its bottom.
 * Callers drive it topic by topic. AddCategory, RenderTitle and RenderElementTitle place bookmarks
 * and named targets and record each target's page in linkTargets. Export walks a C1 rich text
 * document recursively, folding each element's formatting into shared fields (bold, italic,
 * underline, alignment, background, currentLink) that RenderText and RenderParagraph read when
 * they draw. AddContents reads linkTargets for its page numbers, so it is useful only after the
 * topics have been rendered, and it inserts its pages at the front. AddPage draws each page header
 * from the title and subTitle values current at that moment.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Browser;
using System.ComponentModel;
using C1.Silverlight;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using System.Windows.Media.Imaging;
using ImageTools.IO.Png;
using ImageTools.Utils;
using ImageTools;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using C1.Silverlight.Zip;
using System.Linq;
using C1.Silverlight.Pdf;

namespace HelpBurnerApplication.Publishing
{
    public class RichTextPDFExporter
    {

        /// <summary>
        /// When set, RenderTitle and RenderElementTitle place their bookmarks one level deeper,
        /// leaving level 0 for categories.
        /// </summary>
        public bool project;
        /// <summary>
        /// Read by AddPage for every page header and by AddCoverPage; RenderTitle overwrites it
        /// with each topic title.
        /// </summary>
        public string title;
        public string subTitle;
        /// <summary>
        /// Used in RenderTitle, RenderElementTitle and "title:" links to build target names such as
        /// "#topic{id}". AddContents builds the same names from topic.Folder, so a contents line
        /// only resolves when id holds that folder.
        /// </summary>
        public string id;
        public int topicCount;
        /// <summary>
        /// Numbers element titles within a topic: NewTopic sets it to 0 and RenderElementTitle
        /// increments it before use, so the first title of a topic gets "title1".
        /// </summary>
        public int subTitleCount;

        C1Hyperlink currentLink;
        private List<LinkTarget> linkTargets;
        C1Document _doc;
        /// <summary>
        /// Holds the formatting last applied by RenderFormat. ResetFormatting replaces it with a
        /// fresh C1Paragraph, so each Set* method compares against default values again after every
        /// reset.
        /// </summary>
        C1Paragraph _currentStyle;
        Color background = Colors.Transparent;
        C1PdfDocument _pdf;
        bool bold, italic, underline;
        HorizontalAlignment alignment;

        Rect pageRect;
        Point Cursor;

        Font TitleFont = new Font("Arial", 21, PdfFontStyle.Bold);
        Font SubTitleFont = new Font("Arial", 11, PdfFontStyle.Bold);
        Font StandardFont = new Font("Times", 11);
        Font ElementTitleFont = new Font("Arial", 14, PdfFontStyle.Bold);
        /// <summary>
        /// Base font of the last RenderText call, before bold, italic or underline are added;
        /// paragraph and list-item line feeds measure their height with it.
        /// </summary>
        Font lastFont;


        public RichTextPDFExporter(C1.Silverlight.Pdf.C1PdfDocument pdf)
        {
            _pdf = pdf;
            linkTargets = new List<LinkTarget>();

            // Example: for a 612 x 792 page this gives a text area at (72, 72) of 468 x 648, with
            // its bottom at 720.
            pageRect = _pdf.PageRectangle;
            pageRect.X = pageRect.Y = 72;
            pageRect.Width = pageRect.Width - 144;
            pageRect.Height = pageRect.Height - 144;
            Cursor = new Point(pageRect.Left, pageRect.Top);
        }

        public void Export(C1.Silverlight.RichTextBox.Documents.C1Document doc)
        {
            _doc = doc;
            // Clears any formatting left over from the previous document so runs start from
            // default style values.
            _currentStyle = new C1Paragraph();
            ResetFormatting();
            RenderContent(_doc);
            AddElementSpacing(false);
        }

        /// <summary>
        /// Must be called before each topic's element titles, because it restarts the
        /// "#topic{id}title{n}" numbering used by RenderElementTitle.
        /// </summary>
        public void NewTopic()
        {
            topicCount++;
            subTitleCount = 0;
            ResetFormatting();
        }

        public void AddCoverPage()
        {
            if (title == null && subTitle == null)
                return;

            // Insert(0) followed by CurrentPage = 0 makes the following drawing land on the new
            // first page rather than on the last page.
            _pdf.Pages.Insert(0);
            _pdf.CurrentPage = 0;

            Cursor.Y = 200;
            alignment = HorizontalAlignment.Center;
            // A subTitle with no title shows the subtitle alone.
            if (title != null)
                RenderParagraph(title.ToUpper(), new Font("Arial", 34, PdfFontStyle.Bold), new SolidColorBrush().FromString("#FF313131").Color, true);
            // Extra gap below the title; RenderParagraph has already advanced the cursor by one
            // line.
            Cursor.Y += 20;
            if (subTitle != null && subTitle.Length > 0)
                RenderParagraph(subTitle.ToUpper(), new Font("Arial", 16, PdfFontStyle.Bold), new SolidColorBrush().FromString("#FF313131").Color, true);

            // Restored to left alignment before the logo is drawn, so later text is not left
            // centered.
            alignment = HorizontalAlignment.Left;
            try
            {
                // Any failure while loading the settings or decoding the logo is swallowed by the
                // empty catch below, so the cover keeps its title text without a logo.
                ViewModel.SettingsViewModel settings = new ViewModel.SettingsViewModel();
                if (settings != null)
                {
                    settings.Load();
                    BitmapImage image = settings.LogoSource;
                    if (image != null)
                    {
                        WriteableBitmap wbmp = new WriteableBitmap(image);
                        // The logo is fitted uniformly into the space between 30 points below the
                        // subtitle and the bottom margin, and centered in it.
                        Rect rect = new Rect(pageRect.Left, Cursor.Y + 30, pageRect.Width, pageRect.Bottom - Cursor.Y - 30);
                        _pdf.DrawImage(wbmp, rect, ContentAlignment.MiddleCenter, Stretch.Uniform);
                    }
                }
            }
            catch { }
        }

        private void AddContentsLine(string text, Font font, int inset, string targetID)
        {
            if (font == null || text == null)
                return;

            StringFormat format = new StringFormat();
            format.Alignment = HorizontalAlignment.Left;
            // The inset does not accumulate across calls, because AddLineFeed below returns
            // Cursor.X to pageRect.Left.
            Cursor.X += inset;
            Size size = _pdf.MeasureString("A", font, 100);
            // Row height is 1.3 times the height of "A" in this font; its width stops 60 points
            // short of the text area so the text does not run into the right-aligned page number.
            Rect tr = new Rect(Cursor.X, Cursor.Y, pageRect.Width - 60, size.Height + size.Height * .3);
            _pdf.DrawString(text, font, new SolidColorBrush().FromString("#FF414141").Color, tr, format);

            if (targetID != null)
            {
                LinkTarget linkTarget = linkTargets.FirstOrDefault(l => l.targetID == targetID);
                if (linkTarget != null)
                {
                    format.Alignment = HorizontalAlignment.Right;
                    // Stored page indexes are zero-based, so a target recorded on page index 3 is
                    // printed as "4", right-aligned across the full text width.
                    _pdf.DrawString((linkTarget.pageNumber + 1).ToString(), font, new SolidColorBrush().FromString("#FF414141").Color, new Rect(pageRect.Left, tr.Top, pageRect.Width, tr.Height), format);
                }

                // The clickable area spans the whole row from the inset text to the right margin,
                // page number included.
                _pdf.AddLink(targetID, new Rect(tr.Left, tr.Top, pageRect.Width - inset, tr.Height));
            }
            // Passing false skips the usual page-bottom check, which would append a page at the
            // end of the document instead of inside the contents.
            AddLineFeed(font, false);

            // Adds half a line of spacing after each row on top of the line feed.
            Cursor.Y += size.Height * .5;
            // Contents use no line feed page check. Overflow inserts the next contents page
            // directly after the current one.
            if (Cursor.Y >= pageRect.Bottom)
            {
                _pdf.Pages.Insert(_pdf.CurrentPage + 1);
                _pdf.CurrentPage = _pdf.CurrentPage + 1;
                Cursor.Y = pageRect.Top;
            }
        }

        /// <summary>
        /// Target names built here must match those recorded by AddCategory ("#category{n}"),
        /// RenderTitle ("#topic{id}") and RenderElementTitle ("#topic{id}title{n}"). Otherwise a
        /// row gets no page number, and its link points at a name that no target carries.
        /// </summary>
        public void AddContents(Project proj, PublishSettings settings)
        {

            if (proj == null)
                return;

            ResetFormatting();

            _pdf.Pages.Insert(0);
            _pdf.CurrentPage = 0;

            Cursor.Y = pageRect.Top + 20;
            Font CategoryFont = new Font("Arial", 16, PdfFontStyle.Bold);
            Font GlossaryFont = new Font("Arial", 14, PdfFontStyle.Bold);
            Font TopicFont = new Font("Arial", 11, PdfFontStyle.Bold);
            // This local TitleFont hides the field of the same name within this method.
            Font TitleFont = new Font("Arial", 10);


            AddContentsLine("Table of Contents", CategoryFont, 0, null);

            _pdf.DrawLine(new Pen(new SolidColorBrush().FromString("#FF717171").Color), pageRect.Left, Cursor.Y, pageRect.Right, Cursor.Y);
            Cursor.Y += 16;
            foreach (Category cat in proj.Categories)
            {
                AddContentsLine(cat.Name, GlossaryFont, 0, string.Format("#category{0}", cat.Number));

                // Draft topics are listed only when the publish settings include drafts.
                List<Topic> topics = cat.Topics.Where(t => !t.Draft || settings._Drafts).ToList(); ;
                topics.ForEach(delegate(Topic topic)
                {
                    string topicTargetID = string.Format("#topic{0}", topic.Folder);
                    AddContentsLine(topic.Title, TopicFont, 8, topicTargetID);
                
                    // Add the Titles
                    topic.Elements.Where(e => e.elementType == ElementType.etTitle).ToList().ForEach(delegate(Element element)
                    {
                        // element.Number must equal the subTitleCount that RenderElementTitle gave
                        // this title when the topic was rendered, or the page lookup fails.
                        AddContentsLine(element.Title, TitleFont, 16, string.Format("#topic{0}title{1}", topic.Folder, element.Number));
                    });
                });
                Cursor.Y += 16;
            }
        }

        public void NewPage()
        {
            AddPage();
            Cursor.X = pageRect.Left;
            Cursor.Y = pageRect.Top;
        }

        /// <summary>
        /// Starts a page and draws its header, but leaves Cursor alone; every caller resets
        /// Cursor.Y (and NewPage Cursor.X) itself.
        /// </summary>
        private void AddPage()
        {
            _pdf.NewPage();

            StringFormat format = new StringFormat();
            format.Alignment = HorizontalAlignment.Right;

            // The vertical separator reaches y = 49 when a subtitle is present so that it also
            // spans the second header row at y = 38; otherwise it stops at 36.
            int bottom = subTitle != null ? 49 : 36;
            _pdf.DrawString((_pdf.CurrentPage + 1).ToString(), new Font("Arial", 9, PdfFontStyle.Bold), new SolidColorBrush().FromString("#FF717171").Color, new Rect(pageRect.Right + 25, 25, 45, 14));
            _pdf.DrawLine(new Pen(new SolidColorBrush().FromString("#FF717171").Color), pageRect.Right + 20, 25, pageRect.Right + 20, bottom);

            if (title != null && title.Length > 0)
                _pdf.DrawString(title.ToUpper(), new Font("Arial", 9), new SolidColorBrush().FromString("#FF717171").Color, new Rect(0, 25, pageRect.Right + 15, 14), format);

            if (subTitle != null && subTitle.Length > 0)
                _pdf.DrawString(subTitle, new Font("Arial", 8, PdfFontStyle.Bold), new SolidColorBrush().FromString("#FF717171").Color, new Rect(0, 38, pageRect.Right + 15, 14), format);
        }

        /// <summary>
        /// Does not touch the cursor or lastFont; only style flags, alignment, background, the
        /// active link and _currentStyle are cleared.
        /// </summary>
        private void ResetFormatting()
        {
            bold = false;
            italic = false;
            underline = false;
            alignment = HorizontalAlignment.Left;
            background = Colors.Transparent;
            currentLink = null;
            _currentStyle = new C1Paragraph();
        }

        /// <summary>
        /// Each related topic becomes an indented blue underlined line whose "topic:" link
        /// RenderParagraph turns into a "#topic{folder}" target.
        /// </summary>
        public void AddRelatedTopics(Topic topic, bool publishDrafts)
        {
            if (topic == null || topic.RelatedTopics == null)
                return;

            // drafts are linked only when they are published too
            List<RelatedTopic> related = topic.RelatedTopics.Where(rt => !rt.Draft || publishDrafts).ToList();
            if (related.Count <= 0)
                return;

            alignment = HorizontalAlignment.Left;
            RenderParagraph("Related Topics", new Font("Arial", 16, PdfFontStyle.Bold), new SolidColorBrush().FromString("#FF313131").Color, true);
            foreach (RelatedTopic rt in related)
            {
                Cursor.Y += 5;
                // Indent works because the previous RenderParagraph line feed has reset Cursor.X
                // to the left margin.
                Cursor.X += 18;
                currentLink = new C1Hyperlink();
                currentLink.NavigateUri = new Uri("topic:" + rt.Folder);
                RenderParagraph(rt.Title, new Font("Times", 11, PdfFontStyle.Underline), new SolidColorBrush(Colors.Blue).Color, true);
            }
            // Cleared so that text rendered afterwards does not pick up the last related-topic
            // link.
            currentLink = null;
        }

        public void AddCategory(Category cat)
        {
            // Category bookmarks are always level 0; RenderTitle and RenderElementTitle place
            // theirs one or two levels deeper when project is set.
            _pdf.AddBookmark(cat.Name, 0, Cursor.Y);
            _pdf.AddTarget(string.Format("#category{0}", cat.Number), new Rect(pageRect.Left, Cursor.Y, pageRect.Left + 5, Cursor.Y + 5));
            linkTargets.Add(new LinkTarget(string.Format("#category{0}", cat.Number), _pdf.CurrentPage));
        }

        public void RenderTitle(string text)
        {
            // From here on, page headers drawn by AddPage show this topic title.
            title = text;
            ResetFormatting();
            // Checked before the bookmark and target are placed, so both point at the page where
            // the title is actually drawn.
            CheckForBottomOfPage();
            bold = true;
            if (project)
                _pdf.AddBookmark(text, 1, Cursor.Y);
            else
                _pdf.AddBookmark(text, 0, Cursor.Y);

            // The page stored with each target feeds the page numbers printed by AddContentsLine.
            _pdf.AddTarget(string.Format("#topic{0}", id), new Rect(Cursor.X, Cursor.Y, 1, 1));
            linkTargets.Add(new LinkTarget(string.Format("#topic{0}", id), _pdf.CurrentPage));

            RenderText(text, TitleFont, new SolidColorBrush().FromString("#FF313131").Color, true);
            RenderHorizontalLine();
            AddElementSpacing(false);
            bold = false;
        }

        public void RenderSubTitle(string text)
        {
            ResetFormatting();
            // Moves 12 points up, cancelling the spacing that RenderTitle or another element left
            // below itself, so the subtitle sits closer to the content above.
            AddElementSpacing(true);
            bold = true;

            // Drawn in light grey (#FFCCCCCC); color is passed explicitly, so
            // _currentStyle.Foreground is not consulted.
            RenderText(text, SubTitleFont, new SolidColorBrush().FromString("#FFCCCCCC").Color, true);
            AddElementSpacing(false);
            bold = false;
        }

        public void RenderElementTitle(string text)
        {

            ResetFormatting();
            bold = true;

            if (project)
                _pdf.AddBookmark(text, 2, Cursor.Y);
            else
                _pdf.AddBookmark(text, 1, Cursor.Y);

            // Incremented before use, so the first element title of a topic is target "title1".
            subTitleCount++;
            _pdf.AddTarget(string.Format("#topic{0}title{1}", id, subTitleCount), new Rect(Cursor.X, Cursor.Y, 1, 1));
            linkTargets.Add(new LinkTarget(string.Format("#topic{0}title{1}", id, subTitleCount), _pdf.CurrentPage));
            bold = true;
            RenderText(text, ElementTitleFont, new SolidColorBrush().FromString("#FF313131").Color, true);
            RenderHorizontalLine();
            AddElementSpacing(false);
            bold = false;

        }

        public void RenderHorizontalLine()
        {
            Pen pen = new Pen(new SolidColorBrush().FromString("#FFcccccc").Color);
            // The line is drawn 3 points below the cursor, and the cursor then moves 6 points so
            // that the following text clears it.
            _pdf.DrawLine(pen, pageRect.Left, Cursor.Y + 3, pageRect.Right, Cursor.Y + 3);
            Cursor.Y += 6;

        }

        public void RenderImage(string isolatedPath, Point size)
        {
            Stream stream = Storage.GetIsolatedStream(isolatedPath, FileMode.Open);
            if (stream != null)
            {
                BitmapImage image = new BitmapImage();
                image.SetSource(stream);

                WriteableBitmap wbmp = new WriteableBitmap(image);
                CheckForBottomOfPage();
                Rect rect = new Rect(pageRect.Left, Cursor.Y, pageRect.Width, pageRect.Bottom - Cursor.Y);
                // Converts pixels at 96 per inch to points at 72 per inch with integer arithmetic.
                // Example: 401 px wide gives 401 * 72 / 96 = 300 points, the fraction being
                // dropped.
                Size iSize = new Size(wbmp.PixelWidth * 72 / 96, wbmp.PixelHeight * 72 / 96);
                rect.Height = iSize.Height;
                rect.Width = iSize.Width;

                // The image is not scaled; when it would cross the bottom margin it moves whole to
                // the top of a new page.
                if (rect.Bottom > pageRect.Bottom)
                {
                    AddPage();
                    rect.Y = pageRect.Top;
                }

                _pdf.DrawImage(wbmp, rect);
                // The cursor is placed 6 points below the image, plus element spacing, before the
                // next content.
                Cursor.Y = rect.Bottom + 6;
                AddElementSpacing(false);
                stream.Close();
            }
        }

        /// <summary>
        /// Only reacts once the cursor is already at or past the bottom; callers that need room for
        /// a whole block test its height themselves, as RenderImage does.
        /// </summary>
        private void CheckForBottomOfPage()
        {
            if (Cursor.Y >= pageRect.Bottom)
            {
                AddPage();
                Cursor.Y = pageRect.Top;
            }
        }

        /// <summary>
        /// Also returns Cursor.X to the left edge of the current text area, which is indented while
        /// a list item is being rendered.
        /// </summary>
        private void AddElementSpacing(bool negative)
        {
            Cursor.X = pageRect.X;
            Cursor.Y += negative ? -12 : 12;
            CheckForBottomOfPage();
        }

        private void RenderContent(C1TextElement e)
        {
            // The document itself has no formatting; its children are rendered in order and the
            // formatting is reset afterwards.
            if (e is C1Document)
            {
                foreach (C1TextElement i in e)
                    RenderContent(i);

                ResetFormatting();
                AddElementSpacing(false);
                return;
            }
            // The list-item test comes before the general C1Block test, so a list item that also
            // matches C1Block still goes to RenderListItem to get its marker.
            if (e is C1ListItem) // A list item
            {
                RenderListItem(e as C1ListItem);
                return;
            }
            if (e is C1Block) // Paragraph
            {
                RenderFormat(e);
                foreach (C1TextElement i in e)
                {
                    RenderContent(i);
                    // Background is cleared after each child so one highlighted span does not
                    // carry its color onto the siblings that follow.
                    background = Colors.Transparent;
                }

                ResetFormatting();
                // Paragraph end advances 1.5 line heights of the last font used. Example: if "A"
                // in that font measures 13 points, the cursor drops 19.5.
                AddLineFeed(lastFont, true, true);
                return;
            }
            // Hyperlinks are tested before C1Span so that a link that also matches C1Span takes
            // the link path and sets currentLink.
            if (e is C1Hyperlink)
            {
                RenderHyperlink(e as C1Hyperlink);
                return;
            }
            if (e is C1Span)
            {
                RenderFormat(e);
                foreach (C1TextElement i in e)
                {
                    RenderContent(i);
                    background = Colors.Transparent;
                }
                return;
            }
            if (e is C1Run)
            {
                RenderFormat(e);
                // Runs are always drawn with StandardFont's family and size; only bold, italic,
                // underline and color come from the formatting state.
                RenderText((e as C1Run).Text, StandardFont, Colors.Transparent, false);
                background = Colors.Transparent;
                return;
            }
        }

        private void RenderHyperlink(C1Hyperlink link)
        {

            RenderFormat(link);
            // RenderParagraph reads currentLink for every piece of text drawn while it is set, so
            // each child run gets its own link area.
            currentLink = link;
            foreach (C1TextElement i in link)
            {
                RenderContent(i);
            }
            currentLink = null;

        }

        private void RenderListItem(C1ListItem item)
        {

            // Items whose parent is not a C1List are skipped entirely, children included.
            CheckForBottomOfPage();
            if (item.Parent is C1List)
            {

                RenderFormat(item);
                C1List list = item.Parent as C1List;
                switch (list.MarkerStyle)
                {
                    case TextMarkerStyle.Disc:
                    case TextMarkerStyle.Circle:
                    case TextMarkerStyle.Square:
                    case TextMarkerStyle.Box:
                        // Bullet styles all draw the same 4 x 4 grey square, set 4 points into the
                        // text area and 6 points below the cursor.
                        Rect tr = new Rect(pageRect.Left + 4, Cursor.Y + 6, 4, 4);
                        _pdf.FillRectangle(new SolidColorBrush().FromString("#FF616161").Color, tr);
                        pageRect.X += 18;
                        Cursor.X += 18;
                        break;
                    case TextMarkerStyle.LowerRoman:
                    case TextMarkerStyle.UpperRoman:
                    case TextMarkerStyle.LowerLatin:
                    case TextMarkerStyle.UpperLatin:
                    case TextMarkerStyle.Decimal:
                        // The number comes from the item's position in the list. Example: index 2
                        // prints "3.".
                        int no = list.ListItems.IndexOf(item);
                        tr = new Rect(Cursor.X, Cursor.Y, 50, _currentStyle.LineHeight);
                        _pdf.DrawString((no + 1).ToString() + ".", StandardFont, new SolidColorBrush().FromString("#FF616161").Color, tr);
                        // Shifting pageRect.X moves the whole text area 18 points right, right
                        // edge included, because its width is kept. Wrapped lines that return to
                        // pageRect.Left therefore stay indented, and nested lists add 18 points
                        // per level.
                        pageRect.X += 18;
                        Cursor.X += 18;
                        break;
                    default:
                        pageRect.X += 18;
                        Cursor.X += 18;
                        break;
                }
                foreach (C1TextElement i in item)
                {
                    RenderContent(i);
                }

                // Undoes the indent so following content returns to the outer margin; this must
                // match the 18 added in every branch above.
                pageRect.X -= 18;
                Cursor.X -= 18;

                // A list item ends with a single line height, unlike the 1.5 line heights used
                // after a paragraph.
                AddLineFeed(lastFont, true, false);
                ResetFormatting();
            }
        }

        private void RenderFormat(C1TextElement e)
        {
            SetFontFamily(e);
            SetFontSize(e);
            SetFontWeight(e);
            SetFontStyle(e);
            SetTextDecorations(e);
            SetForeground(e);
            SetBackground(e);

            // Only blocks carry alignment; spans and runs keep the alignment set by their
            // paragraph.
            if (e is C1Block)
                SetTextAlignment((C1Block)e);

        }

        private void SetFontFamily(C1TextElement e)
        {
            FontFamily f = e.FontFamily;
            if (f != null && f != _currentStyle.FontFamily)
                _currentStyle.FontFamily = f;
        }

        private void SetFontSize(C1TextElement e)
        {
            double d = e.FontSize;
            // Family and size are recorded in _currentStyle but do not change the font used to
            // draw runs.
            if (d != _currentStyle.FontSize)
                _currentStyle.FontSize = d;
        }

        private void SetFontWeight(C1TextElement e)
        {
            FontWeight w = e.FontWeight;
            if (w != _currentStyle.FontWeight)
            {
                _currentStyle.FontWeight = w;
                // Bold is only updated when the weight differs from the stored one. Medium and
                // lighter weights turn it off; SemiBold and heavier turn it on.
                bold = w == FontWeights.Bold || w == FontWeights.SemiBold || w == FontWeights.Black || w == FontWeights.ExtraBold || w == FontWeights.ExtraBlack;
            }
        }

        private void SetFontStyle(C1TextElement e)
        {
            FontStyle s = e.FontStyle;
            if (s != _currentStyle.FontStyle)
            {
                _currentStyle.FontStyle = s;
                italic = (s == FontStyles.Italic);

            }
        }

        private void SetTextDecorations(C1TextElement e)
        {
            C1TextDecorationCollection d = e.TextDecorations;
            if (d != _currentStyle.TextDecorations)
            {
                _currentStyle.TextDecorations = d;
                // Underline is on only when the decoration is C1TextDecorations.Underline itself;
                // any other decoration turns it off.
                underline = (d == C1TextDecorations.Underline);
            }
        }

        private void SetForeground(C1TextElement e)
        {
            SolidColorBrush b = e.Foreground as SolidColorBrush;
            if (b != null)
            {
                Color c = b.Color;
                SolidColorBrush sb = _currentStyle.Foreground as SolidColorBrush;
                // A stored brush that is not a SolidColorBrush counts as transparent, so any solid
                // color on the element replaces it. RenderText later reads this brush for text
                // given no explicit color.
                Color d = sb != null ? sb.Color : Colors.Transparent;
                if (c != d)
                    _currentStyle.Foreground = e.Foreground;
            }
        }

        private void SetBackground(C1TextElement e)
        {
            SolidColorBrush b = e.Background as SolidColorBrush;
            if (b != null)
            {
                Color c = b.Color;
                SolidColorBrush sb = _currentStyle.Background as SolidColorBrush;
                Color d = sb != null ? sb.Color : Colors.Transparent;
                if (c != d)
                {
                    _currentStyle.Background = e.Background;
                    // The background field drives the fill in RenderParagraph and is cleared by
                    // RenderContent after each child element.
                    background = b.Color;

                }
            }
        }

        private void SetTextAlignment(C1Block block)
        {
            C1TextAlignment a = block.TextAlignment;
            if (a != _currentStyle.TextAlignment)
            {
                _currentStyle.TextAlignment = a;
                // Justify and any other value not matched below fall back to left alignment.
                alignment = HorizontalAlignment.Left;

                if (a == C1TextAlignment.Center)
                    alignment = HorizontalAlignment.Center;
                else if (a == C1TextAlignment.Right)
                    alignment = HorizontalAlignment.Right;

            }
        }

        private void AddLineFeed(Font font, bool newLine = true, bool CarriageReturnLineFeed = false)
        {
            // Line height is the measured height of "A" in the given font, so the step scales with
            // the font size.
            Size size = _pdf.MeasureString("A", font, 100);
            Cursor.Y += CarriageReturnLineFeed ? (size.Height * 1.5) : size.Height;
            Cursor.X = pageRect.Left;
            // Callers pass false where a page break here would be wrong, as in the contents rows,
            // which handle their own overflow.
            if (newLine)
                CheckForBottomOfPage();
        }

        private void RenderParagraph(string text, Font font, Color color, bool addLineFeed)
        {
            // Each pass draws as much text as fits on the current line, from Cursor.X to the right
            // edge, then continues with the rest on the next line.
            while (true)
            {
                CheckForBottomOfPage();

                // Reset Cursor.X if at the end of the line
                Size lineSize = _pdf.MeasureString("A", font, 100);
                // A cursor at or past the right edge moves to the next line before anything is
                // drawn, so the text rectangle never has zero or negative width.
                if (Cursor.X >= pageRect.Right)
                {
                    Cursor.X = pageRect.Left;
                    Cursor.Y += lineSize.Height;
                }
                double remainingWidth = pageRect.Right - Cursor.X;
                Rect textRect = new Rect(Cursor.X, Cursor.Y, remainingWidth, lineSize.Height);
                StringFormat format = new StringFormat();
                format.Alignment = alignment;

                // Width -1 measures the text as one unbroken line; that width sizes the background
                // and link rectangles and the cursor advance.
                Size size = _pdf.MeasureString(text, font, -1);
                // The fill starts at Cursor.X, which matches the drawn text only when it is
                // left-aligned, so other alignments get no background.
                if (alignment == HorizontalAlignment.Left && background != Colors.Transparent)
                {
                    Rect backgroundRect = new Rect(Cursor.X, Cursor.Y + 2, size.Width, lineSize.Height);
                    if (backgroundRect.Right > pageRect.Right)
                        backgroundRect.Width = pageRect.Right - Cursor.X;
                    _pdf.FillRectangle(background, backgroundRect);
                }


                // Link Setting
                if (currentLink != null && currentLink.NavigateUri != null)
                {
                    Rect linkRect = new Rect(Cursor.X, Cursor.Y + 2, size.Width, lineSize.Height);
                    if (linkRect.Right > pageRect.Right)
                        linkRect.Width = pageRect.Right - Cursor.X;

                    string link = currentLink.NavigateUri.ToString();
                    // Both link prefixes, "title:" and "topic:", are six characters long, so this
                    // keeps what follows them. Example: "topic:intro" gives "intro" and the target
                    // "#topic{intro}". Other URIs are used unchanged as the target name.
                    string localLink = link.Substring(6, link.Length - 6);
                    string targetID = link;

                    if (link.IndexOf("title:") >= 0)
                        targetID = string.Format("#topic{0}title{1}", id, localLink);
                    else if (link.IndexOf("topic:") >= 0)
                        targetID = string.Format("#topic{0}", localLink);

                    _pdf.AddLink(targetID, linkRect);
                }

                // DrawString returns the index of the first character that did not fit in the
                // one-line rectangle.
                int pos = _pdf.DrawString(text, font, color, textRect, format);
                // pos 0 means nothing fit; stopping there avoids looping forever on the same text.
                if (pos >= text.Length || pos == 0)
                {
                    // The cursor advances by the full single-line width so that the next run
                    // continues on the same line.
                    Cursor.X += size.Width;
                    if (addLineFeed)
                        AddLineFeed(font);
                    break;
                }
                // Example: if the first 40 characters fit, text becomes the rest of the string and
                // is drawn from the left edge of the next line.
                text = text.Substring(pos);
                Cursor.X = pageRect.Left;
                Cursor.Y += lineSize.Height;
                CheckForBottomOfPage();
            }
        }

        private void RenderText(string text, Font font, Color color, bool addLineFeed)
        {

            if (text == null)
                return;

            // Stores the base font before bold, italic or underline are added, for the line feeds
            // at paragraph and list-item ends.
            lastFont = font;
            if (color == Colors.Transparent)
                color = ((SolidColorBrush)_currentStyle.Foreground).Color;

            PdfFontStyle fs = PdfFontStyle.Regular;
            if (bold)
                fs |= PdfFontStyle.Bold;
            if (italic)
                fs |= PdfFontStyle.Italic;
            if (underline)
                fs |= PdfFontStyle.Underline;

            font = new Font(font.Name, font.Size, fs);

            // Each '\n' or '\r' only adds a line feed before drawing, so "\r\n" moves down two
            // lines. The characters themselves are still passed on in the text.
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                switch (c)
                {
                    case '\n':
                    case '\r':
                        AddLineFeed(font);
                        break;
                }
            }
            RenderParagraph(text, font, color, addLineFeed);
        }
    }
}
