using System;
using System.Collections.Generic;

namespace C1.Silverlight.SpellChecker
{
   // word to replacement
   public class WordDictionary : Dictionary<string, string>
   {
   }
}
