/*
 * Holds the checker's ignore options; setting Ignore to a different value makes the owning checker
 * refresh all its monitors, while setting the same value does nothing.
 */
using System;

namespace C1.Silverlight.SpellChecker
{
   public class SpellOptions
   {
      C1SpellChecker _spell;
      IgnoreOptions _ignore = IgnoreOptions.Default;

      // c'tor
      public SpellOptions(C1SpellChecker spell)
      {
         _spell = spell;
      }

      // words that are never reported
      public IgnoreOptions Ignore
      {
         get { return _ignore; }
         set
         {
            if (_ignore != value)
            {
               _ignore = value;
               _spell.RefreshAllMonitors(true);
            }
         }
      }
   }
}
