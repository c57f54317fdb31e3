using System;
using System.Collections.Generic;
using System.Linq;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Represents a first in first out queue that has a fixed number of items.
    /// </summary>
    /// <typeparam name="T">Queue items type.</typeparam>
    internal class FixedQueue<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedQueue&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="capacity">Queue capacity.</param>
        public FixedQueue(int capacity)
        {
            // Capacity must be at least 1. With 0, the first Enqueue calls RemoveAt(0) on an empty
            // list and throws ArgumentOutOfRangeException.
            Capacity = capacity;
        }

        private List<T> _queue = new List<T>();

        /// <summary>
        /// Get queue capacity.
        /// </summary>
        public int Capacity
        {
            get;
            private set;
        }

        /// <summary>
        /// Enqueues the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Enqueue(T item)
        {
            // Evicts the oldest item only when full, so Count stays at Capacity at most.
            // Duplicates are not checked. Example: capacity 3 holding a, b, c; Enqueue(d) leaves
            // b, c, d.
            if (this._queue.Count == this.Capacity)
            {
                this._queue.RemoveAt(0);
            }
            this._queue.Add(item);
        }

        /// <summary>
        /// Clears the queue.
        /// </summary>
        public void Clear()
        {
            this._queue.Clear();
        }

        /// <summary>
        /// Indicates if queue contains item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if queue contains item otherwise <c>false</c>.</returns>
        public bool Contains(T item)
        {
            // Uses the default equality comparer for T.
            return this._queue.Contains(item);
        }

        /// <summary>
        /// Enqueues item and ensures that it will not be removed from queue until next enqueue call.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <remarks>Method does nothing if queue doesn't contains specified item.</remarks>
        public void ForceEnqueue(T item)
        {
            // Moves the first occurrence to the newest end without changing Count, so it becomes
            // the last to be evicted. Example: a, b, c becomes b, c, a; a following Enqueue(d)
            // gives c, a, d.
            if (this._queue.Contains(item))
            {
                this._queue.Remove(item);
                this._queue.Add(item);
            }
        }

        /// <summary>
        /// Converts queue to list.
        /// </summary>
        /// <returns><see cref="IList&lt;T&gt;"/> representing the queue.</returns>
        public IList<T> ToList()
        {
            // A copy ordered oldest first. Changing it does not affect the queue.
            return new List<T>(this._queue);
        }

        /// <summary>
        /// Gets current queue items count.
        /// </summary>
        public int Count
        {
            get
            {
                return this._queue.Count;
            }
        }
    }
}
