using System;
using System.Windows.Controls;

namespace C1.Silverlight.SpellChecker
{
   // an editor the spell checker and its dialog can work on
   public interface ISpellCheckableEditor
   {
      Control Control { get; }
      string Text { get; }
      int SelectionStart { get; }
      string SelectedText { get; set; }
      void Select(int start, int length);
      void BeginSpell();
      bool HasMoreText();
      void EndSpell();
   }
}
