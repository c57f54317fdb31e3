/*
 * Keeps words in a plain list with linear lookups; every change that alters the list tells the
 * checker to refresh all its monitors.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace C1.Silverlight.SpellChecker
{
   // a list of words that count as correct; changes raise the checker's DictionaryChanged
   public class WordList : ICollection<string>
   {
      C1SpellChecker _spell;
      List<string> _words = new List<string>();

      // c'tor
      public WordList(C1SpellChecker spell)
      {
         _spell = spell;
      }

      // a lower-case entry matches any case
      public bool Contains(string word)
      {
         // Lookup is exact first, then in lower case: with 'paris' stored, 'Paris' matches, but
         // with 'Paris' stored, 'paris' does not.
         return _words.Contains(word) || _words.Contains(word.ToLowerInvariant());
      }
      public void Add(string word)
      {
         // Duplicates are skipped without a refresh. The comparison is case-sensitive, so 'Word'
         // and 'word' are both kept.
         if (!_words.Contains(word))
         {
            _words.Add(word);
            _spell.RefreshAllMonitors(true);
         }
      }
      public bool Remove(string word)
      {
         bool removed = _words.Remove(word);
         if (removed)
         {
            _spell.RefreshAllMonitors(true);
         }
         return removed;
      }
      public void Clear()
      {
         _words.Clear();
         // Refreshes even when the list was already empty.
         _spell.RefreshAllMonitors(true);
      }
      public int Count
      {
         get { return _words.Count; }
      }
      public bool IsReadOnly
      {
         get { return false; }
      }
      public void CopyTo(string[] array, int index)
      {
         _words.CopyTo(array, index);
      }
      public IEnumerator<string> GetEnumerator()
      {
         return _words.GetEnumerator();
      }
      IEnumerator IEnumerable.GetEnumerator()
      {
         return _words.GetEnumerator();
      }
   }
}
