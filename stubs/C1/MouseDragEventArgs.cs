// Stands in for C1.Silverlight's MouseDragEventArgs: a mouse event during a drag, with the move since the last one.
using System;
using System.Windows;
using System.Windows.Input;

namespace C1.Silverlight
{
    public class MouseDragEventArgs : EventArgs
    {
        readonly MouseEventArgs _mouse;

        public MouseDragEventArgs(MouseEventArgs mouse, double deltaX, double deltaY)
        {
            _mouse = mouse;
            DeltaX = deltaX;
            DeltaY = deltaY;
        }

        public double DeltaX { get; private set; }
        public double DeltaY { get; private set; }
        public Point GetPosition(UIElement relativeTo) { return _mouse.GetPosition(relativeTo); }
    }
}
