using System;

namespace C1.Silverlight.SpellChecker
{
   // replaces the built-in word parser
   public interface ISpellParser
   {
      CharRange GetNextWord(string text, int start, IgnoreOptions ignore, string prevWord);
      string FilterWord(string word);
   }
}
