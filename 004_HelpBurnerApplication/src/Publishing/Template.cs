namespace HelpBurnerApplication.Publishing
{
    /// <summary>
    /// Display name of a publishing template, paired with its path.
    /// </summary>
    public class Template
    {
        public string Name;
        public string Path;
    }
}
