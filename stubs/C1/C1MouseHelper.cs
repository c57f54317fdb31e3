// Stands in for C1.Silverlight's C1MouseHelper: turns an element's left-button events into clicks, double clicks
// (a second click within half a second) and drag moves.
using System;
using System.Windows;
using System.Windows.Input;

namespace C1.Silverlight
{
    public class C1MouseHelper
    {
        readonly UIElement _element;
        bool _pressed, _dragged;
        Point _last;
        DateTime _lastClick = DateTime.MinValue;

        public C1MouseHelper(UIElement element)
        {
            _element = element;
            element.MouseLeftButtonDown += OnDown;
            element.MouseMove += OnMove;
            element.MouseLeftButtonUp += OnUp;
        }

        public event MouseEventHandler MouseClick;
        public event MouseEventHandler MouseDoubleClick;
        public event EventHandler<MouseDragEventArgs> MouseDragMove;

        void OnDown(object sender, MouseButtonEventArgs e)
        {
            _pressed = true;
            _dragged = false;
            _last = e.GetPosition(null);
            _element.CaptureMouse();
        }

        void OnMove(object sender, MouseEventArgs e)
        {
            if (!_pressed) return;
            var p = e.GetPosition(null);
            if (p == _last) return;
            _dragged = true;
            var args = new MouseDragEventArgs(e, p.X - _last.X, p.Y - _last.Y);
            _last = p;
            if (MouseDragMove != null) MouseDragMove(_element, args);
        }

        void OnUp(object sender, MouseButtonEventArgs e)
        {
            if (!_pressed) return;
            _pressed = false;
            _element.ReleaseMouseCapture();
            if (_dragged) return;
            var now = DateTime.UtcNow;
            bool isDouble = now - _lastClick < TimeSpan.FromMilliseconds(500);
            _lastClick = isDouble ? DateTime.MinValue : now;
            if (MouseClick != null) MouseClick(_element, e);
            if (isDouble && MouseDoubleClick != null) MouseDoubleClick(_element, e);
        }
    }
}
