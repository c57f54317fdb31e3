/*
 * Search hit holding a topic's title, its tags and the topic's XML element.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace HelpBurnerApplication.ViewModel
{
    public class SearchResult
    {
        #region Public Properties

        public string Title { get; set; }

        public List<string> Tags { get; set; }

        public XElement XTopic { get; set; }

        #endregion Public Properties
    }
}
