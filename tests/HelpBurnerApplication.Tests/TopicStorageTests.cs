/*
 * Follows a topic through the editor from start to finish in a host running the installed program.
 * It covers spelling fixes and added words, tags, related topics and the draft flag, saving to a
 * topic folder and into the library, and reopening from the library, the recent list and search.
 * Results are read from the files the program writes, from isolated storage, from the library XML
 * through ProgramSession.LibraryXml and from the editor. Several tests quit and restart, so what
 * they check must have come from disk.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Hosting;
using System.Xml.Linq;
using C1.Silverlight.RichTextBox;
using HelpBurnerApplication.Controls;
using HelpBurnerApplication.Models;
using HelpBurnerApplication.UserControls;
using HelpBurnerApplication.ViewModel;
using Xunit;

namespace HelpBurnerApplication.Tests
{
    // The topic jobs of the editor: spell check, tags/related topics/draft, save and open.
    public class TopicStorageTests
    {
        // the installed program with project "Guides" holding category "Setup"
        static PluginHost StartWithCategory()
        {
            // The project is created first and then the category, and later checks expect "Setup"
            // to sit inside "Guides".
            var host = ProgramSession.Start("--out-of-browser", "--elevated");
            host.Execute("text NameBox Guides");
            host.Execute("click NewProjectButton");
            host.Execute("text NameBox Setup");
            host.Execute("click NewCategoryButton");
            return host;
        }

        // a sub-title, rich text and an imported image with a numbered step
        static void AddContent(PluginHost host)
        {
            // Builds three elements in order (sub-title, rich text, image), which the save test
            // matches against the saved Title, HtmlText and ImagePath entries.
            host.Execute("click ElementToolbar/TitleButton");
            host.Execute("text ElementPanel/SubTitleTextBox Steps");
            host.Execute("click ElementToolbar/RichtextButton");
            host.Execute("text ElementPanel/richTextBox Run setup");
            host.Execute("answer open " + ProgramSession.Png());
            host.Execute("click ElementToolbar/ImageButton");
            host.Execute("click ElementPanel/PencilButton");
            host.Execute("select ElementPanel/annotationPopupMenu 1");
            // The pencil, menu item 1 and one canvas click add a single step annotation.
            host.Execute("click ElementPanel/AnnotationCanvas");
        }

        /// <summary>
        /// Single throws if the library holds no topic of that name or more than one, so topic
        /// names must be unique within a test.
        /// </summary>
        static XElement LibraryTopic(string name) { return ProgramSession.LibraryXml().Descendants("Topic").Single(t => (string)t.Attribute("Name") == name); }

        static void NoErrors(PluginHost host)
        {
            Assert.Empty(host.Errors);
            // Both the recorded errors and any ErrorWindow in the dumped tree must be absent.
            Assert.DoesNotContain("ErrorWindow", host.Execute("dump"));
        }

        // types a word over the editor's text and right-clicks it
        static void TypeAndRightClick(PluginHost host, string word)
        {
            // Selecting all first makes the typed word replace the whole text, so the right-click
            // menu concerns that word alone.
            host.Execute("key richEdit/richTextBox Ctrl+A");
            host.Execute("text richEdit/richTextBox " + word);
            host.Execute("rightclick richEdit/richTextBox");
        }

        [Fact]
        public void SpellCheck_SuggestsCorrectsAndKeepsAddedWords()
        {
            var host = ProgramSession.Start("--out-of-browser", "--elevated");
            ProgramSession.NewTopic(host, "Spelling");
            TypeAndRightClick(host, "Plese");
            // The menu item labelled with a suggestion replaces the word.
            host.Execute("click Please");
            Assert.Equal("Please", ((C1RichTextBox)host.Find("richEdit/richTextBox")).Text);
            TypeAndRightClick(host, "helo");
            // "Spelling..." opens the full dialog, where a replacement typed into txtChange is
            // applied by btnChange.
            host.Execute("click Spelling...");
            host.Execute("text txtChange hello");
            host.Execute("click btnChange");
            Assert.Equal("hello", ((C1RichTextBox)host.Find("richEdit/richTextBox")).Text);

            TypeAndRightClick(host, "zorblax");
            // Added words go to Custom.dct in isolated storage; after quitting, the file holds
            // only this word, with Trim removing any surrounding whitespace such as a line end.
            host.Execute("click Add to Dictionary");
            host.Execute("quit");
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var r = new StreamReader(store.OpenFile("Custom.dct", FileMode.Open)))
                Assert.Equal("zorblax", r.ReadToEnd().Trim());

            host = ProgramSession.Restart("--out-of-browser", "--elevated");
            // After the restart the checker accepts the word, so the file is read at startup.
            Assert.True(((App)host.App).spell.CheckWord("zorblax"));
            NoErrors(host);
        }

        [Fact]
        public void TagsRelatedTopicsAndDraft_GoIntoTheTopic()
        {
            var host = StartWithCategory();
            ProgramSession.NewTopic(host, "First");
            // Saving "First" before "Second" makes the first topic, with ID 1, available as a
            // related topic.
            ProgramSession.SaveIntoFirstProject(host);
            ProgramSession.NewTopic(host, "Second");
            ProgramSession.SaveIntoFirstProject(host);

            host.Execute("click TagsButton");
            var tags = (TagEditor)host.Find("Tags");
            // A trailing comma, Enter and Tab each commit the typed text as a tag.
            host.Execute("text Tags/autoCompleteBox alpha,");
            host.Execute("text Tags/autoCompleteBox beta");
            host.Execute("key Tags/autoCompleteBox Enter");
            host.Execute("text Tags/autoCompleteBox gamma");
            host.Execute("key Tags/autoCompleteBox Tab");
            // Removing the tag at index 1 drops "beta".
            host.Execute("click tagRemove#1");
            Assert.Equal(new[] { "alpha", "gamma" }, tags.Tags());

            // the first topic of the project can be chosen
            host.Execute("click RelatedTopicsButton");
            host.Execute("select RelatedTopicsCombo 1");

            // No save follows the draft click, yet the library already holds both the draft flag
            // and the related topic.
            host.Execute("click DraftButton");
            var second = LibraryTopic("Second");
            Assert.Equal("1", (string)second.Descendants("RelatedTopic").Single().Attribute("ID"));
            Assert.NotNull(second.Attribute("Draft"));
            NoErrors(host);
        }

        [Fact]
        public void Save_WritesTheTopicAndPutsItIntoTheLibrary()
        {
            var host = StartWithCategory();
            ProgramSession.NewTopic(host, "Install");
            AddContent(host);
            ProgramSession.SaveIntoFirstProject(host);

            // The first topic saved gets the folder Topics/1.
            var folder = Path.Combine(ProgramSession.Documents, "Topics", "1");
            var post = XDocument.Load(Path.Combine(folder, "topic.xml")).Root;
            Assert.Equal("Install", (string)post.Element("Title"));
            // The first child of each saved element names its kind, in editor order.
            Assert.Equal(new[] { "Title", "HtmlText", "ImagePath" }, post.Element("Elements").Elements().Select(e => e.Elements().First().Name.LocalName));
            // One step annotation is stored, and the copied picture image1.png sits beside
            // topic.xml.
            Assert.Single(post.Descendants("Annotation"));
            Assert.True(File.Exists(Path.Combine(folder, "image1.png")));

            // a new entry is created today and not published
            var topic = LibraryTopic("Install");
            Assert.Equal("Setup", (string)topic.Parent.Attribute("Name"));
            Assert.Equal(DateTime.Today, DateTime.Parse((string)topic.Attribute("CreatedDate")).Date);
            Assert.Null(topic.Attribute("PublishDate"));
            Assert.Contains("TextBlock #TopicName \"Install\"", host.Execute("dump LibraryControl"));
            NoErrors(host);
        }

        [Fact]
        public void Open_FromLibraryRecentAndSearch_BringsEverythingBack()
        {
            var host = StartWithCategory();
            ProgramSession.NewTopic(host, "First");
            ProgramSession.SaveIntoFirstProject(host);
            ProgramSession.NewTopic(host, "Install");
            AddContent(host);
            host.Execute("click TagsButton");
            host.Execute("text Tags/autoCompleteBox setup,");
            // The tag is committed by its comma before saving, and the related topic is chosen
            // after the save.
            ProgramSession.SaveIntoFirstProject(host);
            host.Execute("click RelatedTopicsButton");
            host.Execute("select RelatedTopicsCombo 1");
            host.Execute("quit");

            host = ProgramSession.Restart("--out-of-browser", "--elevated");
            // The second topic name in the library opens "Install".
            host.Execute("click TopicName#1");
            var edit = ((App)host.App).editTopic;
            Assert.Equal("Install", ((WatermarkTextBox)host.Find("TitleTextBox")).Text);
            Assert.IsType<SubTitleControl>(edit.Elements[0]);
            Assert.Equal("Steps", ((WatermarkTextBox)host.Find("ElementPanel/SubTitleTextBox")).Text);
            Assert.Contains("Run setup", ((C1RichEditControl)edit.Elements[1]).Text);
            var image = (ImageEditorControl)edit.Elements[2];
            Assert.False(image.IsEmpty());
            Assert.Single(image.GetAnnotationXML().Elements("Annotation"));
            host.Execute("click TagsButton");
            Assert.Equal(new[] { "setup" }, ((TagEditor)host.Find("Tags")).Tags());
            host.Execute("click RelatedTopicsButton");
            var related = host.Execute("dump RelatedTopicsPopup");
            // The popup shows "First" both as a checked box and as a list entry with a remove
            // link.
            Assert.Matches(@"CheckBox \[checked\]\s+TextBlock ""First""", related);
            Assert.Matches(@"ListBoxItem\s+StackPanel\s+TextBlock ""First""\s+HyperlinkButton ""remove""", related);
            // Removing the link updates the library at once.
            host.Execute("click RelatedTopicsList/remove");
            Assert.Empty(LibraryTopic("Install").Descendants("RelatedTopic"));

            ProgramSession.NewTopic(host, "Other");
            host.Execute("answer message Cancel");
            host.Execute("click RecentButton");
            // The recent topic is "Install", whose ID is 2 because "First" was saved before it.
            host.Execute("click RecentTopic");
            Assert.Equal("2", edit.ID);

            host.Execute("click TopicName#0");
            // A partial title finds the topic, and selecting the first result opens it.
            host.Execute("text SearchBox Inst");
            host.Execute("select ResultsList 0");
            Assert.Equal("Install", ((WatermarkTextBox)host.Find("TitleTextBox")).Text);
            NoErrors(host);
        }

        [Fact]
        public void SavedTopic_IsFoundKeepsItsDraftFlagAndTheDialogDropsAStaleCategory()
        {
            var host = StartWithCategory();
            ProgramSession.NewTopic(host, "Notes");
            ProgramSession.SaveIntoFirstProject(host);
            var edit = ((App)host.App).editTopic;
            // SaveExists finds the saved file for the editor's topic.
            Assert.True(Storage.SaveExists(edit));

            host.Execute("click DraftButton");
            // A null category places the topic directly under the project, and LibraryChanged is
            // called before the library is read; the draft flag must survive the move.
            Library.SetTopicProjectCategory(new TopicModel(edit), edit.XProject, null);
            Library.LibraryChanged();
            Assert.Equal("Guides", (string)LibraryTopic("Notes").Parent.Attribute("Name"));
            Assert.NotNull(LibraryTopic("Notes").Attribute("Draft"));

            var dialog = new SaveTopicViewModel();
            // Populate with the editor's project and category preselects "Setup"; with both null
            // it clears the category left from the earlier call.
            dialog.Populate("Notes", edit.XProject, edit.XCategory);
            Assert.Equal("Setup", (string)dialog.CategoryXElement.Attribute("Name"));
            dialog.Populate("Notes", null, null);
            Assert.Null(dialog.CategoryXElement);
        }

        [Fact]
        public void Save_IntoAProjectWithoutCategories()
        {
            var host = ProgramSession.Start("--out-of-browser", "--elevated");
            host.Execute("text NameBox Notes");
            host.Execute("click NewProjectButton");
            ProgramSession.NewTopic(host, "Loose");
            ProgramSession.SaveIntoFirstProject(host);
            // Without categories, the topic's library parent is the project itself.
            Assert.Equal("Notes", (string)LibraryTopic("Loose").Parent.Attribute("Name"));
            NoErrors(host);
        }
    }
}
