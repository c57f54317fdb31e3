using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows.Hosting;

namespace HelpBurnerApplication.Tests
{
    // Starts the program through the plug-in host as a user does: a fresh documents folder and a fresh trial.
    static class ProgramSession
    {
        public static string Home { get; private set; }

        public static string Documents { get { return Path.Combine(Home, "Documents", "HelpBurner"); } }

        public static PluginHost Start(params string[] args)
        {
            Home = Directory.CreateTempSubdirectory("hb-home").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (var f in store.GetFileNames()) store.DeleteFile(f);
            return Restart(args);
        }

        // Starts the program again on the same documents folder and stored settings, as a new process: the classes
        // that load their file once (the library, the accounts) load it again.
        public static PluginHost Restart(params string[] args)
        {
            typeof(Library).GetField("library", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Storage.LoadLibrary());
            typeof(Accounts).GetField("accounts", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Storage.LoadAccounts());
            return PluginHost.Start(() => new App(), args);
        }
    }
}
