using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace C1.Silverlight.SpellChecker
{
   // the main dictionary: a zip file whose first entry is a UTF-8 word list, one word a line;
   // possessives ("word's") are not listed, they are correct when the word is
   public class SpellDictionary : ISpellDictionary
   {
      C1SpellChecker _spell;
      HashSet<string> _words;

      // c'tor
      public SpellDictionary(C1SpellChecker spell)
      {
         _spell = spell;
      }

      // load the word list from a dictionary file
      public void Load(Stream stream)
      {
         HashSet<string> words = new HashSet<string>(StringComparer.Ordinal);
         using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Read))
         using (StreamReader sr = new StreamReader(zip.Entries[0].Open(), Encoding.UTF8))
         {
            for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
            {
               line = line.Trim();
               if (line.Length > 0)
               {
                  words.Add(line);
               }
            }
         }
         _words = words;
         _spell.RefreshAllMonitors(true);
      }

      // true when a word list is loaded
      public bool EnsureLoaded()
      {
         return _words != null;
      }

      // a lower-case entry matches any case, a capitalized one (a name) only as written
      public bool Contains(string word)
      {
         if (_words == null)
         {
            return false;
         }
         if (_words.Contains(word) || _words.Contains(word.ToLowerInvariant()))
         {
            return true;
         }
         return word.Length > 2 && word.EndsWith("'s", StringComparison.OrdinalIgnoreCase) &&
            Contains(word.Substring(0, word.Length - 2));
      }
   }
}
