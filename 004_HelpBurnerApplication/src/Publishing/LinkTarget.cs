/*
 * Pairs a link target ID with a page number, both given to the constructor.
 */
namespace HelpBurnerApplication.Publishing
{
    public class LinkTarget
    {
        public string targetID;
        public int pageNumber;

        public LinkTarget(string target, int page)
        {
            targetID = target;
            pageNumber = page;
        }
    }
}
