// Stand-in for Silverlight 5's SaveFileDialog: answered from the host's "save" answers (a file path); with none queued it is cancelled.
using System.IO;
using System.Windows.Hosting;

namespace System.Windows.Controls
{
    public sealed class SaveFileDialog
    {
        string _path;

        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public string SafeFileName { get { return _path == null ? "" : Path.GetFileName(_path); } }

        public bool? ShowDialog()
        {
            _path = Dialogs.Take("save");
            if (_path != null && Path.GetExtension(_path).Length == 0 && !string.IsNullOrEmpty(DefaultExt)) _path += "." + DefaultExt.TrimStart('.');
            return _path != null;
        }

        public Stream OpenFile()
        {
            if (_path == null) throw new InvalidOperationException("No file was selected.");
            return File.Create(_path);
        }
    }
}
