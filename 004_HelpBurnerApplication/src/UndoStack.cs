/*
 * Keeps one app-wide, last-in-first-out history of UI elements. Add pushes an element and raises
 * AddEvent. Undo pops the newest element, makes it visible again and raises UndoEvent, so an
 * element is restored only by setting its visibility.
 */
using System.Collections.Generic;
using System.Windows;
using HelpBurnerApplication.UserControls;
using System.Windows.Controls;
using HelpBurnerApplication.Models;
using HelpBurnerApplication.UserControls.Annotations;

namespace HelpBurnerApplication
{
    public delegate void UndoHandler(FrameworkElement f);

    public static class UndoStack
    {
        static Stack<FrameworkElement> _stack = new Stack<FrameworkElement>();

        public static void Clear()
        {            
            _stack.Clear();
        }

        public static event UndoHandler AddEvent;

        public static void Add(FrameworkElement f)
        {
            // A null element is ignored: nothing is pushed and no event fires.
            if (f == null)
                return;
            _stack.Push(f);
            if (AddEvent != null)
                AddEvent(f);
        }

        public static bool CanUndo()
        {
            return _stack.Count > 0;
        }

        public static FrameworkElement Peek()
        {
            // Returns null on an empty history instead of throwing, as Stack.Peek would.
            if (!CanUndo())
                return null;
            return _stack.Peek();
        }

        public static event UndoHandler UndoEvent;

        public static void Undo()
        {
            if (_stack.Count > 0)
            {
                FrameworkElement item = _stack.Pop();
                if (item != null)
                {
                    // An image editor also needs its inner layers set: when it is empty,
                    // NoImageArea is shown and AnnotationOwner hidden, and otherwise the reverse.
                    if (item is ImageEditorControl)
                    {
                        ImageEditorControl imageEditor = item as ImageEditorControl;
                        imageEditor.NoImageArea.Visibility = imageEditor.IsEmpty() ? Visibility.Visible : Visibility.Collapsed;
                        imageEditor.AnnotationOwner.Visibility = imageEditor.IsEmpty() ? Visibility.Collapsed : Visibility.Visible;
                    }
                    item.Visibility = Visibility.Visible;
                    if (UndoEvent != null)
                        UndoEvent(item);
                }
            }
        }
    }
}
