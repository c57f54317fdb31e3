// Stand-in for the HelpBurner screen capture plug-in, COM object "HelpBurner.ScreenCapture": a capture device, so not
// rebuilt; TakeShot writes a blank (white) PNG the size of the host's screen and returns its path.
using System.IO;
using StbImageWriteSharp;

namespace HelpBurner
{
    public class ScreenCapture
    {
        public string TakeShot()
        {
            var content = System.Windows.Application.Current.Host.Content;
            int w = (int)content.ActualWidth, h = (int)content.ActualHeight;
            var pixels = new byte[w * h * 3];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = 255;
            var path = Path.Combine(Path.GetTempPath(), "capture-" + System.Guid.NewGuid().ToString("N") + ".png");
            using (var f = File.Create(path))
                new ImageWriter().WritePng(pixels, w, h, ColorComponents.RedGreenBlue, f);
            return path;
        }
    }
}
