/*
 * Two plain data holders: a title with an integer index, and a title with a checked flag and its
 * XML element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace HelpBurnerApplication.UserControls
{
    public class SubTitleLinkData
    {
        public string Title { get; set; }
        public int index { get; set; }
    }

    public class RelatedTopicData
    {
        public bool Checked { get; set; }
        public string Title { get; set; }
        public XElement XElem { get; set; }
    }
}
