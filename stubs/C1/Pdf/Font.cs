// Stand-in for ComponentOne's C1.Silverlight.Pdf fonts (Font, PdfFontStyle): PDFsharp fonts from Debian's fonts-liberation.
using System;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace C1.Silverlight.Pdf
{
    [Flags]
    public enum PdfFontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4 }

    public class Font
    {
        XFont _xfont;

        public Font(string name, double size) : this(name, size, PdfFontStyle.Regular) { }

        public Font(string name, double size, PdfFontStyle style)
        {
            Name = name;
            Size = size;
            Style = style;
        }

        public string Name { get; private set; }
        public double Size { get; private set; }
        internal PdfFontStyle Style { get; private set; }

        internal XFont XFont
        {
            get
            {
                if (_xfont == null)
                {
                    LiberationFontResolver.Install();
                    _xfont = new XFont(Name, Size, (XFontStyleEx)(int)Style);
                }
                return _xfont;
            }
        }
    }

    // Arial/Helvetica/sans -> Liberation Sans, Times/serif -> Liberation Serif, Courier/mono -> Liberation Mono.
    internal class LiberationFontResolver : IFontResolver
    {
        const string Folder = "/usr/share/fonts/truetype/liberation";
        static readonly object _lock = new object();

        internal static void Install()
        {
            lock (_lock)
                if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new LiberationFontResolver();
        }

        /// <summary>
        /// Any family name resolves to one of three Liberation faces here, so a face such as
        /// Verdana draws with Liberation Sans metrics, while the library uses the font it is given.
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var f = (familyName ?? "").ToLowerInvariant();
            var face = f.Contains("courier") || f.Contains("mono") ? "LiberationMono"
                : (f.Contains("times") || f.Contains("serif")) && !f.Contains("sans") ? "LiberationSerif"
                : "LiberationSans";
            var style = bold && italic ? "BoldItalic" : bold ? "Bold" : italic ? "Italic" : "Regular";
            return new FontResolverInfo(face + "-" + style);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(Folder, faceName + ".ttf"));
        }
    }
}
