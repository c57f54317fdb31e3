// Stand-in for Silverlight 5's OpenFileDialog: answered from the host's "open" answers (a file path); with none queued it is cancelled.
using System.IO;
using System.Windows.Hosting;

namespace System.Windows.Controls
{
    public sealed class OpenFileDialog
    {
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public bool Multiselect { get; set; }
        public FileInfo File { get; private set; }

        public bool? ShowDialog()
        {
            var path = Dialogs.Take("open");
            File = path == null ? null : new FileInfo(path);
            return path != null;
        }
    }
}
