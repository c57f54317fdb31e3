// Stands in for C1.Silverlight's C1Window: a window with a header shown over the page (in a Popup); ShowModal, Close, Closed, DialogResult.
// Close asks Closing first; Hide takes the window away without closing it; Left and Top place it.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace C1.Silverlight
{
    public class C1Window : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(C1Window), null);

        Popup _popup;

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        public MessageBoxResult DialogResult { get; set; }
        public bool ShowMaximizeButton { get; set; }
        public bool ShowMinimizeButton { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }

        public event CancelEventHandler Closing;
        public event EventHandler Closed;

        public void ShowModal()
        {
            if (_popup == null) _popup = new Popup();
            _popup.Child = this;
            _popup.HorizontalOffset = Left;
            _popup.VerticalOffset = Top;
            _popup.IsOpen = true;
        }

        public void Hide()
        {
            if (_popup != null) _popup.IsOpen = false;
        }

        // Closing a window that is not shown does nothing.
        public void Close()
        {
            if (_popup == null || !_popup.IsOpen) return;
            var e = new CancelEventArgs();
            if (Closing != null) Closing(this, e);
            if (e.Cancel) return;
            _popup.IsOpen = false;
            _popup.Child = null;
            if (Closed != null) Closed(this, EventArgs.Empty);
        }
    }
}
