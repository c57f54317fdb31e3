/*
 * Wires hover and button behavior onto an editor control. A subtitle, rich-edit or image editor
 * control supplies its button panel and its trash, move-up and move-down buttons. Hovering shows
 * the panel and leaving hides it. Trash hides the control and pushes it onto UndoStack. The move
 * buttons shift it one slot within the edit topic's ElementPanel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication.UserControls
{
    public class BaseElementHelper
    {
        UserControl element;
        
        public bool Selected = false;

        public void AddElementBase(UserControl target)
        {
            if (target == null)
            {
                return;
            }
            // The handlers below read this field when they fire, not when they are attached, so
            // they act on whichever control was passed to the latest call.
            element = target;
            StackPanel ButtonPanel = null;
            FrameworkElement TrashButton = null;
            FrameworkElement MoveUpButton = null;
            FrameworkElement MoveDownButton = null;

            // The three control types are distinct, so at most one of these blocks fills the
            // locals. The handlers capture these locals.
            if (element is UserControls.SubTitleControl)
            {
                ButtonPanel = ((UserControls.SubTitleControl)element).EditButtons;
                TrashButton = ((UserControls.SubTitleControl)element).TrashButton;
                MoveUpButton = ((UserControls.SubTitleControl)element).MoveUpButton;
                MoveDownButton = ((UserControls.SubTitleControl)element).MoveDownButton;
            }
            if (element is UserControls.C1RichEditControl)
            {
                ButtonPanel = ((UserControls.C1RichEditControl)element).EditButtons;
                TrashButton = ((UserControls.C1RichEditControl)element).TrashButton;
                MoveUpButton = ((UserControls.C1RichEditControl)element).MoveUpButton;
                MoveDownButton = ((UserControls.C1RichEditControl)element).MoveDownButton;
            }

            if (element is UserControls.ImageEditorControl)
            {
                ButtonPanel = ((UserControls.ImageEditorControl)element).EditButtons;
                TrashButton = ((UserControls.ImageEditorControl)element).TrashButton;
                MoveUpButton = ((UserControls.ImageEditorControl)element).MoveUpButton;
                MoveDownButton = ((UserControls.ImageEditorControl)element).MoveDownButton;
            }

            element.MouseEnter += (s, e) =>
            {
                if (ButtonPanel != null)
                {
                    ButtonPanel.Visibility = Visibility.Visible;
                }
            };

            element.MouseLeave += (s, e) =>
            {
                if (ButtonPanel != null)
                {
                    ButtonPanel.Visibility = Visibility.Collapsed;
                }
            };

            // The control is only collapsed, not removed from its panel, so keeping it on
            // UndoStack leaves it available to be shown again.
            TrashButton.MouseLeftButtonUp += (s, e) =>
            {
                element.Visibility = Visibility.Collapsed;
                UndoStack.Add(element);
            };

            // The index is read before removal, and the items before it keep their places. For
            // [A,B,C], moving C (pos 2) removes it to give [A,B], then inserts at 1 to give
            // [A,C,B].
            MoveUpButton.MouseLeftButtonUp += (s, e) =>
            {
                UserControls.EditTopicControl edit = ((App)Application.Current).editTopic;
                int pos = edit.ElementPanel.Children.IndexOf(element);
                if (pos > 0)
                {
                    if (edit.ElementPanel.Children.Remove(element))
                    {
                        edit.ElementPanel.Children.Insert(pos-1, element);
                    }
                    element.UpdateLayout();
                    edit.UpdateLayout();
                }
            };

            // Count is taken before removal, so the last item is skipped. For [A,B,C], moving A
            // (pos 0) removes it to give [B,C], then inserts at 1 to give [B,A,C].
            MoveDownButton.MouseLeftButtonUp += (s, e) =>
            {
                UserControls.EditTopicControl edit = ((App)Application.Current).editTopic;
                int pos = edit.ElementPanel.Children.IndexOf(element);
                if (pos >= 0 && pos < edit.ElementPanel.Children.Count - 1)
                {
                    if (edit.ElementPanel.Children.Remove(element))
                    {
                        edit.ElementPanel.Children.Insert(pos + 1, element);
                    }
                    element.UpdateLayout();
                    edit.UpdateLayout();
                }
            };
        }
    }
}
