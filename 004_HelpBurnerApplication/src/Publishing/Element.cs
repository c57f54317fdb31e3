/*
 * Content element of a topic, holding number, type, title, HTML and image data; a new element is
 * etUnknown with an empty ElementImage.
 */
using System.IO;
using System.Windows;

namespace HelpBurnerApplication.Publishing
{
    public class Element
    {
        public Element()
        {
            elementType = ElementType.etUnknown;
            Image = new ElementImage();
        }

        public int Number;
        public ElementType elementType;
        public string Title;
        public string Html;
        public ElementImage Image;
    }

    public class ElementImage
    {
        public string Path;
        public string ExportPath;
        public Point Size;
    }
}
