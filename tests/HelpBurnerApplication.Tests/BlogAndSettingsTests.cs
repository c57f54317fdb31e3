/*
 * Drives the whole program through PluginHost text commands to check blog publishing, blog account
 * handling, saved settings and the trial lock. Most tests start from StartWithSavedTopic, which
 * creates and saves a topic with some images. PublishDialogWithAccount then points an account at a
 * local BlogServer, so publishing goes over loopback. Background work is awaited with WaitUntil,
 * which polls a condition between host waits. Where a test needs a set reply, CannedServer answers
 * every request with a fixed body and records each request body so the tests can check what the
 * request code wrote.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Hosting;
using System.Xml.Linq;
using Blog;
using HelpBurnerApplication.Publishing;
using HelpBurnerApplication.Publishing.Helpers;
using HelpBurnerApplication.Publishing.Wordpress;
using Xunit;

namespace HelpBurnerApplication.Tests
{
    public class BlogAndSettingsTests
    {
        /// <summary>
        /// Starts the program with the two flags used throughout, creates a topic titled "Getting
        /// started", inserts images PNG files through the element toolbar and saves it. Each image
        /// needs its own "answer open" command, given before the toolbar click that asks for a
        /// file. Both save clicks are needed: the topic's own save button and then the one in
        /// SaveControl. With images 0 the topic has text only.
        /// </summary>
        static PluginHost StartWithSavedTopic(int images = 0)
        {
            var host = ProgramSession.Start("--out-of-browser", "--elevated");
            ProgramSession.NewTopic(host, "Getting started");
            for (int i = 0; i < images; i++)
            {
                host.Execute("answer open " + ProgramSession.Png());
                host.Execute("click ElementToolbar/ImageButton");
            }
            host.Execute("click SaveTopicButton");
            host.Execute("click SaveControl/SaveButton");
            return host;
        }

        // the publish dialog set to blog, with an account on the blog added in its Accounts panel
        static PluginHost PublishDialogWithAccount(BlogServer blog, string password)
        {
            // ten images: the placeholder of image 1 must not match the start of image 10's
            var host = StartWithSavedTopic(images: 10);
            // The blog format is chosen as index 2 of FormatComboBox before the account panel is
            // opened, so the account is entered with that format selected.
            host.Execute("click EditTopic1Control/PublishButton");
            host.Execute("select FormatComboBox 2");
            host.Execute("click AccountsButton");
            host.Execute("click AddAccount");
            // The account URL carries no path, only the port of this test's BlogServer, which ties
            // the account to this run's blog.
            host.Execute("text AccountUrl http://127.0.0.1:" + blog.Port);
            host.Execute("text AccountUsername ann");
            host.Execute("text AccountPassword " + password);
            host.Execute("click Accounts/DoneButton");
            return host;
        }

        /// <summary>
        /// Polls done up to 100 times, with a "wait 100" host command between checks. It returns
        /// quietly either way, so the assertions that follow are what fail when the condition was
        /// never met.
        /// </summary>
        static void WaitUntil(PluginHost host, Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) host.Execute("wait 100");
        }

        /// <summary>
        /// Publishing has ended, with success or failure, once the progress panel shows its Done
        /// button. The tests use this for the second publish and for the refused login, where no
        /// post id is ever written.
        /// </summary>
        static bool PublishDone(PluginHost host)
        {
            return host.Find("PublishProgress/DoneButton").Visibility == Visibility.Visible;
        }

        // a server on 127.0.0.1 answering every call with one body; Calls keeps what it was sent
        class CannedServer
        {
            /// <summary>
            /// Request bodies in arrival order. The listener task adds to this list under a lock on
            /// it, since it runs on another thread.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public readonly string Url;
            readonly HttpListener listener = new HttpListener();

            public CannedServer(string body)
            {
                // Binding a TcpListener to port 0 on loopback makes the system pick a free port.
                // The probe is stopped at once so the HttpListener can take the same port through
                // its prefix, which must end in a slash.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                // Serves one request at a time, forever, on a pool thread. For each one it reads
                // the whole request body, records it, writes the same UTF-8 body back and closes
                // the response so the client sees the end of the answer.
                Task.Run(() =>
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        lock (Calls) Calls.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
                        byte[] bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            /// <summary>
            /// Closing the listener stops it answering; requests made after this get no reply.
            /// </summary>
            public void Stop() { listener.Close(); }
        }

        /// <summary>
        /// Reads the post id the program stored on the only topic in its library XML; Single throws
        /// if the library holds no topic or more than one. The first publish test waits for this
        /// value to become non-empty.
        /// </summary>
        static string LibraryPostId()
        {
            return (string)ProgramSession.LibraryXml().Descendants("Topic").Single().Attribute("BlogPostID");
        }

        /// <summary>
        /// The first publish creates one post titled after the topic, uploads all ten images, and
        /// references each one by an img tag with its uploaded URL; the returned post id is written
        /// to the library. The second publish must reuse that id. The blog still holds one post,
        /// edited in place, and its description now points at Media[10], the first upload of the
        /// second run after the ten of the first.
        /// </summary>
        [Fact]
        public void BlogPublishingPostsTheTopicWithItsImageAndEditsThePostWhenRepublished()
        {
            var blog = new BlogServer("ann", "secret");
            blog.Start(0);
            var host = PublishDialogWithAccount(blog, "secret");
            host.Execute("click PublishingControl/PublishButton");
            WaitUntil(host, () => LibraryPostId() != "");

            var post = Assert.Single(blog.Posts);
            Assert.Equal("Getting started", post.Title);
            Assert.Equal(10, blog.Media.Count);
            foreach (var media in blog.Media) Assert.Contains("<img src=\"" + media.Url + "\"", post.Description);
            Assert.Equal(post.Id, LibraryPostId());

            host.Execute("click PublishProgress/DoneButton");
            host.Execute("click EditTopic1Control/PublishButton");
            host.Execute("click PublishingControl/PublishButton");
            WaitUntil(host, () => PublishDone(host));
            Assert.Single(blog.Posts);
            Assert.Contains(blog.Media[10].Url, post.Description);
            Assert.Empty(host.Errors);
            blog.Stop();
        }

        /// <summary>
        /// A login the blog refuses must end the publish with the failure text in PublishMsg and
        /// create no post.
        /// </summary>
        [Fact]
        public void BlogPublishingWithAWrongPasswordShowsTheFault()
        {
            var blog = new BlogServer("ann", "secret");
            blog.Start(0);
            var host = PublishDialogWithAccount(blog, "wrong");
            host.Execute("click PublishingControl/PublishButton");
            WaitUntil(host, () => PublishDone(host));
            Assert.Contains("could not log in", host.Execute("dump PublishMsg"));
            Assert.Empty(blog.Posts);
            blog.Stop();
        }

        /// <summary>
        /// With Indented false, the blog answers with no whitespace between XML elements, and every
        /// category must still reach CategoryComboBox in the blog's order. The combo box fills
        /// after the account is added, so the test waits for its first item before comparing.
        /// </summary>
        [Fact]
        public void BlogCategoriesAreAllReadFromAnAnswerWithoutWhitespace()
        {
            var blog = new BlogServer("ann", "secret") { Indented = false };
            blog.Start(0);
            var host = PublishDialogWithAccount(blog, "secret");
            var categories = (ComboBox)host.Find("CategoryComboBox");
            WaitUntil(host, () => categories.Items.Count > 0);
            Assert.Equal(blog.Categories, categories.Items.Cast<CategoryInfo>().Select(c => c.categoryName));
            blog.Stop();
        }

        /// <summary>
        /// Argument values must be written without regard to culture. Under de-DE, 1.5 would format
        /// as "1,5", so the culture is switched for the first call and restored in finally even
        /// when an assertion throws. The DateTime must go out as yyyyMMddTHH:mm:ss, with no
        /// separators in the date part.
        /// </summary>
        [Fact]
        public void RequestsSendDatesAndDoublesAsTheProtocolWritesThemAndAnUnsupportedValueAsAFault()
        {
            var server = new CannedServer("<?xml version=\"1.0\"?><methodResponse><params><param><value><boolean>1</boolean></value></param></params></methodResponse>");
            var service = new XmlRpcService(server.Url + "xmlrpc.php");
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var sent = new XmlRpcRequest(service, "test.values", new object[] { new DateTime(2026, 1, 2, 3, 4, 5), 1.5 }).Execute();
                // Execute returns an async result; waiting up to ten seconds on its handle makes
                // sure the server has recorded the call before Calls[0] is read.
                Assert.True(sent.AsyncWaitHandle.WaitOne(10000));
                Assert.Contains("<dateTime.iso8601>20260102T03:04:05</dateTime.iso8601>", server.Calls[0]);
                Assert.Contains("<double>1.5</double>", server.Calls[0]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // A long is a value the request writer does not support. The call still completes, and
            // the response handed to the handler converts to a Fault with code -1.
            Fault fault = null;
            var request = new XmlRpcRequest(service, "test.values", new object[] { 5L });
            request.XmlRpcCallCompleteHandler += (response, state) => fault = (Fault)response.TryCast(typeof(Fault));
            Assert.True(request.Execute().AsyncWaitHandle.WaitOne(10000));
            Assert.Equal(-1, fault.FaultCode);
            // a value of another type gives the requested type's default
            Assert.Equal(0, XmlRpcResponse.TryCast(typeof(int), "x"));
            server.Stop();
        }

        /// <summary>
        /// Takes one account through its checks: a server answering with malformed XML, then the
        /// real blog with a wrong password, then the right password. The first two show "r" in
        /// TickCrossLabel and the good login shows "a". After that the account is in accounts.xml
        /// under the documents folder, and its password is recovered through
        /// Accounts.CreateAccountFromXML. Delete removes it from both the file and AccountList.
        /// </summary>
        [Fact]
        public void AccountsAreAddedEditedCheckedAndDeleted()
        {
            var blog = new BlogServer("ann", "secret");
            blog.Start(0);
            // an ampersand the server left unescaped: the parse error's message holds a '<'
            var garbled = new CannedServer("<?xml version=\"1.0\"?><methodResponse><params><param><value><string>R&D</string></value></param></params></methodResponse>");
            var host = StartWithSavedTopic();
            host.Execute("click EditTopic1Control/PublishButton");
            host.Execute("click AccountsButton");
            host.Execute("click AddAccount");
            // The URL is entered without the trailing slash that CannedServer.Url carries.
            host.Execute("text AccountUrl " + garbled.Url.TrimEnd('/'));
            host.Execute("text AccountUsername ann");
            host.Execute("text AccountPassword wrong");
            var tickCross = (TextBlock)host.Find("TickCrossLabel");
            host.Execute("click CheckLoginButton");
            WaitUntil(host, () => tickCross.Visibility == Visibility.Visible);
            Assert.Equal("r", tickCross.Text);
            garbled.Stop();

            // Only the URL changes and the wrong password stays, so this time the blog itself
            // refuses the login.
            host.Execute("text AccountUrl http://127.0.0.1:" + blog.Port);
            host.Execute("click CheckLoginButton");
            WaitUntil(host, () => tickCross.Visibility == Visibility.Visible);
            Assert.Equal("r", tickCross.Text);

            host.Execute("text AccountPassword secret");
            host.Execute("click CheckLoginButton");
            WaitUntil(host, () => tickCross.Visibility == Visibility.Visible);
            Assert.Equal("a", tickCross.Text);
            string file = Path.Combine(ProgramSession.Documents, "accounts.xml");
            var account = XDocument.Load(file).Descendants("Account").Single();
            Assert.Equal("ann", (string)account.Attribute("UserName"));
            Assert.Equal("secret", Accounts.CreateAccountFromXML(account).Password);

            host.Execute("click DeleteAccount");
            Assert.Empty(XDocument.Load(file).Descendants("Account"));
            Assert.Empty(((ListBox)host.Find("AccountList")).Items);
            blog.Stop();
        }

        // however often the panel was opened, each Done reloads the accounts once
        [Fact]
        public void AccountsReloadOncePerDone()
        {
            var host = StartWithSavedTopic();
            host.Execute("click EditTopic1Control/PublishButton");
            host.Execute("select FormatComboBox 2");
            host.Execute("click AccountsButton");
            host.Execute("click AddAccount");
            host.Execute("click Accounts/DoneButton");
            // The handler counts only XAccounts notifications from the combo box's data context.
            // It is added after the first Done, so the reload caused by the new account is not
            // counted, and three open-and-Done rounds must give exactly three.
            int reloads = 0;
            ((INotifyPropertyChanged)((FrameworkElement)host.Find("AccountComboBox")).DataContext).PropertyChanged += (s, e) => reloads += e.PropertyName == "XAccounts" ? 1 : 0;
            for (int i = 0; i < 3; i++)
            {
                host.Execute("click AccountsButton");
                host.Execute("click Accounts/DoneButton");
            }
            Assert.Equal(3, reloads);
        }

        // A stored image size of 1000 is allowed and reads back as 1000.
        [Fact]
        public void SettingsAreKeptWithTheLogoAndOpenTheFolder()
        {
            var host = ProgramSession.Start("--out-of-browser", "--elevated");
            host.Execute("click SettingsButton");
            host.Execute("text YourName Ann Lee");
            host.Execute("text Email ann@example.com");
            host.Execute("text DefaultImageSize 1000");
            host.Execute("answer open " + ProgramSession.Png());
            host.Execute("click SelectLogoButton");
            // Clicking OpenFolderButton makes the host report the folder it was asked to open,
            // which must be the program's storage folder.
            Assert.Equal("open folder: " + Storage.GetHelpBurnerFolder(), host.Execute("click OpenFolderButton"));
            host.Execute("click SettingsControl/SaveButton");
            // Saving copies the chosen logo into the Documents folder under the home directory as
            // yourlogo.png.
            Assert.True(File.Exists(Path.Combine(ProgramSession.Home, "Documents", "yourlogo.png")));

            // The program runs again, so every value checked below must come from what the first
            // run saved.
            host = ProgramSession.Restart("--out-of-browser", "--elevated");
            host.Execute("click SettingsButton");
            // The dump writes each named control as #Name "value". The image size must read back
            // as 1000, and the logo image must have a source again.
            var settings = host.Execute("dump SettingsControl");
            Assert.Contains("#YourName \"Ann Lee\"", settings);
            Assert.Contains("#Email \"ann@example.com\"", settings);
            Assert.Contains("#DefaultImageSize \"1000\"", settings);
            Assert.NotNull(((Image)host.Find("LogoImage")).Source);
        }

        /// <summary>
        /// The topic is saved before the trial is expired, so after the restart it can still be
        /// found by search. Opening publish for it must leave PublishPopup closed and show the
        /// expiry text in RegisterPopup.
        /// </summary>
        [Fact]
        public void AnExpiredTrialBlocksPublish()
        {
            StartWithSavedTopic();
            var host = ProgramSession.ExpireTrial("--out-of-browser", "--elevated");
            host.Execute("click QuitButton");
            host.Execute("text SearchBox Getting started");
            host.Execute("select ResultsList 0");
            host.Execute("click EditTopic1Control/PublishButton");
            Assert.False(((Popup)host.Find("PublishPopup")).IsOpen);
            Assert.Contains("EVALUATION EXPIRED", host.Execute("dump RegisterPopup"));
        }
    }
}
