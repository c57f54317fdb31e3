/*
 * Link data for a related topic: draft flag, folder, title and file name.
 */
namespace HelpBurnerApplication.Publishing
{
    public class RelatedTopic
    {
        public bool Draft;
        public string Folder;
        public string Title;
        public string WebSafeFileName;
    }
}
