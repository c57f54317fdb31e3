using System.IO;
using System.Windows.Resources;

namespace System.Windows.Media.Imaging
{
    static class BitmapImageExtensions
    {
        /// <summary>
        /// Loads the image from a resource shipped with the program, by its path ("Images/blog.png").
        /// </summary>
        public static BitmapImage GetBitmapImageFromResource(this BitmapImage image, string path)
        {
            StreamResourceInfo sri = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            using (Stream stream = sri.Stream)
            {
                image.SetSource(stream);
            }
            return image;
        }
    }
}
