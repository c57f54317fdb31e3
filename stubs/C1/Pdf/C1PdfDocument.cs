// Stand-in for ComponentOne's C1PdfDocument (C1.Silverlight.Pdf): draws in points from the page's top left and
// writes a real PDF through PDFsharp. Targets and links are matched up when the document is saved.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using StbImageWriteSharp;

namespace C1.Silverlight.Pdf
{
    public class C1PdfDocument
    {
        readonly PdfDocument _doc = new PdfDocument();
        readonly Dictionary<string, Tuple<PdfPage, double>> _targets = new Dictionary<string, Tuple<PdfPage, double>>();
        readonly List<Tuple<PdfPage, Rect, string>> _links = new List<Tuple<PdfPage, Rect, string>>();
        readonly List<PdfOutline> _bookmarks = new List<PdfOutline>(); // the last bookmark of each level
        XGraphics _gfx;
        PdfPage _gfxPage;
        int _current;

        public C1PdfDocument()
        {
            Pages = new PageCollection(this);
            DocumentInfo = new DocumentInfo();
            ViewerPreferences = new ViewerPreferences();
            AddPdfPage(0);
        }

        /// <summary>
        /// In this stub every page is a fixed 612 by 792 point rectangle, whereas in the library
        /// the page rectangle follows the document's paper size and orientation.
        /// </summary>
        public Rect PageRectangle { get { return new Rect(0, 0, 612, 792); } }
        public PageCollection Pages { get; private set; }
        public DocumentInfo DocumentInfo { get; private set; }
        public ViewerPreferences ViewerPreferences { get; private set; }

        public int CurrentPage
        {
            get { return _current; }
            set { _current = Math.Max(0, Math.Min(value, _doc.PageCount - 1)); }
        }

        PdfPage Page { get { return _doc.Pages[_current]; } }

        XGraphics Gfx
        {
            get
            {
                if (_gfxPage != Page)
                {
                    EndGraphics();
                    _gfxPage = Page;
                    _gfx = XGraphics.FromPdfPage(_gfxPage, XGraphicsPdfPageOptions.Append);
                }
                return _gfx;
            }
        }

        void EndGraphics()
        {
            if (_gfx != null) _gfx.Dispose();
            _gfx = null;
            _gfxPage = null;
        }

        internal void AddPdfPage(int index)
        {
            var page = _doc.Pages.Insert(index, new PdfPage());
            page.Width = XUnit.FromPoint(PageRectangle.Width);
            page.Height = XUnit.FromPoint(PageRectangle.Height);
        }

        // Adds a page at the end and makes it current.
        public void NewPage()
        {
            AddPdfPage(_doc.PageCount);
            _current = _doc.PageCount - 1;
        }

        static XColor ToX(Color c) { return XColor.FromArgb(c.A, c.R, c.G, c.B); }
        static XRect ToX(Rect r) { return new XRect(r.X, r.Y, r.Width, r.Height); }

        public int DrawString(string text, Font font, Color color, Rect rc)
        {
            return DrawString(text, font, color, rc, new StringFormat());
        }

        // Draws as many lines as the rectangle holds, wrapped at word breaks; returns the index of the first character not drawn.
        public int DrawString(string text, Font font, Color color, Rect rc, StringFormat format)
        {
            var lines = new List<string>();
            double lh = font.XFont.GetHeight();
            int end = Wrap(text ?? "", font.XFont, rc.Width, Math.Max(1, (int)(rc.Height / lh + 0.01)), lines);
            var brush = new XSolidBrush(ToX(color));
            double y = rc.Y;
            foreach (var line in lines)
            {
                double x = rc.X, w = Measure(line, font.XFont);
                if (format.Alignment == HorizontalAlignment.Center) x += (rc.Width - w) / 2;
                else if (format.Alignment == HorizontalAlignment.Right) x += rc.Width - w;
                if (line.Length > 0) Gfx.DrawString(line, font.XFont, brush, x, y, XStringFormats.TopLeft);
                y += lh;
            }
            return end;
        }

        // The size of the text wrapped at width (no wrapping when width <= 0).
        public Size MeasureString(string text, Font font, double width)
        {
            var lines = new List<string>();
            Wrap(text ?? "", font.XFont, width > 0 ? width : -1, int.MaxValue, lines);
            double w = 0;
            foreach (var line in lines) w = Math.Max(w, Measure(line, font.XFont));
            if (width <= 0 && lines.Count == 1) w = Measure(text.TrimEnd('\n', '\r'), font.XFont); // one unwrapped line keeps its trailing spaces
            return new Size(w, lines.Count * font.XFont.GetHeight());
        }

        static XGraphics _measure;

        static double Measure(string s, XFont font)
        {
            if (_measure == null) _measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
            return s.Length == 0 ? 0 : _measure.MeasureString(s, font).Width;
        }

        // Breaks text into at most maxLines lines that fit width (no limit when negative); returns the index where the text left over starts.
        static int Wrap(string text, XFont font, double width, int maxLines, List<string> lines)
        {
            int i = 0;
            while (i < text.Length && lines.Count < maxLines)
            {
                int j = i, lastBreak = -1;
                while (j < text.Length && text[j] != '\n' && (width < 0 || Measure(text.Substring(i, j - i + 1).TrimEnd(' ', '\r'), font) <= width))
                    if (text[j++] == ' ') lastBreak = j;
                int next;
                if (j < text.Length && text[j] != '\n')
                {
                    if (lastBreak > i) j = lastBreak;
                    else if (j == i) j = i + 1; // not even one character fits: draw it anyway
                    next = j;
                    while (next < text.Length && text[next] == ' ') next++;
                }
                else next = j < text.Length ? j + 1 : j;
                lines.Add(text.Substring(i, j - i).TrimEnd(' ', '\r'));
                i = next;
            }
            return i;
        }

