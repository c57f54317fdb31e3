using System;

namespace C1.Silverlight.SpellChecker
{
   // a source of correct words
   public interface ISpellDictionary
   {
      bool Contains(string word);
   }
}
