using System.Windows;

namespace ExtendedExample
{
    /// <summary>
    /// A short Silverlight application showing the controls of C1.Silverlight.Extended on one page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            Startup += (s, e) => RootVisual = new MainPage();
        }
    }
}
