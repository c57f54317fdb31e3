/*
 * Checks the publishing paths end to end: topics are built through PluginHost commands, then
 * published as HTML, copied to the clipboard folder or written as PDF, and the output is read back
 * from disk. PDFs are examined with the pdftotext, pdftohtml, pdfimages and pdfinfo command-line
 * tools through Poppler, so these tests need those tools on the path. Run asserts that the host
 * logged no error after each batch of commands. SaveTopic gives every topic the same shape
 * (sub-title, one titled step, rich text, one 8 × 6 image), and the HTML and PDF checks count on
 * that shape. The last tests call ExportManager, the template parser and the rich-text PDF
 * exporter directly, without the dialog.
 */
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Hosting;
using Blog;
using C1.Silverlight.Pdf;
using C1.Silverlight.RichTextBox;
using C1.Silverlight.RichTextBox.Documents;
using HelpBurnerApplication.Publishing;
using Xunit;

namespace HelpBurnerApplication.Tests
{
    public class PublishingTests
    {
        /// <summary>
        /// All lines run first; host.Errors is checked once at the end, so an error from any
        /// command in the batch fails the test here.
        /// </summary>
        static void Run(PluginHost host, params string[] lines)
        {
            foreach (var line in lines) host.Execute(line);
            Assert.Empty(host.Errors);
        }

        // The program with project "Guide" and its category "Guide" for the topics to be saved in.
        static PluginHost StartWithProject()
        {
            var host = ProgramSession.Start("--out-of-browser", "--elevated");
            // Guide is typed once and the name box keeps it, so both the new project and its
            // category are named Guide.
            Run(host, "text NameBox Guide", "click NewProjectButton", "click NewCategoryButton");
            return host;
        }

        // A new topic with a sub-title, a titled step, rich text and an image, saved into the project; then the commands given.
        static void SaveTopic(PluginHost host, string title, params string[] more)
        {
            ProgramSession.NewTopic(host, title);
            // 8 × 6, as the PDF test's logo is this file and its size is read back
            Run(host, "text SubTitleTextBox " + title + " sub", "click TitleButton", "text SubTitleTextBox#1 " + title + " step",
                "click RichtextButton", "text richTextBox#1 " + title + " body", "answer open " + ProgramSession.Png(8, 6), "click ImageButton");
            // The extra commands in more run after the first save, on the topic still open in the
            // editor.
            ProgramSession.SaveIntoFirstProject(host);
            Run(host, more);
        }

