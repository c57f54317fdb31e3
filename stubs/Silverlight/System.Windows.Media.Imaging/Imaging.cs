// Stand-in for Silverlight 5's bitmaps: BitmapImage and WriteableBitmap decode real PNG/JPEG files (StbImageSharp);
// WriteableBitmap(UIElement, ...) would need a renderer, so it gives a blank bitmap of the element's size.
using System.IO;
using StbImageSharp;

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        internal int[] PixelData = new int[0]; // premultiplied ARGB, as Silverlight keeps them
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        public void SetSource(Stream streamSource)
        {
            var ms = new MemoryStream();
            streamSource.CopyTo(ms);
            var img = ImageResult.FromMemory(ms.ToArray(), ColorComponents.RedGreenBlueAlpha);
            PixelWidth = img.Width;
            PixelHeight = img.Height;
            PixelData = new int[img.Width * img.Height];
            for (int i = 0; i < PixelData.Length; i++)
            {
                int r = img.Data[i * 4], g = img.Data[i * 4 + 1], b = img.Data[i * 4 + 2], a = img.Data[i * 4 + 3];
                PixelData[i] = (a << 24) | ((r * a / 255) << 16) | ((g * a / 255) << 8) | (b * a / 255);
            }
            OnSourceSet();
        }

        internal virtual void OnSourceSet() { }
    }

    public sealed class BitmapImage : BitmapSource
    {
        Uri _uri;
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public Uri UriSource
        {
            get { return _uri; }
            // Unlike Silverlight, which fetches and decodes in the background and leaves
            // PixelWidth at 0 until ImageOpened, this setter decodes at once, so size and pixels
            // are ready when it returns and only the events are queued.
            set
            {
                _uri = value;
                if (value == null) return;
                try
                {
                    Stream s = null;
                    if (value.IsAbsoluteUri && value.IsFile) s = File.OpenRead(value.LocalPath);
                    else
                    {
                        var info = Application.GetResourceStream(value);
                        if (info != null) s = info.Stream;
                    }
                    if (s == null) throw new FileNotFoundException(value.OriginalString);
                    using (s) SetSource(s);
                }
                catch (Exception ex)
                {
                    var e = new ExceptionRoutedEventArgs { ErrorException = ex, OriginalSource = this };
                    Dispatcher.BeginInvoke(() => { if (ImageFailed != null) ImageFailed(this, e); });
                }
            }
        }

        internal override void OnSourceSet()
        {
            Dispatcher.BeginInvoke(() => { if (ImageOpened != null) ImageOpened(this, new RoutedEventArgs { OriginalSource = this }); });
        }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            PixelData = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
            PixelData = (int[])source.PixelData.Clone();
        }

        // Needs a renderer: a blank bitmap of the element's size.
        public WriteableBitmap(UIElement element, Transform transform) : this(Math.Max(1, (int)element.RenderSize.Width), Math.Max(1, (int)element.RenderSize.Height)) { }

        public int[] Pixels { get { return PixelData; } }
    }
}
