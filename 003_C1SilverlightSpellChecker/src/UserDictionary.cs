/*
 * Adds isolated-storage load and save to the word list. Load replaces the list with the file's
 * non-empty lines, and save writes every word on its own line, overwriting the file.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;

namespace C1.Silverlight.SpellChecker
{
   // words the user added, kept in isolated storage as a UTF-8 list, one word a line
   public class UserDictionary : WordList
   {
      // c'tor
      public UserDictionary(C1SpellChecker spell)
         : base(spell)
      {
      }

      public void AddWord(string word)
      {
         Add(word);
      }

      public void LoadFromIsolatedStorage(string fileName)
      {
         using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
         {
            if (!store.FileExists(fileName))
            {
               return;
            }
            using (StreamReader sr = new StreamReader(store.OpenFile(fileName, FileMode.Open, FileAccess.Read), Encoding.UTF8))
            {
               // The list is cleared only after the file is known to exist, so a missing file
               // keeps the current words; the clear and each new word refresh the checker's
               // monitors.
               Clear();
               for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
               {
                  if (line.Length > 0)
                  {
                     Add(line);
                  }
               }
            }
         }
      }
      public void SaveToIsolatedStorage(string fileName)
      {
         // FileMode.Create truncates an existing file, so words removed from the list also
         // disappear from the saved file.
         using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
         using (StreamWriter sw = new StreamWriter(store.OpenFile(fileName, FileMode.Create, FileAccess.Write), Encoding.UTF8))
         {
            foreach (string word in this)
            {
               sw.WriteLine(word);
            }
         }
      }
   }
}
