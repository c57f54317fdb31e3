using System;

namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Provides data for the <see cref="C1Book.DragPageFinished"/> event.
    /// </summary>
    public class BookDragPageFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BookDragPageFinishedEventArgs"/> class.
        /// </summary>
        /// <param name="targetPage">The page the book turns to when the drag ends.</param>
        public BookDragPageFinishedEventArgs(int targetPage)
        {
            TargetPage = targetPage;
        }

        /// <summary>
        /// Gets the page the book turns to when the drag ends.
        /// </summary>
        public int TargetPage { get; private set; }
    }
}
