/*
 * Checks the page shown for each way the program can start: the installer in the browser, the
 * installed notice once it is installed, and out of browser the main page. In the out-of-browser
 * case the help templates are unpacked into the documents folder and the window width is stored on
 * quit.
 */
using System.IO;
using System.Windows;
using Xunit;

namespace HelpBurnerApplication.Tests
{
    public class StartTests
    {
        [Fact]
        public void InTheBrowserTheInstallerInstallsTheProgram()
        {
            var host = ProgramSession.Start();
            Assert.IsType<Installer>(host.App.RootVisual);
            // Installing completes at once, with no error recorded.
            host.Execute("click InstallButton");
            Assert.Equal(InstallState.Installed, host.App.InstallState);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void InstalledInTheBrowserShowsInstalled()
        {
            var host = ProgramSession.Start("--installed");
            Assert.IsType<Installed>(host.App.RootVisual);
        }

        [Fact]
        public void OutOfBrowserShowsMainPageAndUnpacksTheTemplates()
        {
            var host = ProgramSession.Start("--out-of-browser", "--elevated");
            Assert.IsType<MainPage>(host.App.RootVisual);
            // The dump lists controls by type, name and state, so the library control must be
            // present and the editing panel must start collapsed.
            var dump = host.Execute("dump");
            Assert.Contains("Library2Control #LibraryControl", dump);
            Assert.Contains("StackPanel #EditTopicPanel [collapsed]", dump);
            Assert.True(File.Exists(Path.Combine(ProgramSession.Documents, "Templates", "HTML", "E-mail", "topic.html")));
            host.Execute("quit");
            Assert.True(host.HasQuit);
            Assert.Equal(1024.0, System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["window-width"]);
            Assert.Empty(host.Errors);
        }
    }
}
