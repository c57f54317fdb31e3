using System.Collections.ObjectModel;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The children of a <see cref="C1TextElement"/>. Adding an element makes the owner its Parent.
    /// </summary>
    public class C1TextElementCollection<T> : Collection<T> where T : C1TextElement
    {
        C1TextElement _owner;

        internal C1TextElementCollection(C1TextElement owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            item.Parent = _owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }
    }
}
