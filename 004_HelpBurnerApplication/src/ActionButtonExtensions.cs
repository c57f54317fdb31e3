using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using HelpBurnerApplication.Controls;
using HelpBurnerApplication.UserControls;

namespace HelpBurnerApplication
{
    using System.Windows.Input;

    public static class ActionButtonExtensions
    {
        public static void BindClickEventHandler(Button b,
            FrameworkElement c,
            FrameworkElement root,
            string type)
        {
          // Tag carries the type string for whoever handles the button later. The wiring below
          // shows b only while c has focus, lines b up vertically with c, and on click hides c and
          // pushes it onto UndoStack.
          b.Tag = type;

          // Bind test editor button to target control
          b.Click += (s, e) =>
          {
              // work out which type of control we have
              if (c is WatermarkTextBox)
              {
                  (c as WatermarkTextBox).Visibility = Visibility.Collapsed;
              }
              else if (c is ImageEditorControl)
              {
                      (c as ImageEditorControl).Visibility = Visibility.Collapsed;
              }
              else
              {
                  c.Visibility = Visibility.Collapsed;
              }
              
              // add control to the undo stack
              UndoStack.Add(c);

              // position button
              PositionActionButton(b, c, root);
          };

          // Display and position button when control gets focus
          c.GotFocus += (s, e) =>
          {
              // The button is made visible first because PositionActionButton only moves a visible
              // button.
              b.Visibility = Visibility.Visible;
              PositionActionButton(b, c, root);
          };

          // Hide button when control loses focus
          c.LostFocus += (s, e) =>
          {
            // Check to see if focus manager is focusing on us
            if (FocusManager.GetFocusedElement() != b)
              b.Visibility = Visibility.Collapsed;
          };
        }

        /// <summary>
        /// Returns the top-left corner of control in root's coordinate space.
        /// </summary>
        public static Point GetControlOffset(FrameworkElement control, FrameworkElement root)
        {
          GeneralTransform gt = control.TransformToVisual(root);
          return gt.Transform(new Point(0, 0));
        }

        public static void PositionActionButton(Button b,
          FrameworkElement c, FrameworkElement root)
        {
          // Hide button if control is hidden
          if (c.Visibility == Visibility.Collapsed)
            b.Visibility = Visibility.Collapsed;

          // Only the top margin follows the control. The left margin is kept and the right and
          // bottom margins are zeroed, so the button lines up with c only when its container's top
          // edge matches root's.
          if (b.Visibility == Visibility.Visible)
          {
            // Position Button
            b.Margin = new Thickness(b.Margin.Left, GetControlOffset(c, root).Y, 0, 0);
          }
        }
    }
}
