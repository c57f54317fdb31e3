/*
 * Drives the running program through a PluginHost with text commands ("text", "click", "select",
 * "answer", "dump", "wait", "quit") and then checks library.xml, the topic files on disk and the
 * controls the host finds by path. Every test opens its own session through ProgramSession with
 * the same two flags. The helpers build a project "Proj" with a category "Cat" and one saved
 * topic, which the library, recent-list, open-date and search tests start from. The trial, exit
 * and help tests need no topic and start from a bare session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Hosting;
using System.Windows.Threading;
using System.Xml.Linq;
using Xunit;

namespace HelpBurnerApplication.Tests
{
    // The library, search, licence, exit and help jobs of the program, driven through the host.
    public class LibraryTests
    {
        /// <summary>
        /// Every test in this class starts the session with the same two flags, so the only
        /// differences between runs come from the commands each test sends.
        /// </summary>
        static PluginHost Start()
        {
            return ProgramSession.Start("--out-of-browser", "--elevated");
        }

        /// <summary>
        /// Commands run in the order given and their returned text is dropped, so a test that needs
        /// a command's output calls host.Execute itself. Unlike PublishingTests.Run, this helper
        /// does not check host.Errors afterwards.
        /// </summary>
        static void Run(PluginHost host, params string[] lines)
        {
            foreach (var line in lines) host.Execute(line);
        }

        // A new project "Proj" with a category "Cat" holding a saved topic of the given title.
        static PluginHost StartWithTopic(string title)
        {
            var host = Start();
            // The name box is filled before each button, so the project is named Proj and the
            // category Cat. The project is created before the category.
            Run(host, "text LibraryControl/NameBox Proj", "click LibraryControl/NewProjectButton",
                "text LibraryControl/NameBox Cat", "click LibraryControl/NewCategoryButton");
            ProgramSession.NewTopic(host, title);
            ProgramSession.SaveIntoFirstProject(host);
            return host;
        }

        /// <summary>
        /// Only Visibility.Visible counts as shown; Collapsed gives false.
        /// </summary>
        static bool Shown(PluginHost host, string path)
        {
            return host.Find(path).Visibility == Visibility.Visible;
        }

        [Fact]
        public void TheLibraryMakesProjectsAndCategoriesRenamesAndCopiesAndDeletesTopics()
        {
            var host = StartWithTopic("Hello world");
            // Copies the saved topic, renames the category to Renamed and deletes the first topic
            // button (#0). If that delete removes the original, only the copy is left.
            Run(host, "click LibraryControl/TopicButtons/CopyButton",
                "text LibraryControl/NameBox Renamed", "click LibraryControl/RenameCategoryButton",
                "click LibraryControl/TopicButtons#0/DeleteButton");

            // Single throws unless exactly one Topic remains under a category named Renamed. It
            // fails if the delete left both topics, or if the rename never reached library.xml.
            var topic = ProgramSession.LibraryXml().Descendants("Category").Single(c => (string)c.Attribute("Name") == "Renamed").Elements("Topic").Single();
            // The surviving topic must carry ID 2 both in library.xml and in its own
            // Topics/2/topic.xml, so the library entry and the topic file agree.
            Assert.Equal("2", (string)topic.Attribute("ID"));
            Assert.Equal("2", XDocument.Load(Path.Combine(ProgramSession.Documents, "Topics", "2", "topic.xml")).Root.Element("ID").Value);

            // The toggle switches the library panel between exactly two widths: 50 after the first
            // click and 250 after the second.
            var libraryControl = (FrameworkElement)host.Find("LibraryControl");
            host.Execute("click LibraryControl/ToggleButton");
            Assert.Equal(50d, libraryControl.Width);
            host.Execute("click LibraryControl/ToggleButton");
            Assert.Equal(250d, libraryControl.Width);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void ARecentTopicNamesItsCategory()
        {
            var host = StartWithTopic("Hello world");
            // Opening the topic puts it in the recent list, whose Categories text must name the
            // one category it was saved into.
            Run(host, "click LibraryControl/TopicName", "click LibraryControl/RecentButton");
            var recent = (IEnumerable<TopicListData>)((ItemsControl)host.Find("RecentTopicList")).ItemsSource;
            Assert.Equal("Cat", recent.Single().Categories);
        }

        [Fact]
        public void OpeningATopicAgainStoresItsNewOpenDate()
        {
            StartWithTopic("Hello world");
            var library = ProgramSession.LibraryXml();
            // Backdates OpenDate to a fixed past day and writes library.xml directly, so a date of
            // today after the restart can only come from reopening the topic.
            library.Descendants("Topic").Single().SetAttributeValue("OpenDate", new DateTime(2000, 1, 1).ToString());
            library.Save(Path.Combine(ProgramSession.Documents, "library.xml"));

            // Restart reads the edited library.xml back from disk. Opening the topic must then
            // store the current date.
            Run(ProgramSession.Restart("--out-of-browser", "--elevated"), "click LibraryControl/TopicName");
            // Only the date part is compared, so the time of day the topic is opened does not
            // matter.
            Assert.Equal(DateTime.Today, DateTime.Parse((string)ProgramSession.LibraryXml().Descendants("Topic").Single().Attribute("OpenDate")).Date);
        }

        [Fact]
        public void AnUnreadableLibraryOrAccountsFileIsNotOverwritten()
        {
            ProgramSession.NewHome();
            Directory.CreateDirectory(ProgramSession.Documents);
            string library = Path.Combine(ProgramSession.Documents, "library.xml"), accounts = Path.Combine(ProgramSession.Documents, "accounts.xml");
            // Both files are written as cut-off XML that cannot be parsed, before the program
            // first starts in this home.
            File.WriteAllText(library, "<Projects><Project Name=\"Proj\">");
            File.WriteAllText(accounts, "<Accounts><Account ID=\"1\"");
            var host = ProgramSession.Restart("--out-of-browser", "--elevated");
            Run(host, "text LibraryControl/NameBox Other", "click LibraryControl/NewProjectButton");
            ProgramSession.NewTopic(host, "Hello");
            // Creating a project, saving and publishing a topic, and adding an account each give
            // the program a chance to write library.xml or accounts.xml.
            Run(host, "click EditTopic1Control/SaveTopicButton", "click SaveControl/SaveButton", "click EditTopic1Control/PublishButton", "click AccountsButton", "click AddAccount",
                "text AccountUrl http://127.0.0.1:1", "text AccountUsername ann", "text AccountPassword secret", "click Accounts/DoneButton");
            // Both files must still hold their broken text byte for byte, and no error may be
            // raised.
            Assert.Equal("<Projects><Project Name=\"Proj\">", File.ReadAllText(library));
            Assert.Equal("<Accounts><Account ID=\"1\"", File.ReadAllText(accounts));
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void SearchFindsATopicFromTwoLettersAndOpensIt()
        {
            var host = StartWithTopic("Hello world");
            ProgramSession.NewTopic(host, "Other");
            // One letter leaves the results popup closed. The three letters that follow fill the
            // list with the topic whose title contains them.
            host.Execute("text Search/SearchBox w");
            Assert.Contains("Popup #ResultsPopup [closed]", host.Execute("dump Search"));
            host.Execute("text Search/SearchBox wor");
            Assert.Contains("ListBoxItem \"Hello world\"", host.Execute("dump Search/ResultsList"));
            // A Cancel answer is queued for a message box before the first result is selected. The
            // editor must then show the chosen topic's title.
            Run(host, "answer message Cancel", "select Search/ResultsList 0");
            Assert.Equal("Hello world", ((TextBox)host.Find("EditTopic1Control/TitleTextBox")).Text);
        }

        [Fact]
        public void SearchingAnEmptyLibraryShowsNoError()
        {
            var host = Start();
            // The search runs with no project or topic at all. The dump of the whole host must
            // contain no ErrorWindow.
            host.Execute("text Search/SearchBox he");
            Assert.DoesNotContain("ErrorWindow", host.Execute("dump"));
        }

        [Fact]
        public void TheTrialRemindsEveryFiveMinutes()
        {
            var host = Start();
            // Single fails unless exactly one dispatcher timer has a five-minute interval.
            var timer = Dispatcher.Current.Timers.Single(t => t.Interval == TimeSpan.FromMinutes(5));
            // Setting Due to now and waiting zero makes the timer fire at once instead of after
            // five minutes.
            timer.Due = DateTime.UtcNow;
            host.Execute("wait 0");
            Assert.True(Shown(host, "TrialPopup"));
            host.Execute("click DismissButton");
            Assert.False(Shown(host, "TrialPopup"));
            // Dismissing hides the popup but leaves the timer enabled, so the reminder comes again
            // five minutes later.
            Assert.True(timer.IsEnabled);
        }

        [Fact]
        public void AnExpiredTrialAsksForAKeyAndRefusesAWrongOne()
        {
            Start();
            // ExpireTrial returns a host, started with the same flags, in which the trial is over.
            // The register popup is already showing, with the expired title.
            var host = ProgramSession.ExpireTrial("--out-of-browser", "--elevated");
            Assert.True(Shown(host, "RegisterPopup"));
            Assert.Contains("EVALUATION EXPIRED", host.Execute("dump RegisterPopupTitle"));

            // The key is accepted as input but refused on register: the reply is a message
            // starting "Oops!", the popup stays open and LicenseManager still reports a trial.
            Run(host, "text RegisterName Someone", "text RegisterKey ABCD-EFGH-1234-5678-9ABC-DEF0");
            Assert.StartsWith("message: Oops!", host.Execute("click RegisterButton"));
            Assert.True(Shown(host, "RegisterPopup"));
            Assert.True(LicenseManager.IsTrial());
        }

        [Fact]
        public void ClosingWithAnUnsavedTopicAsksFirst()
        {
            var host = Start();
            ProgramSession.NewTopic(host, "Unsaved");
            // Only one Cancel is queued. The first quit uses it and the program stays open; the
            // second quit has no queued answer and ends with HasQuit set.
            host.Execute("answer message Cancel");
            Assert.Equal("message: Exit HelpBurner without saving your current topic? -> Cancel", host.Execute("quit"));
            Assert.False(host.HasQuit);
            host.Execute("quit");
            Assert.True(host.HasQuit);
        }

        [Fact]
        public void TheHelpMenuOpensItsPagesAndTheRegisterPopup()
        {
            var host = Start();
            // Each of the five menu entries is chosen after a fresh click on HelpButton. The click
            // and select outputs are joined, so the click must return nothing and the select a
            // single navigate line.
            var pages = Enumerable.Range(0, 5).Select(i => host.Execute("click HelpButton") + host.Execute("select HelpPopupMenu " + i)).ToList();
            // Every page opens in a new window (_blank), and entries 2 and 3 lead to the same
            // address.
            Assert.Equal(new[] { "http://www.product.example/help", "http://www.product.example/support.html", "http://getsatisfaction.com/exampleproduct",
                "http://getsatisfaction.com/exampleproduct", "http://www.product.example" }.Select(url => "navigate: " + url + " _blank"), pages);

            // Entry 5 opens the register popup instead of a page, with the register title rather
            // than the expired one.
            Run(host, "click HelpButton", "select HelpPopupMenu 5");
            Assert.True(Shown(host, "RegisterPopup"));
            Assert.Contains("REGISTER HELPBURNER", host.Execute("dump RegisterPopupTitle"));
        }
    }
}
