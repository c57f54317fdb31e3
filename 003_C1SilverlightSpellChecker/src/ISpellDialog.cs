using System;

namespace C1.Silverlight.SpellChecker
{
   // a dialog that walks the user through the errors of an editor
   public interface ISpellDialog
   {
      void Initialize(C1SpellChecker spell, ISpellCheckableEditor editor, CharRangeList errors);
      ISpellCheckableEditor Editor { get; }
      int ErrorCount { get; }
   }
}
