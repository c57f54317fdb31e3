// Stand-in for ComponentOne's C1.Silverlight.Pdf drawing helpers: Pen, StringFormat, ContentAlignment.
using System.Windows;
using System.Windows.Media;

namespace C1.Silverlight.Pdf
{
    public enum ContentAlignment { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    public class Pen
    {
        public Pen(Color color) { Color = color; }
        internal readonly Color Color;
        /// <summary>
        /// Every pen here is one point wide; the library's Pen carries a settable width.
        /// </summary>
        internal readonly double Width = 1;
    }

    public class StringFormat
    {
        public HorizontalAlignment Alignment { get; set; }
    }
}