        /// <summary>
        /// Runs an external tool with its standard output redirected and returns that text. The
        /// output is read to the end before WaitForExit, so a full pipe cannot stall the tool. Only
        /// standard output is returned.
        /// </summary>
        static string Poppler(string tool, string args)
        {
            var p = Process.Start(new ProcessStartInfo(tool, args) { RedirectStandardOutput = true });
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        [Fact]
        public void PublishDialogOffersFormatsTemplatesAndAccountsAndKeepsTheChoice()
        {
            var host = StartWithProject();
            SaveTopic(host, "Alpha");
            // An account is added with no fields filled before format 2 is chosen. The account box
            // must be visible, and the blog error box reports that the blog could not be reached.
            Run(host, "click PublishButton", "click AccountsButton", "click AddAccount", "click DoneButton", "select FormatComboBox 2");
            Assert.DoesNotContain("[collapsed]", host.Execute("dump AccountComboBox"));
            Assert.Contains("The blog could not be reached.", host.Execute("dump BlogErrorBox"));

            // Format 1 lists the HTML templates, which must include Basic and E-mail.
            Run(host, "select FormatComboBox 1");
            var templates = host.Execute("dump TemplateComboBox");
            Assert.Contains("\"Basic\"", templates);
            Assert.Contains("\"E-mail\"", templates);
            // the folder picker is cancelled: nothing is exported, but the dialog keeps its choices
            Run(host, "click PublishingControl/PublishButton");
            // The chosen format index is stored in the application settings even though nothing
            // was exported.
            Assert.Equal(1, IsolatedStorageSettings.ApplicationSettings["FormatIndex"]);
        }

        [Fact]
        public void HtmlExportWritesAPagePerTopicOfTheProject()
        {
            var host = StartWithProject();
            // Alpha gets two tags, each ended with Enter, and is saved again. Its page later
            // carries them as the content "install, setup".
            SaveTopic(host, "Alpha", "click TagsButton", "text autoCompleteBox install", "key autoCompleteBox Enter",
                "text autoCompleteBox setup", "key autoCompleteBox Enter", "click SaveTopicButton");
            SaveTopic(host, "Beta");
            // Gamma picks related-topic entry 2, which the gamma.html check below shows as a link
            // to Beta in an ordered list.
            SaveTopic(host, "Gamma", "click RelatedTopicsButton", "select RelatedTopicsCombo 2");
            var web = Path.Combine(ProgramSession.Home, "web");
            // Format 1 is HTML and WhatToPublish 1 is the whole project. The queued folder answer
            // is the output root, and pages go into a subfolder named guide, the project name in
            // lower case.
            Run(host, "click PublishButton", "select FormatComboBox 1", "select WhatToPublishComboBox 1", "answer folder " + web);
            var shown = host.Execute("click PublishingControl/PublishButton");

            var folder = Path.Combine(web, "guide");
            // Page names are the topic titles in lower case, and a topic's image takes the same
            // name with a -1 suffix, such as alpha-1.png.
            var alpha = File.ReadAllText(Path.Combine(folder, "alpha.html"));
            Assert.Contains("<h1>Alpha</h1>", alpha);
            Assert.Contains("<h2>Alpha sub</h2>", alpha);
            Assert.Contains("<h3 id=\"1\">Alpha step</h3>", alpha);
            Assert.Contains("Alpha body", alpha);
            Assert.Contains("<img src=\"alpha-1.png\"", alpha);
            Assert.Contains("<li><a href=\"gamma.html\">Gamma</a></li>", alpha);
            Assert.Contains("<a href=\"beta.html\">Beta</a></p>", alpha);
            Assert.Contains("content=\"install, setup\"", alpha);
            // The project holds three topics, so Alpha's page reads Page 1 of 3.
            Assert.Contains("Page 1 of 3", alpha);
            Assert.Contains("<ol>\r\n  <li><a href=\"beta.html\">Beta</a></li>", File.ReadAllText(Path.Combine(folder, "gamma.html")));
            Assert.True(File.Exists(Path.Combine(folder, "gamma-1.png")));
            Assert.True(File.Exists(Path.Combine(folder, "style.css")));
            // The publish click must return a navigate to alpha.html as a file URL, so the first
            // page opens once the export ends.
            Assert.Contains("navigate: file://" + Path.Combine(folder, "alpha.html") + " ", shown);
        }

        [Fact]
        public void CopyToClipboardWritesTheTopicWithTheEmailTemplate()
        {
            var host = StartWithProject();
            SaveTopic(host, "Alpha", "click CopyToClipboardButton");

            // Copy to clipboard writes into Documents/Clipboard/alpha instead of a chosen folder.
            // The page must use the topic title as its <title> and must not contain "Topic
            // introduction".
            var page = File.ReadAllText(Path.Combine(ProgramSession.Documents, "Clipboard", "alpha", "alpha.html"));
            Assert.Contains("<title>Alpha</title>", page);
            Assert.Contains("<h2>Alpha sub</h2>", page);
            Assert.DoesNotContain("Topic introduction", page);
            Assert.True(File.Exists(Path.Combine(ProgramSession.Documents, "Clipboard", "alpha", "alpha-1.png")));
        }

        [Fact]
        public void PdfExportWritesCoverContentsBookmarksAndTopics()
        {
            var host = StartWithProject();
            // The logo is chosen from the same 8 × 6 PNG and saved before any topic is made, so
            // the first image on the cover has exactly that size.
            Run(host, "click SettingsButton", "answer open " + ProgramSession.Png(8, 6), "click SelectLogoButton", "click SettingsControl/SaveButton");
            SaveTopic(host, "Alpha");
            // Beta is marked as a draft; the text check below requires that no word of it reaches
            // the PDF.
            SaveTopic(host, "Beta", "click DraftButton");
            SaveTopic(host, "Gamma", "click RelatedTopicsButton", "select RelatedTopicsCombo 2");
            SaveTopic(host, "Delta", "click RelatedTopicsButton", "select RelatedTopicsCombo 3");
            var pdf = Path.Combine(ProgramSession.Home, "guide.pdf");
            // Format 0 is PDF, and the queued save answer gives the file path.
            Run(host, "click PublishButton", "select FormatComboBox 0", "select WhatToPublishComboBox 1",
                "answer save " + pdf, "click PublishingControl/PublishButton");

            // Page 1 is the cover with the project name in capitals. Page 2 is the table of
            // contents, listing Alpha, its step, Gamma and Delta in that order.
            Assert.Equal("GUIDE", Poppler("pdftotext", "-f 1 -l 1 " + pdf + " -").Trim());
            Assert.Matches(@"(?s)Table of Contents\s+Guide.*Alpha.*Alpha step.*Gamma.*Delta", Poppler("pdftotext", "-f 2 -l 2 " + pdf + " -"));
            var text = Poppler("pdftotext", pdf + " -");
            // In the body, a topic is laid out as title, sub-title, step and body, then a Related
            // Topics heading with Gamma.
            Assert.Matches(@"(?s)Alpha\s+Alpha sub.*Alpha step\s+Alpha body.*Related Topics\s+Gamma", text);
            Assert.DoesNotContain("Beta", text);
            // The pdftohtml -xml outline nests project, topic and step, and all three point at
            // page 3, the first topic page after the cover and contents.
            Assert.Matches(@"<item page=""3"">Guide</item>\s*<outline>\s*<item page=""3"">Alpha</item>\s*<outline>\s*<item page=""3"">Alpha step</item>",
                Poppler("pdftohtml", "-xml -stdout -i -q " + pdf));
            var images = Poppler("pdfimages", "-list " + pdf);
            // pdfimages -list rows start with page and image number. Image 0 on page 1 must be the
            // 8 × 6 logo, and page 3 must hold at least one image.
            Assert.Matches(@"\n +1 +0 image +8 +6 ", images);
            Assert.Matches(@"\n +3 +\d+ image ", images);
        }

        [Fact]
        public void PdfKeepsContentsPagesInOrderAndRunsOnTheirLine()
        {
            var host = StartWithProject();
            ProgramSession.NewTopic(host, "Alpha");
            // Eighty steps make the table of contents run past one page. Step 40 before Step 79 in
            // the extracted text shows the contents pages come out in order.
            for (int i = 1; i <= 80; i++)
                Run(host, "click TitleButton", string.Format("text SubTitleTextBox#{0} Step {0:00}", i));
            // a plain run ending near the right margin, then a bold one
            Run(host, "click RichtextButton", "text richTextBox#1 Open the settings page and choose the folder where all of the exported help pages are kept for you OK",
                "key richTextBox#1 Shift+Left", "key richTextBox#1 Shift+Left", "key richTextBox#1 Ctrl+B");
            ProgramSession.SaveIntoFirstProject(host);
            var pdf = Path.Combine(ProgramSession.Home, "guide.pdf");
            Run(host, "click PublishButton", "select FormatComboBox 0", "select WhatToPublishComboBox 1",
                "answer save " + pdf, "click PublishingControl/PublishButton");

            var text = Poppler("pdftotext", pdf + " -");
            Assert.True(text.IndexOf("Step 40") < text.IndexOf("Step 79"));
            Assert.Contains("kept for you OK", text);
        }

        [Fact]
        public void PdfCoverWithoutContentsShowsTheProjectWithNoLink()
        {
            var host = StartWithProject();
            SaveTopic(host, "Alpha");
            SaveTopic(host, "Beta", "click RelatedTopicsButton", "select RelatedTopicsCombo 1");
            var pdf = Path.Combine(ProgramSession.Home, "guide.pdf");
            // Clearing ContentsCheckBox leaves out the table of contents, while the cover still
            // shows GUIDE.
            Run(host, "click PublishButton", "select FormatComboBox 0", "select WhatToPublishComboBox 1", "check ContentsCheckBox false",
                "answer save " + pdf, "click PublishingControl/PublishButton");

            Assert.Equal("GUIDE", Poppler("pdftotext", "-f 1 -l 1 " + pdf + " -").Trim());
            // the one link is Beta's related topic
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(pdf), "/Subtype ?/Link"));
        }

