/*
 * Classifies pointer positions over one element as corner, centre or outside zones and turns them
 * into events. Moving without a press updates CurrentZone, whose setter fires the old corner's
 * leave event, then the new corner's enter event, then CurrentZoneChanged. A left press inside a
 * corner records the press, captures the mouse and arms a drag. The first move to a new position
 * fires DragStart, every move fires DragMove with the step since the last position, and the
 * release fires DragCompleted only if a drag began. While a press is held the zone is not updated,
 * so enter and leave events pause during a drag.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Tracks which zone of the book the pointer is in: the four corners, FoldSize wide, the centre, or out of the
    /// book. Raises enter and leave events for the corners, and turns a press in a corner followed by mouse moves
    /// into a drag.
    /// </summary>
    internal class BookZonesManager
    {
        FrameworkElement _element;
        BookZone _currentZone;
        /// <summary>
        /// Non-null means a corner press is held; it is cleared on release, which also ends the
        /// dragging state.
        /// </summary>
        MouseButtonEventArgs _pressArgs;
        bool _dragging;
        /// <summary>
        /// Position of the press or of the last move, in element coordinates; drag deltas are
        /// measured from here.
        /// </summary>
        Point _lastPosition;

        public BookZonesManager(FrameworkElement element)
        {
            _element = element;
            _element.MouseMove += OnMouseMove;
            _element.MouseLeave += OnMouseLeave;
            _element.MouseLeftButtonDown += OnMouseLeftButtonDown;
            _element.MouseLeftButtonUp += OnMouseLeftButtonUp;
        }

        /// <summary>
        /// Gets or sets the width and height of each corner zone.
        /// </summary>
        public double FoldSize { get; set; }

        /// <summary>
        /// Gets the zone the pointer was last seen in.
        /// </summary>
        public BookZone CurrentZone
        {
            get { return _currentZone; }
            private set
            {
                // Setting the same zone raises nothing, so repeated moves within one zone are
                // silent.
                if (_currentZone == value)
                    return;
                BookZone old = _currentZone;
                _currentZone = value;
                // Leave for the old zone runs before Enter for the new one. Center and Out have no
                // handlers, so moving from TopLeft to Center raises only TopLeftZoneLeave and then
                // CurrentZoneChanged.
                Raise(Leave(old));
                Raise(Enter(value));
                if (CurrentZoneChanged != null)
                    CurrentZoneChanged(this, new PropertyChangedEventArgs<BookZone> { OldValue = old, NewValue = value });
            }
        }

        public event EventHandler<EventArgs> BottomRightZoneEnter;
        public event EventHandler<EventArgs> BottomRightZoneLeave;
        public event EventHandler<EventArgs> TopRightZoneEnter;
        public event EventHandler<EventArgs> TopRightZoneLeave;
        public event EventHandler<EventArgs> BottomLeftZoneEnter;
        public event EventHandler<EventArgs> BottomLeftZoneLeave;
        public event EventHandler<EventArgs> TopLeftZoneEnter;
        public event EventHandler<EventArgs> TopLeftZoneLeave;
        public event EventHandler<MouseDragEventArgs> DragStart;
        public event EventHandler<MouseDragEventArgs> DragMove;
        public event EventHandler<MouseDragEventArgs> DragCompleted;
        public event EventHandler<PropertyChangedEventArgs<BookZone>> CurrentZoneChanged;

        EventHandler<EventArgs> Enter(BookZone zone)
        {
            switch (zone)
            {
                case BookZone.BottomRight: return BottomRightZoneEnter;
                case BookZone.TopRight: return TopRightZoneEnter;
                case BookZone.BottomLeft: return BottomLeftZoneEnter;
                case BookZone.TopLeft: return TopLeftZoneEnter;
                default: return null;
            }
        }

        EventHandler<EventArgs> Leave(BookZone zone)
        {
            switch (zone)
            {
                case BookZone.BottomRight: return BottomRightZoneLeave;
                case BookZone.TopRight: return TopRightZoneLeave;
                case BookZone.BottomLeft: return BottomLeftZoneLeave;
                case BookZone.TopLeft: return TopLeftZoneLeave;
                default: return null;
            }
        }

        void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The corner zones are FoldSize squares at the element's corners; the rest of the element is the centre.
        /// </summary>
        BookZone HitTest(Point p)
        {
            // Points on the edge count as inside. With width 400, height 300 and FoldSize 50, the
            // point (380, 20) is both right (X > 350) and top (Y < 50), so it gives TopRight,
            // while (200, 20) gives Center. If FoldSize exceeds half the width, a point can be
            // both left and right, and the order of the tests then prefers the left corners.
            double width = _element.ActualWidth;
            double height = _element.ActualHeight;
            if (p.X < 0 || p.Y < 0 || p.X > width || p.Y > height)
                return BookZone.Out;
            bool left = p.X < FoldSize, right = p.X > width - FoldSize;
            bool top = p.Y < FoldSize, bottom = p.Y > height - FoldSize;
            if (top && left) return BookZone.TopLeft;
            if (bottom && left) return BookZone.BottomLeft;
            if (top && right) return BookZone.TopRight;
            if (bottom && right) return BookZone.BottomRight;
            return BookZone.Center;
        }

        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The zone is recomputed on the press itself, since the last MouseMove may have come
            // before the pointer reached this point.
            CurrentZone = HitTest(e.GetPosition(_element));
            // Only a page corner can be grabbed.
            if (CurrentZone == BookZone.Out || CurrentZone == BookZone.Center)
                return;
            _pressArgs = e;
            _lastPosition = e.GetPosition(_element);
            // Capture keeps MouseMove and the button-up coming to this element even when the
            // pointer leaves it during the drag.
            _element.CaptureMouse();
        }

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(_element);
            if (_pressArgs == null)
            {
                CurrentZone = HitTest(p);
                return;
            }
            if (!_dragging)
            {
                // A move event at the press point does not start a drag, so a click without motion
                // never raises DragStart or DragCompleted.
                if (p == _lastPosition)
                    return;
                _dragging = true;
                if (DragStart != null)
                    DragStart(this, new MouseDragEventArgs(_pressArgs, 0, 0));
            }
            // The first DragMove follows DragStart in the same event. For example, a press at
            // (390, 290) followed by moves to (380, 285) and (370, 283) gives steps of (-10, -5)
            // and (-10, -2).
            MouseDragEventArgs args = new MouseDragEventArgs(e, p.X - _lastPosition.X, p.Y - _lastPosition.Y);
            _lastPosition = p;
            if (DragMove != null)
                DragMove(this, args);
        }

        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_pressArgs == null)
                return;
            bool dragged = _dragging;
            Point p = e.GetPosition(_element);
            // The state is cleared before DragCompleted runs, so a handler already sees the
            // manager ready for a new press. The completed delta runs from the last move to the
            // release point.
            _pressArgs = null;
            _dragging = false;
            _element.ReleaseMouseCapture();
            if (dragged && DragCompleted != null)
                DragCompleted(this, new MouseDragEventArgs(e, p.X - _lastPosition.X, p.Y - _lastPosition.Y));
        }

        void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // While a press is held, leaving does not reset the zone; with the mouse captured, the
            // drag carries on.
            if (_pressArgs == null)
                CurrentZone = BookZone.Out;
        }
    }
}
