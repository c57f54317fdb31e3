/*
 * Walks up the parent chain from a rich text box to find the nearest enclosing rich edit control,
 * giving null for null input or when none exists.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using C1.Silverlight.RichTextBox;

namespace HelpBurnerApplication.UserControls
{
    /// <summary>
    /// Extensions methods to find esplicit types in a visual three structure
    /// </summary>
    internal static class UIElementExtensions
    {
        public static C1RichEditControl FindParentRichEditor(this C1RichTextBox element)
        {
            if (element == null) return null;
            bool found = false;
            FrameworkElement parent = element;
            while (parent.Parent != null && !found)
            {
                // The match is checked before stepping up, so when the loop exits on a match,
                // parent already is the editor.
                found = parent.Parent is C1RichEditControl;
                parent = (FrameworkElement)parent.Parent;
            }
            // Reaching the root without a match leaves found false and returns null.
            return found ? parent as C1RichEditControl : null;
        }
    }
}
