using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows.Hosting;
using System.Xml.Linq;
using StbImageWriteSharp;

namespace HelpBurnerApplication.Tests
{
    // Starts the program through the plug-in host as a user does: a fresh documents folder and a fresh trial.
    static class ProgramSession
    {
        public static string Home { get; private set; }

        public static string Documents { get { return Path.Combine(Home, "Documents", "HelpBurner"); } }

        public static PluginHost Start(params string[] args)
        {
            NewHome();
            return Restart(args);
        }

        // a fresh HOME (documents folder and isolated storage) for this test
        public static void NewHome()
        {
            Home = Directory.CreateTempSubdirectory("hb-home").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (var f in store.GetFileNames()) store.DeleteFile(f);
        }

        // Starts the program again on the same documents folder and stored settings, as a new process: the classes
        // that load their file once (the library, the accounts) load it again.
        public static PluginHost Restart(params string[] args)
        {
            typeof(Library).GetField("library", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Storage.LoadLibrary());
            typeof(Accounts).GetField("accounts", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Storage.LoadAccounts());
            return PluginHost.Start(() => new App(), args);
        }

        // Dates the trial's start 8 days back and starts the program again: the trial has run out.
        public static PluginHost ExpireTrial(params string[] args)
        {
            IsolatedStorageSettings.ApplicationSettings["trialdate"] = DateTime.Now.AddDays(-8);
            IsolatedStorageSettings.ApplicationSettings.Save();
            return Restart(args);
        }

        // a black PNG of the given size in Home, for the open dialog to answer with
        public static string Png(int width = 40, int height = 30)
        {
            var path = Path.Combine(Home, "shot.png");
            var png = new MemoryStream();
            new ImageWriter().WritePng(new byte[width * height * 3], width, height, ColorComponents.RedGreenBlue, png);
            File.WriteAllBytes(path, png.ToArray());
            return path;
        }

        public static XDocument LibraryXml() { return XDocument.Load(Path.Combine(Documents, "library.xml")); }

        // a topic made with the editor's New topic button and the create dialog
        public static void NewTopic(PluginHost host, string title)
        {
            host.Execute("click EditTopic1Control/NewTopicButton");
            host.Execute("text CreateTopicControl/TitleBox " + title);
            host.Execute("click CreateTopicControl/CreateButton");
        }

        // saves an unsaved topic into the first project (and its first category)
        public static void SaveIntoFirstProject(PluginHost host)
        {
            host.Execute("click EditTopic1Control/SaveTopicButton");
            host.Execute("select SaveControl/Project 0");
            host.Execute("click SaveControl/SaveButton");
        }
    }
}
