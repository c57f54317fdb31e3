// Stand-in for ComponentOne's C1ZipFile and C1ZipEntry (C1.C1Zip): reads a zip through System.IO.Compression.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace C1.C1Zip
{
    public class C1ZipFile
    {
        readonly List<C1ZipEntry> _entries = new List<C1ZipEntry>();

        public IEnumerable<C1ZipEntry> Entries { get { return _entries; } }

        public void Open(string fileName)
        {
            _entries.Clear();
            using (var zip = ZipFile.OpenRead(fileName))
                foreach (var e in zip.Entries)
                    _entries.Add(new C1ZipEntry(fileName, e.FullName, e.FullName.EndsWith("/") || (e.ExternalAttributes & 0x10) != 0 ? FileAttributes.Directory : FileAttributes.Normal));
        }
    }

    public class C1ZipEntry
    {
        readonly string _zipFile;

        internal C1ZipEntry(string zipFile, string fileName, FileAttributes attributes)
        {
            _zipFile = zipFile;
            FileName = fileName;
            Attributes = attributes;
        }

        public string FileName { get; private set; }
        public FileAttributes Attributes { get; private set; }

        // Writes the entry's content to fileName, replacing it.
        public void Extract(string fileName)
        {
            using (var zip = ZipFile.OpenRead(_zipFile))
                zip.GetEntry(FileName).ExtractToFile(fileName, true);
        }
    }
}

// C1.Silverlight.Zip: a namespace that ExportManager.cs and RichTextPDFExporter.cs import; nothing in it is called.
namespace C1.Silverlight.Zip
{
    internal static class NamespaceHolder { }
}