        [Fact]
        public void PublishDialogCopesWithNoTemplatesFolderAndNoAccount()
        {
            var host = StartWithProject();
            SaveTopic(host, "Alpha");
            // The HTML templates folder is deleted after the save. Choosing HTML must then
            // collapse the cover option, and Run confirms that no error was raised.
            Directory.Delete(Path.Combine(ProgramSession.Documents, "Templates", "HTML"), true);
            Run(host, "click PublishButton", "select FormatComboBox 1");
            Assert.Contains("[collapsed]", host.Execute("dump CoverCheckBox"));

            // the categories of the blog load, then its only account is deleted
            var blog = new BlogServer("ann", "secret");
            // The blog server checks the same user name and password that the account is given
            // below. The account address is built from blog.Port.
            blog.Start(0);
            Run(host, "select FormatComboBox 2", "click AccountsButton", "click AddAccount", "text AccountUrl http://127.0.0.1:" + blog.Port,
                "text AccountUsername ann", "text AccountPassword secret", "click Accounts/DoneButton");
            // Polls up to 50 times with 100 ms waits, about five seconds, until the category list
            // shows Help from the blog.
            for (int i = 0; i < 50 && !host.Execute("dump CategoryComboBox").Contains("Help"); i++) host.Execute("wait 100");
            Run(host, "click AccountsButton", "click DeleteAccount", "click Accounts/DoneButton");
            // After the only account is deleted, the category throbber must end collapsed. The
            // same five-second poll waits for it.
            for (int i = 0; i < 50 && !host.Execute("dump CategoryThrobber").Contains("[collapsed]"); i++) host.Execute("wait 100");
            Assert.Contains("[collapsed]", host.Execute("dump CategoryThrobber"));
            blog.Stop();
        }