        public void DrawLine(Pen pen, double x1, double y1, double x2, double y2)
        {
            Gfx.DrawLine(new XPen(ToX(pen.Color), pen.Width), x1, y1, x2, y2);
        }

        public void FillRectangle(Color color, Rect rc)
        {
            Gfx.DrawRectangle(new XSolidBrush(ToX(color)), ToX(rc));
        }

        public void DrawImage(WriteableBitmap img, Rect rc)
        {
            DrawImage(img, rc, ContentAlignment.TopLeft, Stretch.Fill);
        }

        // Stretch.Uniform keeps the aspect ratio and places the image in rc by align; any other stretch fills rc.
        public void DrawImage(WriteableBitmap img, Rect rc, ContentAlignment align, Stretch stretch)
        {
            if (img.PixelWidth == 0 || img.PixelHeight == 0) return;
            if (stretch == Stretch.Uniform)
            {
                double s = Math.Min(rc.Width / img.PixelWidth, rc.Height / img.PixelHeight);
                double w = img.PixelWidth * s, h = img.PixelHeight * s;
                int col = (int)align % 3, row = (int)align / 3;
                rc = new Rect(rc.X + (rc.Width - w) * col / 2, rc.Y + (rc.Height - h) * row / 2, w, h);
            }
            Gfx.DrawImage(XImage.FromStream(ToPng(img)), ToX(rc));
        }

        // Silverlight keeps premultiplied ARGB; PDFsharp takes a PNG.
        static Stream ToPng(WriteableBitmap img)
        {
            var px = img.Pixels;
            var rgba = new byte[px.Length * 4];
            for (int i = 0; i < px.Length; i++)
            {
                int p = px[i], a = (p >> 24) & 255;
                for (int k = 0; k < 3; k++)
                {
                    int c = (p >> (16 - 8 * k)) & 255;
                    rgba[i * 4 + k] = (byte)(a == 0 ? 0 : Math.Min(255, (c * 255 + a - 1) / a));
                }
                rgba[i * 4 + 3] = (byte)a;
            }
            var ms = new MemoryStream();
            new ImageWriter().WritePng(rgba, img.PixelWidth, img.PixelHeight, ColorComponents.RedGreenBlueAlpha, ms);
            ms.Position = 0;
            return ms;
        }

        // level 0 is the top; a deeper level hangs under the last bookmark one level up.
        public void AddBookmark(string text, int level, double y)
        {
            level = Math.Max(0, Math.Min(level, _bookmarks.Count));
            var parent = level == 0 ? _doc.Outlines : _bookmarks[level - 1].Outlines;
            var outline = parent.Add(text, Page, true);
            outline.Top = Page.Height.Point - y;
            _bookmarks.RemoveRange(level, _bookmarks.Count - level);
            _bookmarks.Add(outline);
        }

        public void AddTarget(string name, Rect rc)
        {
            _targets[name] = Tuple.Create(Page, rc.Y);
        }

        // A name of a target (AddTarget, before or after) makes a link inside the document; anything else is a web address.
        public void AddLink(string name, Rect rc)
        {
            _links.Add(Tuple.Create(Page, rc, name));
        }

        public void Save(Stream stream)
        {
            EndGraphics();
            foreach (var l in _links)
            {
                double h = l.Item1.Height.Point;
                var area = new PdfRectangle(new XRect(l.Item2.X, h - l.Item2.Bottom, l.Item2.Width, l.Item2.Height));
                Tuple<PdfPage, double> t;
                if (_targets.TryGetValue(l.Item3, out t))
                    l.Item1.AddDocumentLink(area, IndexOf(t.Item1) + 1, new XPoint(0, t.Item1.Height.Point - t.Item2));
                else if (!l.Item3.StartsWith("#"))
                    l.Item1.AddWebLink(area, l.Item3);
            }
            _links.Clear();
            if (DocumentInfo.Title != null) _doc.Info.Title = DocumentInfo.Title;
            if (DocumentInfo.Creator != null) _doc.Info.Creator = DocumentInfo.Creator;
            if (DocumentInfo.Keywords != null) _doc.Info.Keywords = DocumentInfo.Keywords;
            if (DocumentInfo.CreationDate != default(DateTime)) _doc.Info.CreationDate = DocumentInfo.CreationDate;
            _doc.ViewerPreferences.FitWindow = ViewerPreferences.FitWindow;
            _doc.Save(stream, false);
        }

        int IndexOf(PdfPage page)
        {
            for (int i = 0; i < _doc.PageCount; i++)
                if (_doc.Pages[i] == page) return i;
            return 0;
        }
    }

    public class PageCollection
    {
        readonly C1PdfDocument _owner;
        internal PageCollection(C1PdfDocument owner) { _owner = owner; }

        // Inserts a blank page at index; the current page stays the same index.
        public void Insert(int index) { _owner.AddPdfPage(index); }
    }

    public class DocumentInfo
    {
        public string Title { get; set; }
        public string Creator { get; set; }
        /// <summary>
        /// Save never copies Producer into the PDF in this stub, unlike the library's document
        /// info, which writes it into the file.
        /// </summary>
        public string Producer { get; set; }
        public string Keywords { get; set; }
        public DateTime CreationDate { get; set; }
    }

    public class ViewerPreferences
    {
        public bool FitWindow { get; set; }
    }
}
