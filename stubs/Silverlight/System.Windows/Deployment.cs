// Stand-in for Silverlight 5's Deployment: only Current, whose Dispatcher is the host's UI-thread dispatcher.
namespace System.Windows
{
    public sealed class Deployment : DependencyObject
    {
        static readonly Deployment _current = new Deployment();
        public static Deployment Current { get { return _current; } }
    }
}
