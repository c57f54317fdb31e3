// Stands in for C1.Silverlight's WebColor: reads "#AARRGGBB", "#RRGGBB", "#RGB" (the '#' optional) or a colour name.
using System;
using System.Globalization;
using System.Windows.Media;

namespace C1.Silverlight
{
    public static class WebColor
    {
        public static Color ToColor(string color) { return ToColor(color, 0xFF); }

        // alpha is used when the text carries none.
        public static Color ToColor(string color, byte alpha)
        {
            var s = (color ?? "").Trim().TrimStart('#');
            uint v;
            if (s.Length == 3) s = new string(new[] { s[0], s[0], s[1], s[1], s[2], s[2] });
            if ((s.Length == 6 || s.Length == 8) && uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
                return Color.FromArgb(s.Length == 8 ? (byte)(v >> 24) : alpha, (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            var named = System.Drawing.Color.FromName(s);
            if (!named.IsKnownColor) throw new FormatException("Not a colour: " + color);
            return Color.FromArgb(named.A, named.R, named.G, named.B);
        }
    }
}
