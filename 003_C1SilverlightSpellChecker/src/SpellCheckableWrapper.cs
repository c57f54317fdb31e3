using System;
using System.Windows.Controls;

namespace C1.Silverlight.SpellChecker
{
   // ISpellCheckableEditor over a TextBox (its whole text is checked at once)
   public class SpellCheckableWrapper : ISpellCheckableEditor
   {
      TextBox _textBox;

      // c'tor
      SpellCheckableWrapper(TextBox textBox)
      {
         _textBox = textBox;
      }

      // create a wrapper for a known editor control, null for any other control
      public static ISpellCheckableEditor CreateWrapper(Control control)
      {
         TextBox tb = control as TextBox;
         return tb != null ? new SpellCheckableWrapper(tb) : null;
      }

      public Control Control
      {
         get { return _textBox; }
      }
      public string Text
      {
         get { return _textBox.Text; }
      }
      public int SelectionStart
      {
         get { return _textBox.SelectionStart; }
      }
      public string SelectedText
      {
         get { return _textBox.SelectedText; }
         set { _textBox.SelectedText = value; }
      }
      public void Select(int start, int length)
      {
         _textBox.Select(start, length);
      }
      public void BeginSpell()
      {
      }
      public bool HasMoreText()
      {
         return false;
      }
      public void EndSpell()
      {
      }
   }
}
