using System;
using System.Collections.Generic;

namespace C1.Silverlight.SpellChecker
{
   // builds the list of suggestions for a misspelt word
   public class SuggestionBuilder
   {
      C1SpellChecker _spell;

      // c'tor
      public SuggestionBuilder(C1SpellChecker spell)
      {
         _spell = spell;
      }

      // the checker's edit rules (capitalize, drop, add, change, swap, split), best first
      public string[] GetSuggestions(string word, int maxCount)
      {
         List<string> list = new List<string>();
         _spell.GetSuggestions(word, list, maxCount);
         return list.ToArray();
      }
   }
}
