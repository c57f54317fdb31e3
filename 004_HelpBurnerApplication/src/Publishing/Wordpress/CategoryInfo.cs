/*
 * Struct holding a category's name, ID, parent ID, description and URLs; assignment copies it.
 */
using System.Xml.Serialization;

namespace HelpBurnerApplication.Publishing.Wordpress
{
    public struct CategoryInfo
    {
        public string categoryName { get; set; }
        public string categoryid;
        public string parentid;
        public string description;
        public string htmlurl;
        public string rssurl;
    }
}
