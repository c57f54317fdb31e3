namespace HelpBurnerApplication.Publishing
{
    /// <summary>
    /// Display name of a publishing template, paired with its path. Name is a property so that
    /// the publish dialog's template list can show it.
    /// </summary>
    public class Template
    {
        public string Name { get; set; }
        public string Path;
    }
}
