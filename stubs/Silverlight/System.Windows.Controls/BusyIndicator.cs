// Stand-in for the Silverlight Toolkit's BusyIndicator: its content, and whether it says it is busy (nothing is drawn).
namespace System.Windows.Controls
{
    public class BusyIndicator : ContentControl
    {
        public bool IsBusy { get; set; }
        public object BusyContent { get; set; }
    }
}
