using System;

namespace C1.Silverlight.SpellChecker
{
   // kinds of words the spell checker does not check
   [Flags]
   public enum IgnoreOptions
   {
      None = 0,
      HtmlTags = 1,
      Urls = 2,
      Numbers = 4,
      UpperCase = 8,
      MixedCase = 16,
      Default = Numbers | UpperCase | MixedCase
   }
}
