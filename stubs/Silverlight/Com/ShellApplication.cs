// Stand-in for the Windows shell's COM object "Shell.Application": BrowseForFolder is answered from the host's
// "folder" answers (cancelled, null, with none queued); Open tells the host the folder it was asked to show.
using System.Windows.Hosting;

namespace Shell
{
    public class Application
    {
        public Folder BrowseForFolder(int hwnd, string title, int options, object rootFolder)
        {
            var path = Dialogs.Take("folder");
            return path == null ? null : new Folder { Self = new FolderItem { Path = path } };
        }

        public void Open(object folder)
        {
            Dialogs.Seen.Add("open folder: " + System.Convert.ToString(folder));
        }
    }

    public class Folder
    {
        public FolderItem Self { get; internal set; }
    }

    public class FolderItem
    {
        public string Path { get; internal set; }
    }
}
