using System;
using System.Collections.Generic;

namespace C1.Silverlight.SpellChecker
{
   // list of ranges (spelling errors), in text order
   public class CharRangeList : List<CharRange>
   {
   }
}
