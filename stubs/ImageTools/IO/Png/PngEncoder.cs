// Stand-in for ImageTools' PngEncoder: writes a real PNG through StbImageWriteSharp.
using System.IO;
using StbImageWriteSharp;

namespace ImageTools.IO.Png
{
    public class PngEncoder
    {
        public void Encode(Image image, Stream stream)
        {
            new ImageWriter().WritePng(image.Pixels, image.Width, image.Height, ColorComponents.RedGreenBlueAlpha, stream);
        }
    }
}
