/*
 * Reads localized strings by name through a ResourceManager based on this class's full name;
 * lookups follow the current UI culture and give null for a missing name.
 */
using System;
using System.Resources;

namespace C1.Silverlight.SpellChecker.Resources
{
   // strings of C1_Silverlight_SpellChecker.resx
   internal class C1_Silverlight_SpellChecker
   {
      static ResourceManager _rm = new ResourceManager(typeof(C1_Silverlight_SpellChecker).FullName, typeof(C1_Silverlight_SpellChecker).Assembly);

      internal static string ignoreAll
      {
         get { return _rm.GetString("ignoreAll"); }
      }
      internal static string add
      {
         get { return _rm.GetString("add"); }
      }
      internal static string spelling
      {
         get { return _rm.GetString("spelling"); }
      }
   }
}
