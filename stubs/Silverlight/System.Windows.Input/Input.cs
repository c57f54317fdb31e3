// Stand-in for Silverlight 5's System.Windows.Input: mouse and keyboard event arguments, keys, cursors.
namespace System.Windows.Input
{
    /// <summary>
    /// Delegates, event arguments, key and modifier codes, cursors and stylus points modelled on
    /// Silverlight's input and ink API; mouse arguments keep the position relative to the root, and
    /// GetPosition turns it relative to an element by subtracting that element's RootOffset.
    /// </summary>
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point Position; // relative to the root

        public MouseEventArgs() { }
        internal MouseEventArgs(Point position) { Position = position; }
        public bool Handled { get; set; }
        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null) return Position;
            var origin = relativeTo.RootOffset();
            return new Point(Position.X - origin.X, Position.Y - origin.Y);
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs() { }
        internal MouseButtonEventArgs(Point position) : base(position) { }
        public int ClickCount { get; internal set; }
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs() { }
        internal KeyEventArgs(Key key) { Key = key; }
        public bool Handled { get; set; }
        public Key Key { get; internal set; }
        public int PlatformKeyCode { get; internal set; }
    }

    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 30, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 56, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumPad0 = 68, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 78, Add = 79, Subtract = 80, Decimal = 81, Divide = 82,
        Unknown = 255
    }

    [Flags]
    public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8, Apple = 8 }

    public static class Keyboard
    {
        // Set by the host while it plays a key with modifiers.
        public static ModifierKeys Modifiers { get; internal set; }
    }

    public sealed class Cursor
    {
        readonly string _name;
        internal Cursor(string name) { _name = name; }
        public override string ToString() { return _name; }
    }

    public static class Cursors
    {
        public static Cursor Arrow { get { return new Cursor("Arrow"); } }
        public static Cursor Hand { get { return new Cursor("Hand"); } }
        public static Cursor Wait { get { return new Cursor("Wait"); } }
        public static Cursor IBeam { get { return new Cursor("IBeam"); } }
        public static Cursor SizeNS { get { return new Cursor("SizeNS"); } }
        public static Cursor SizeWE { get { return new Cursor("SizeWE"); } }
        public static Cursor None { get { return new Cursor("None"); } }
        public static Cursor Stylus { get { return new Cursor("Stylus"); } }
        public static Cursor Eraser { get { return new Cursor("Eraser"); } }
    }
}

namespace System.Windows.Ink
{
    public struct StylusPoint
    {
        public StylusPoint(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public sealed class StylusPointCollection : System.Collections.ObjectModel.Collection<StylusPoint>
    {
        public void Add(StylusPointCollection points) { foreach (var p in points) Add(p); }
    }
}
