using System.Windows.Hosting;

namespace ExtendedExample
{
    /// <summary>
    /// The start: hands the example's application to the plug-in host of the Silverlight stand-in.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            return PluginHost.Run(() => new App(), args);
        }
    }
}
