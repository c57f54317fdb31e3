// Stand-in for ImageTools' Image and its WriteableBitmap.ToImage() extension: the bitmap's pixels as straight RGBA.
using System.IO;
using System.Windows.Media.Imaging;
using ImageTools.IO.Png;

namespace ImageTools
{
    public class Image
    {
        internal Image(int width, int height, byte[] pixels) { Width = width; Height = height; Pixels = pixels; }

        public int Width { get; private set; }
        public int Height { get; private set; }
        internal byte[] Pixels { get; private set; } // RGBA, not premultiplied

        // The image as a PNG stream, at its start.
        public Stream ToStream()
        {
            var ms = new MemoryStream();
            new PngEncoder().Encode(this, ms);
            ms.Position = 0;
            return ms;
        }
    }

    public static class ImageExtensions
    {
        // Silverlight's pixels are premultiplied ARGB ints; rounding up undoes the stand-in's premultiplying exactly.
        public static Image ToImage(this WriteableBitmap bitmap)
        {
            var px = bitmap.Pixels;
            var rgba = new byte[px.Length * 4];
            for (int i = 0; i < px.Length; i++)
            {
                int p = px[i], a = (p >> 24) & 255;
                for (int k = 0; k < 3; k++)
                    rgba[i * 4 + k] = (byte)(a == 0 ? 0 : System.Math.Min(255, (((p >> (16 - 8 * k)) & 255) * 255 + a - 1) / a));
                rgba[i * 4 + 3] = (byte)a;
            }
            return new Image(bitmap.PixelWidth, bitmap.PixelHeight, rgba);
        }
    }
}
