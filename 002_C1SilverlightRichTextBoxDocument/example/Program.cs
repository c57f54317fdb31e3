/*
 * Round-trips an RTF file through the RtfFilter document model. The text is read as Latin-1 and
 * converted to a document, which is walked recursively to print one line per element. The document
 * is then converted back to RTF and written out. Print formats runs, pictures and other elements
 * differently and recurses into children with two more spaces of indent.
 */
using System;
using System.IO;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace RtfExample
{
    /// <summary>
    /// Reads the .rtf file named on the command line, prints its paragraphs and runs with their
    /// formatting, and writes the document back as RTF (to the second file named, else NAME.out.rtf).
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: RtfExample input.rtf [output.rtf]");
                return 1;
            }
            var filter = new RtfFilter();
            // Latin-1 maps every byte to a single char and back, so no byte of the file is lost on
            // reading or on writing the result.
            var doc = filter.ConvertToDocument(File.ReadAllText(args[0], System.Text.Encoding.Latin1));
            foreach (C1TextElement block in doc)
            {
                Print(block, "");
            }

            // ChangeExtension replaces the last extension, so book.rtf becomes book.out.rtf.
            var output = args.Length > 1 ? args[1] : Path.ChangeExtension(args[0], ".out.rtf");
            File.WriteAllText(output, filter.ConvertFromDocument(doc), System.Text.Encoding.Latin1);
            Console.WriteLine("written: " + output);
            return 0;
        }

        static void Print(C1TextElement e, string indent)
        {
            var run = e as C1Run;
            var link = e as C1Hyperlink;
            var container = e as C1InlineUIContainer;
            if (run != null)
            {
                Console.WriteLine("{0}Run \"{1}\" {2} {3}px {4} {5} {6} {7}", indent, Escape(run.Text), run.FontFamily, run.FontSize,
                    run.FontWeight == System.Windows.FontWeights.Bold ? "bold" : "normal",
                    run.FontStyle == System.Windows.FontStyles.Italic ? "italic" : "upright",
                    run.TextDecorations != null ? run.TextDecorations.ToString().ToLower() : "-", run.Foreground);
            }
            else if (container != null)
            {
                Console.WriteLine("{0}Picture {1}x{2}", indent, container.Child.Width, container.Child.Height);
            }
            else
            {
                var m = e.Margin;
                // The hyperlink format prints only argument 4, the link target. Other elements
                // print their type name without its first two characters, so C1Paragraph prints as
                // Paragraph.
                Console.WriteLine(link != null ? "{0}Hyperlink {4}" : "{0}{1} {2} margin {3} line height {5} background {6}",
                    indent, e.GetType().Name.Substring(2), e.TextAlignment, string.Format("{0},{1},{2},{3}", m.Left, m.Top, m.Right, m.Bottom),
                    link != null ? link.NavigateUri : null, e.LineHeight, e.Background != null ? e.Background.ToString() : "-");
            }
            foreach (C1TextElement child in e)
            {
                Print(child, indent + "  ");
            }
        }

        static string Escape(string text)
        {
            // Only tabs and line feeds are escaped, shown as \t and \n.
            return text.Replace("\t", "\\t").Replace("\n", "\\n");
        }
    }
}
