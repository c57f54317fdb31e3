// Stands in for C1.Silverlight's PropertyChangedEventArgs<T>: the old and new value of a changed property.
using System;

namespace C1.Silverlight
{
    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public T OldValue { get; set; }
        public T NewValue { get; set; }
    }
}
