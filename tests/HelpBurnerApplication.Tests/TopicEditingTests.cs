/*
 * Drives the topic editor through a host running the installed program, using named controls and
 * text commands. It covers creating a topic from the title dialog, adding, moving, trashing and
 * restoring elements, annotating an image, shading selected entries, and rich-text formatting and
 * links. Each "answer open" comes before the button that asks for a file, so the reply is waiting
 * when that dialog appears. Editor state is read from App.editTopic after the commands run, and
 * one test saves, quits and restarts to show that the image settings survive a reload.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Hosting;
using System.Xml.Linq;
using HelpBurnerApplication.UserControls;
using Xunit;

namespace HelpBurnerApplication.Tests
{
    public class TopicEditingTests
    {
        // the installed program with a new topic open in the editor
        static PluginHost NewTopic()
        {
            // Each call starts a new out-of-browser, elevated session with a topic titled "Getting
            // started" open.
            var host = ProgramSession.Start("--out-of-browser", "--elevated");
            ProgramSession.NewTopic(host, "Getting started");
            return host;
        }

        /// <summary>
        /// Reads the editor from the App field rather than through the visual tree.
        /// </summary>
        static EditTopicControl Editor(PluginHost host) { return ((App)host.App).editTopic; }

        [Fact]
        public void NewTopicTakesItsTitleFromTheCreateDialog()
        {
            var host = ProgramSession.Start("--out-of-browser", "--elevated");
            var popup = (Popup)host.Find("CreateTopicPopup");
            host.Execute("click EditTopic1Control/NewTopicButton");
            // Escape closes the dialog without creating a topic.
            host.Execute("key CreateTopicControl/TitleBox Escape");
            Assert.False(popup.IsOpen);
            host.Execute("click EditTopic1Control/NewTopicButton");
            host.Execute("text CreateTopicControl/TitleBox Getting started");
            // Enter closes the dialog, takes its text as the title and shows the editing panel.
            host.Execute("key CreateTopicControl/TitleBox Enter");
            Assert.False(popup.IsOpen);
            Assert.Equal("Getting started", ((TextBox)host.Find("EditTopic1Control/TitleTextBox")).Text);
            Assert.Equal(Visibility.Visible, host.Find("EditTopic1Control/EditTopicPanel").Visibility);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void ElementsAreAddedMovedTrashedAndBroughtBack()
        {
            var host = NewTopic();
            host.Execute("click ElementToolbar/TitleButton");
            host.Execute("click ElementToolbar/RichtextButton");
            // The file reply is queued before ImageButton asks for it, while the camera button
            // needs no file.
            host.Execute("answer open " + ProgramSession.Png());
            host.Execute("click ElementToolbar/ImageButton");
            host.Execute("click ElementToolbar/CameraButton");
            var elements = Editor(host).Elements;
            Assert.IsType<SubTitleControl>(elements[0]);
            Assert.IsType<C1RichEditControl>(elements[1]);
            Assert.Equal(40, ((ImageEditorControl)elements[2]).img.Width);
            Assert.False(((ImageEditorControl)elements[3]).IsEmpty());

            // Moving the second entry up puts the rich text first, while the elements variable
            // keeps the order read earlier.
            host.Execute("click RichEdit2/MoveUpButton");
            Assert.Same(elements[1], Editor(host).Elements[0]);
            // Trashing only collapses the entry, which is why undo can bring the same object back
            // into view.
            host.Execute("click RichEdit2/TrashButton");
            Assert.Equal(Visibility.Collapsed, elements[1].Visibility);
            host.Execute("click UndoButton");
            Assert.Equal(Visibility.Visible, elements[1].Visibility);
            // the undo message names the trashed element
            host.Execute("click ElementPanel/TrashButton#1");
            // In the earlier order index 0 is the sub-title, which the undo bar names "Sub-title".
            Assert.Equal(Visibility.Collapsed, elements[0].Visibility);
            Assert.Equal("Sub-title", ((TextBlock)host.Find("UndoTypeText")).Text);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void StepsAndNotesOnAnImageAreSavedWithTheTopic()
        {
            var host = NewTopic();
            host.Execute("answer open " + ProgramSession.Png());
            host.Execute("click ElementToolbar/ImageButton");
            // The pencil followed by menu item 1 picks the kind saved as "Step", and each canvas
            // click places one step.
            host.Execute("click ImageEditor1/PencilButton");
            host.Execute("select ImageEditor1/annotationPopupMenu 1");
            host.Execute("click ImageEditor1/AnnotationCanvas");
            host.Execute("click ImageEditor1/BlueSwatch");
            host.Execute("click ImageEditor1/AnnotationCanvas");
            host.Execute("click ImageEditor1/PencilButton");
            // Menu item 2 picks the text kind; the new note is then found as text#2 and typed
            // into.
            host.Execute("select ImageEditor1/annotationPopupMenu 2");
            host.Execute("click ImageEditor1/AnnotationCanvas");
            host.Execute("text ImageEditor1/text#2 Click here");
            host.Execute("click ImageEditor1/ResizeButton");
            // Resize item 0 and border item 4 come back after the restart as (300, 225) and 4.
            host.Execute("select ImageEditor1/resizePopupMenu 0");
            host.Execute("click ImageEditor1/BorderButton");
            host.Execute("select ImageEditor1/borderPopupMenu 4");
            // an unreadable file imported over the image keeps the image and its notes
            System.IO.File.WriteAllText(ProgramSession.Home + "/bad.png", "not an image");
            host.Execute("answer open " + ProgramSession.Home + "/bad.png");
            host.Execute("click ImageEditor1/ImageButton");

            // Creates project "Guides" holding category "Setup" for the topic to be saved into.
            host.Execute("text NameBox Guides");
            host.Execute("click NewProjectButton");
            host.Execute("text NameBox Setup");
            host.Execute("click NewCategoryButton");
            ProgramSession.SaveIntoFirstProject(host);
            Assert.Empty(host.Errors);
            host.Execute("quit");

            // Reading the settings after a restart shows they came from the saved topic and not
            // from memory.
            host = ProgramSession.Restart("--out-of-browser", "--elevated");
            host.Execute("click TopicName");
            var edit = Editor(host);
            var image = (ImageEditorControl)edit.Elements.Single();
            Assert.Equal(new Point(300, 225), image.Resized);
            Assert.Equal(4, image.Border);
            var notes = image.GetAnnotationXML().Elements().ToList();
            // Notes come back in the order they were placed: two steps, then the text.
            Assert.Equal(new[] { "Step", "Step", "Text" }, notes.Select(a => (string)a.Attribute("Type")));
            // Both steps carry the same brush.
            Assert.Equal(new[] { "#FF1E5AA8", "#FF1E5AA8" }, notes.Take(2).Select(a => (string)a.Attribute("Brush")));
            // The second step's count is 2, so steps are numbered in placement order.
            Assert.Equal("2", (string)notes[1].Attribute("Count"));
            Assert.Equal("Click here", (string)notes[2].Attribute("Text"));
            Assert.Empty(host.Errors);
        }

        // a selected sub-title or rich-text entry is shaded
        [Fact]
        public void SelectedEntriesAreShaded()
        {
            var host = NewTopic();
            host.Execute("click ElementToolbar/TitleButton");
            host.Execute("click ElementToolbar/RichtextButton");
            var elements = Editor(host).Elements;
            ((SubTitleControl)elements[0]).Selected = true;
            ((C1RichEditControl)elements[1]).Selected = true;
            // The casts assume solid brushes; selection must make each background something other
            // than transparent.
            Assert.NotEqual(Colors.Transparent, ((SolidColorBrush)((Control)host.Find("ElementPanel/SubTitleTextBox")).Background).Color);
            Assert.NotEqual(Colors.Transparent, ((SolidColorBrush)((Control)host.Find("RichEdit2/richTextBox")).Background).Color);
        }

        [Fact]
        public void RichTextIsFormattedAndLinked()
        {
            var host = NewTopic();
            host.Execute("click ElementToolbar/TitleButton");
            // The sub-title text gives the link dialog a target to list.
            host.Execute("text ElementPanel/SubTitleTextBox Setup");
            host.Execute("click ElementToolbar/RichtextButton");
            host.Execute("text RichEdit2/richTextBox Read the guide");
            // Selecting all makes the bold, italic, link and list formatting apply to the whole
            // text.
            host.Execute("key RichEdit2/richTextBox Ctrl+A");
            host.Execute("key RichEdit2/richTextBox Ctrl+B");
            host.Execute("click RichEdit2/Toolbar/ItalicButton");
            host.Execute("click RichEdit2/Toolbar/LinkButton");
            // Sub-title index 1 yields href "title:1", and clicking the border confirms the link
            // and closes the popup.
            host.Execute("select AddLinkControl/SubTitleCombo 1");
            host.Execute("click AddLinkControl/SubTitleBorder");
            host.Execute("click RichEdit2/Toolbar/ListBulletButton");
            host.Execute("click RichEdit2/Toolbar/IndentButton");
            var rich = (C1RichEditControl)host.Find("RichEdit2");
            Assert.Equal("Read the guide", rich.Text);
            var html = rich.HtmlText;
            // The pattern is anchored at both ends, so the paragraph, indented 20px by the indent
            // click, must be the only content of a single bullet.
            Assert.Matches("^<ul><li><p style=\"margin-left:20px\">.*Read the guide.*</li></ul>$", html);
            Assert.Contains("href=\"title:1\"", html);
            Assert.Contains("bold", html);
            Assert.Contains("italic", html);
            Assert.False(((Popup)host.Find("AddLinkPopup")).IsOpen);
            Assert.Empty(host.Errors);
        }

        [Fact]
        public void EditingALinkToTopic12PicksTopic12NotTopic1()
        {
            var host = NewTopic();
            // Topic 12 is listed before topic 1, and "1" is the first character of "12".
            Editor(host).XProject = new XElement("Project",
                new XElement("Topic", new XAttribute("ID", "12"), new XAttribute("Name", "Install")),
                new XElement("Topic", new XAttribute("ID", "1"), new XAttribute("Name", "Overview")));
            host.Execute("click ElementToolbar/RichtextButton");
            host.Execute("text RichEdit1/richTextBox Install");
            host.Execute("key RichEdit1/richTextBox Ctrl+A");
            host.Execute("click RichEdit1/Toolbar/LinkButton");
            // Topic index 1 is "Install", which gives href "topic:12".
            host.Execute("select AddLinkControl/TopicCombo 1");
            host.Execute("click AddLinkControl/TopicBorder");
            Assert.Contains("href=\"topic:12\"", ((C1RichEditControl)host.Find("RichEdit1")).HtmlText);
            // With the caret inside the link, reopening the dialog must preselect index 1, which
            // is topic 12.
            host.Execute("click RichEdit1/richTextBox");
            host.Execute("click RichEdit1/Toolbar/LinkButton");
            Assert.Equal(1, ((ComboBox)host.Find("AddLinkControl/TopicCombo")).SelectedIndex);
        }
    }
}
