// Stand-in for the Silverlight SDK's ChildWindow: a window shown over the page through a Popup (so the host finds it);
// setting DialogResult closes it, and Closed follows every close.
using System.Windows.Controls.Primitives;

namespace System.Windows.Controls
{
    public class ChildWindow : ContentControl
    {
        Popup _popup;
        bool? _dialogResult;

        public object Title { get; set; }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { _dialogResult = value; Close(); }
        }

        public event EventHandler Closed;

        public void Show()
        {
            if (_popup == null) _popup = new Popup { Child = this };
            _popup.IsOpen = true;
        }

        // Closing a window that is not shown does nothing.
        public void Close()
        {
            if (_popup == null || !_popup.IsOpen) return;
            _popup.IsOpen = false;
            if (Closed != null) Closed(this, EventArgs.Empty);
        }
    }
}
