/*
 * Extension helpers that pack a Color into an int and build a brush from a "#AARRGGBB" string.
 */
using System.Windows.Media;
using System;

namespace System.Windows.Media
{
    static class ColorExtensions
    {
        /// <summary>
        /// Alpha goes in the top byte, so an opaque color (A = 255) yields a negative int.
        /// </summary>
        public static int ToArgb(this Color color)
        {
            int argb = color.A << 24;
            argb += color.R << 16;
            argb += color.G << 8;
            argb += color.B;
            return argb;
        }

        /// <summary>
        /// Expects one leading character followed by eight hex digits in AARRGGBB order. The brush
        /// argument is not used, and shorter strings make Substring throw.
        /// </summary>
        public static SolidColorBrush FromString(this SolidColorBrush brush, string myColor)
        {
            return new SolidColorBrush(
                Color.FromArgb(Convert.ToByte(myColor.Substring(1, 2), 16),
                    Convert.ToByte(myColor.Substring(3, 2), 16),
                    Convert.ToByte(myColor.Substring(5, 2), 16),
                    Convert.ToByte(myColor.Substring(7, 2), 16)));
        }
    }
}
