// The start: hands the program's App to the plug-in host of the Silverlight stand-in.
using System.Windows.Hosting;

static class Program
{
    static int Main(string[] args)
    {
        return PluginHost.Run(() => new HelpBurnerApplication.App(), args);
    }
}