        [Fact]
        public void ExportsThatCannotBeMadeSaySo()
        {
            var host = StartWithProject();
            SaveTopic(host, "Alpha");
            // The Guide project element from library.xml lets the exports be built without the
            // dialog.
            var project = ProgramSession.LibraryXml().Descendants("Project").First(p => (string)p.Attribute("Name") == "Guide");
            var template = Path.Combine(ProgramSession.Documents, "Templates", "HTML", "Basic");

            // a topic export with no topic is not made, and no page is written
            var export = new ExportManager();
            // ExportTopic is asked for with a null topic. The folder answer is queued before
            // Export is called, and Export must return false.
            export.BuildDataModel(project, null, new PublishSettings { _WhatToPublishIndex = ExportType.ExportTopic });
            Run(host, "answer folder " + Path.Combine(ProgramSession.Home, "web"));
            Assert.False(export.Export("HTML", template));

            // a PDF that cannot be written is not reported as saved
            export = new ExportManager();
            export.BuildDataModel(project, null, new PublishSettings { _WhatToPublishIndex = ExportType.ExportProject });
            // The save path lies in a folder named gone that the test never creates, so the PDF
            // cannot be written and Export must return false.
            Run(host, "answer save " + Path.Combine(ProgramSession.Home, "gone", "guide.pdf"));
            Assert.False(export.Export("PDF", null));

            // A template file that is not there gives null. Exporters that have never run return
            // null from exportSuccessful instead of true or false.
            Assert.Null(new TextTemplateParser().ParseTemplateFile("missing.html"));
            Assert.Null(new HtmlPreviewExport().exportSuccessful());
            Assert.Null(new PDFExport().exportSuccessful());
        }

        /// <summary>
        /// Bold is set on the paragraph, not on its single run, so the exporter has to carry block
        /// formatting down to the text.
        /// </summary>
        static C1Paragraph Paragraph(string text, bool bold = false)
        {
            var paragraph = new C1Paragraph();
            if (bold) paragraph.FontWeight = FontWeights.Bold;
            paragraph.Inlines.Add(new C1Run { Text = text });
            return paragraph;
        }

        [Fact]
        public void PdfExporterKeepsLinksFormattingAndIndentToTheirOwnText()
        {
            ProgramSession.Start("--out-of-browser", "--elevated");
            var doc = new C1Document();
            doc.Blocks.Add(Paragraph("First", bold: true));
            doc.Blocks.Add(Paragraph("Second", bold: true));
            // A list with no marker holds one item, and "After" follows it. The bbox check below
            // requires "After" to start at x 72, so the list's indent does not carry over to the
            // next paragraph.
            var list = new C1List { MarkerStyle = TextMarkerStyle.None };
            var item = new C1ListItem();
            item.Blocks.Add(Paragraph("Item"));
            list.ListItems.Add(item);
            doc.Blocks.Add(list);
            doc.Blocks.Add(Paragraph("After"));

            var pdf = new C1PdfDocument();
            var exporter = new RichTextPDFExporter(pdf);
            exporter.Export(doc);
            // A link followed by plain words: pdfinfo -url must report exactly one line with that
            // address, so the link covers only its own text.
            exporter.Export(new C1RichTextBox { Html = "<p><a href=\"http://example.com/a\">site</a> and some more words</p>" }.Document);
            // a cover with a sub-title and no title
            exporter.subTitle = "Sub";
            // With only subTitle set, the cover shows the sub-title in capitals, as SUB.
            exporter.AddCoverPage();
            var file = Path.Combine(ProgramSession.Home, "doc.pdf");
            using (var stream = File.Create(file)) pdf.Save(stream);

            Assert.Equal("SUB", Poppler("pdftotext", "-f 1 -l 1 " + file + " -").Trim());
            // The second bold paragraph must keep its bold in the pdftohtml output, so formatting
            // is not dropped between paragraphs.
            Assert.Contains("<b>Second</b>", Poppler("pdftohtml", "-xml -stdout -i -q " + file));
            Assert.Matches(@"xMin=""72\.0+"" [^>]*>After<", Poppler("pdftotext", "-bbox " + file + " -"));
            Assert.Single(Poppler("pdfinfo", "-url " + file).Split('\n'), l => l.Contains("http://example.com/a"));
        }
    }
}
