using System;
using C1.Silverlight;

namespace C1.Silverlight.SpellChecker
{
   // a word in a text
   public class CharRange : ICharRange
   {
      int _start;
      string _text;
      bool _duplicate;

      // c'tor
      public CharRange(int start, string text, bool duplicate)
      {
         _start = start;
         _text = text;
         _duplicate = duplicate;
      }

      public int Start
      {
         get { return _start; }
      }
      public int Length
      {
         get { return _text.Length; }
      }
      // position just past the word
      public int End
      {
         get { return _start + _text.Length; }
      }
      public string Text
      {
         get { return _text; }
      }
      // the word repeats the word before it
      public bool Duplicate
      {
         get { return _duplicate; }
      }

      //------------------------------------------------------------------------
      // get the next word at or after start, null when there are no more words
      public static CharRange GetNextWord(string text, int start, IgnoreOptions ignore, string prevWord)
      {
         // skip to the start of the next word
         bool tags = (ignore & IgnoreOptions.HtmlTags) != 0;
         int len = text.Length;
         int pos = start;
         while (pos < len && !char.IsLetterOrDigit(text, pos) && !(tags && text[pos] == '<'))
         {
            pos++;
         }
         if (pos >= len)
         {
            return null;
         }

         int end = pos + 1;
         if (text[pos] == '<')
         {
            // html tag: up to and including the closing bracket
            end = text.IndexOf('>', pos);
            end = end < 0 ? len : end + 1;
         }
         else
         {
            while (end < len)
            {
               if (char.IsLetterOrDigit(text, end))
               {
                  end++;
                  continue;
               }

               // apostrophes and url chars stay inside a word only when a letter or digit follows,
               // so a trailing '.' is not part of the word
               int next = end;
               while (next < len && IsInnerChar(text[next]))
               {
                  next++;
               }
               if (next == end || next >= len || !char.IsLetterOrDigit(text, next))
               {
                  break;
               }
               end = next;
            }
         }

         // same word again, with only white space in between
         string word = text.Substring(pos, end - pos);
         bool dupe = prevWord != null &&
            string.Equals(word, prevWord, StringComparison.OrdinalIgnoreCase) &&
            text.Substring(start, pos - start).Trim().Length == 0;
         return new CharRange(pos, word, dupe);
      }
      static bool IsInnerChar(char c)
      {
         return c == '\'' || ":\\/.?=@".IndexOf(c) > -1;
      }
   }
}
