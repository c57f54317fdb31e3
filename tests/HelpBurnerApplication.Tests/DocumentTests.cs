/*
 * Checks RtfFilter's RTF reader and writer against RTF written by hand in the tests. Sample holds
 * one paragraph per feature: character formatting, paragraph spacing, a bullet, a numbered line, a
 * hyperlink field, a picture, escaped characters and a plain last line. TextOf, All and Run walk
 * the resulting element tree. Describe flattens the tree into one line per element, so a round
 * trip can be compared as plain strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;

namespace HelpBurnerApplication.Tests
{
    public class DocumentTests
    {
        const string Sample = @"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0\fswiss Arial;}{\f1\froman Times New Roman;}}
{\colortbl;\red255\green0\blue0;\red0\green0\blue255;}{\*\generator Writer;}{\info{\title Sample}}
\pard\qc\f1\fs32 Title \b bold\b0  \i italic\i0  \ul under\ulnone  \cf1 red\cf0\par
\pard\li720\ri360\sb240\sa120\sl360\slmult1\cbpat2\fs24 Indented\par
\pard\bullet\tab Bullet\par
1.\tab Numbered\par
See {\field{\*\fldinst{HYPERLINK ""http://example.com/x""}}{\fldrslt{\ul\cf2 the site}}} now.\par
Pic {\pict\wmetafile8\picwgoal1440\pichgoal720 0102030405
060708}.\par
Caf\'e9 \u26085?\u26412? \u8364\'80\u8212\par
Next\par
}";

        /// <summary>
        /// A run gives its own text; any other element gives its children's text joined in order,
        /// found recursively.
        /// </summary>
        static string TextOf(C1TextElement e)
        {
            var run = e as C1Run;
            return run != null ? run.Text : string.Concat(e.Select(TextOf));
        }

        /// <summary>
        /// The element followed by all its descendants in document order, each parent before its
        /// children.
        /// </summary>
        static IEnumerable<C1TextElement> All(C1TextElement e)
        {
            return new[] { e }.Concat(e.SelectMany(All));
        }

        /// <summary>
        /// The first run whose text contains the given text; First throws if no run does, which
        /// fails the test.
        /// </summary>
        static C1Run Run(C1Document doc, string text)
        {
            return All(doc).OfType<C1Run>().First(r => r.Text.Contains(text));
        }

        // every paragraph, link, picture and non-empty run with its formatting, one a line
        static string Describe(C1Document doc)
        {
            // A run line is text|font|size to one decimal|weight|style|decorations|foreground.
            // Paragraphs give alignment, margin, line height and background, links give their
            // address, and pictures give their size. Empty runs and other element kinds map to
            // null and are dropped, so only elements with content are compared.
            return string.Join("\n", All(doc).Select(e =>
                e is C1Run r ? (r.Text.Length == 0 ? null : string.Join("|", r.Text, r.FontFamily, r.FontSize.ToString("0.0"), r.FontWeight, r.FontStyle, r.TextDecorations, r.Foreground)) :
                e is C1Paragraph p ? string.Join("|", "P", p.TextAlignment, p.Margin, p.LineHeight, p.Background) :
                e is C1Hyperlink h ? "L|" + h.NavigateUri :
                e is C1InlineUIContainer c ? "Pic|" + c.Child.Width + "x" + c.Child.Height : null).Where(s => s != null));
        }

        [Fact]
        public void RtfToDocument_GivesParagraphsAndRunsWithTheirFormatting()
        {
            var doc = new RtfFilter().ConvertToDocument(Sample);
            var pars = doc.Blocks.Cast<C1Paragraph>().ToList();
            Assert.Equal(new[] { "Title bold italic under red", "Indented", "●\tBullet", "1.\tNumbered", "See the site now.", "Pic .", "Café 日本 €—", "Next" }, pars.Select(TextOf));
            Assert.Equal(C1TextAlignment.Center, pars[0].TextAlignment);
            Assert.Equal("Times New Roman", Run(doc, "Title").FontFamily.Source);
            // The size is compared to three decimals: 16 pt × 96 / 72 ≈ 21.333 px.
            Assert.Equal(16 * 96 / 72.0, Run(doc, "Title").FontSize, 3);
            Assert.Equal(FontWeights.Bold, Run(doc, "bold").FontWeight);
            Assert.Equal(FontStyles.Italic, Run(doc, "italic").FontStyle);
            Assert.Same(C1TextDecorations.Underline, Run(doc, "under").TextDecorations);
            Assert.Equal(Colors.Red, ((SolidColorBrush)Run(doc, "red").Foreground).Color);
            // Thickness takes left, top, right, bottom: here \li720, \sb240, \ri360 and \sa120,
            // each divided by 15 twips per pixel.
            Assert.Equal(new Thickness(48, 16, 24, 8), pars[1].Margin);
            Assert.Equal(1.5, pars[1].LineHeight);
            var link = pars[4].Inlines.OfType<C1Hyperlink>().Single();
            Assert.Equal("http://example.com/x", link.NavigateUri.ToString());
            Assert.Equal(Colors.Blue, ((SolidColorBrush)Run(doc, "the site").Foreground).Color);
            var picture = pars[5].Inlines.OfType<C1InlineUIContainer>().Single().Child;
            Assert.Equal(new[] { 96.0, 48.0 }, new[] { picture.Width, picture.Height });
        }

        /// <summary>
        /// Writing a read document and reading it again must give the same Describe output. The
        /// written groups must also balance, with as many opening braces as closing ones.
        /// </summary>
        [Fact]
        public void DocumentToRtf_ReadsBackToTheSameTextAndFormatting()
        {
            var filter = new RtfFilter();
            var doc = filter.ConvertToDocument(Sample);
            var rtf = filter.ConvertFromDocument(doc);
            Assert.Equal(rtf.Count(c => c == '{'), rtf.Count(c => c == '}'));
            Assert.Equal(Describe(doc), Describe(filter.ConvertToDocument(rtf)));
        }

        /// <summary>
        /// Each list item must come back as its own paragraph, with its marker written as a number,
        /// a dot and a tab in front of the text.
        /// </summary>
        [Fact]
        public void ListItemsWriteOneParagraphEach()
        {
            var list = new C1List { MarkerStyle = TextMarkerStyle.UpperLatin };
            foreach (var text in new[] { "one", "two" })
            {
                var par = new C1Paragraph();
                par.Inlines.Add(new C1Run { Text = text });
                var item = new C1ListItem();
                item.Blocks.Add(par);
                list.ListItems.Add(item);
            }
            var doc = new C1Document();
            doc.Blocks.Add(list);
            var back = new RtfFilter().ConvertToDocument(new RtfFilter().ConvertFromDocument(doc));
            Assert.Equal(new[] { "1.\tone", "2.\ttwo" }, back.Blocks.Select(TextOf));
        }

        /// <summary>
        /// Bold set inside a group must end where that group closes, also when the group holds a
        /// destination such as a bookmark, a font table or a color table. Outside a group, \plain
        /// must end it. In every case A is bold and B is normal.
        /// </summary>
        [Theory]
        [InlineData(@"{\rtf1{\b A{\*\bkmkstart x}} B}")]
        [InlineData(@"{\rtf1{\b A{\fonttbl{\f0 Arial;}}} B}")]
        [InlineData(@"{\rtf1{\b A{\colortbl;\red1\green2\blue3;}} B}")]
        [InlineData(@"{\rtf1\b A\plain B}")]
        public void BoldEndsWithItsGroupOrPlain(string rtf)
        {
            var doc = new RtfFilter().ConvertToDocument(rtf);
            Assert.Equal(FontWeights.Bold, Run(doc, "A").FontWeight);
            Assert.Equal(FontWeights.Normal, Run(doc, "B").FontWeight);
        }

        /// <summary>
        /// Alignment set in a group holds for the paragraph closed inside that group and is dropped
        /// for the next one. A final paragraph with no \par is still kept, with its alignment.
        /// </summary>
        [Fact]
        public void ParagraphFormattingEndsWithItsGroup()
        {
            var doc = new RtfFilter().ConvertToDocument(@"{\rtf1{\qc centered\par} left\par}");
            Assert.Equal(new[] { C1TextAlignment.Center, C1TextAlignment.Left }, doc.Blocks.Select(b => b.TextAlignment));
            Assert.Equal(C1TextAlignment.Center, new RtfFilter().ConvertToDocument(@"{\rtf1\qc last}").Blocks.Single().TextAlignment);
        }

        /// <summary>
        /// The same RtfFilter is used twice. The first document's code page, 1251, must not carry
        /// over, so \'e9 in the second is read with the default page and gives é.
        /// </summary>
        [Fact]
        public void SecondConversionStartsWithTheDefaultCodePage()
        {
            var filter = new RtfFilter();
            filter.ConvertToDocument(@"{\rtf1\ansi\ansicpg1251 x\par}");
            Assert.Equal("é", TextOf(filter.ConvertToDocument(@"{\rtf1 \'e9\par}")));
        }

        /// <summary>
        /// Neither \'zz, which has no hex digits, nor \'e, cut off by the end of the text, adds a
        /// character; the text around them is kept.
        /// </summary>
        [Fact]
        public void HexEscapeWithoutItsTwoDigitsGivesNoCharacter()
        {
            Assert.Equal("Caf and Caf", TextOf(new RtfFilter().ConvertToDocument(@"{\rtf1 Caf\'zz and Caf\'e")));
        }

        /// <summary>
        /// The example program reads the file and writes in.out.rtf beside it. Café, written in
        /// Latin-1 at one byte per character, must come back the same way.
        /// </summary>
        [Fact]
        public void ExampleReadsAndWritesOneByteACharacter()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "in.rtf");
            File.WriteAllBytes(file, System.Text.Encoding.Latin1.GetBytes(@"{\rtf1 Café\par}"));
            RtfExample.Program.Main(new[] { file });
            Assert.Contains("Café", File.ReadAllText(Path.ChangeExtension(file, ".out.rtf"), System.Text.Encoding.Latin1));
        }
    }
}
