/*
 * Spell-checks plain text and editor controls. CheckText walks the text word by word, using either
 * the custom parser or CharRange.GetNextWord, and reports duplicated words and words that
 * CheckWord rejects as a CharRangeList sorted by position. CheckWord accepts a word if the main,
 * user or custom dictionary knows it, if the session ignore list holds it, or if the IgnoreWord
 * pattern rules let it pass, so checking, suggestions and word splitting all share one acceptance
 * rule. CheckControlAsync wraps an editor, finds the first batch of errors and hands them to a
 * modal spelling dialog whose Closed event raises CheckControlCompleted. The edit-based suggestion
 * generators fill one shared list capped at maxCount, and the context-menu path offers suggestions
 * plus ignore, add and full-check actions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Security;
using System.Collections;
using System.Windows.Documents;
using C1.Silverlight;
using System.Linq;

namespace C1.Silverlight.SpellChecker
{
   /// <summary>
   /// Holds one set of dictionaries, options and word lists per instance, and every helper created
   /// in the constructor receives this instance.
   /// </summary>
   public class C1SpellChecker : ISpellChecker
   {
      SpellDictionary _mainDict;
      UserDictionary _userDict;
      /// <summary>
      /// Optional; while null, only the main and user dictionaries, the ignore list and the ignore
      /// rules decide whether a word is correct.
      /// </summary>
      ISpellDictionary _customDict;
      /// <summary>
      /// While null, CharRange.GetNextWord splits the text into words and CheckWord does no
      /// filtering.
      /// </summary>
      ISpellParser _customParser;
      SpellOptions _spellOptions;
      SuggestionBuilder _suggestionBuilder;
      WordList _ignoreList;
      WordDictionary _autoReplaceList;

      /// <summary>
      /// Shared by all instances. Under IgnoreOptions.Urls, any of these characters inside a word
      /// (but not as its last character) marks the word as a URL, path or email.
      /// </summary>
      static char[] _urlFileChars;

      // c'tor
      public C1SpellChecker()
      {
         // Filled by the first instance constructed; later instances reuse the same array.
         if (_urlFileChars == null)
         {
            _urlFileChars = ":\\/.?=@".ToCharArray();
         }

         _ignoreList = new WordList(this);
         _autoReplaceList = new WordDictionary();
         _spellOptions = new SpellOptions(this);
         _suggestionBuilder = new SuggestionBuilder(this);
         _mainDict = new SpellDictionary(this);
         _userDict = new UserDictionary(this);
      }

      // public members: properties
      // enabled when we have a dictionary
      public bool Enabled
      {
         // Calls EnsureLoaded on every read, so CheckText returns an empty list while the main
         // dictionary cannot be loaded.
         get { return _mainDict.EnsureLoaded(); }
      }
      public SpellOptions Options
      {
         get { return _spellOptions; }
      }
      public SpellDictionary MainDictionary
      {
         get { return _mainDict; }
      }
      public UserDictionary UserDictionary
      {
         get { return _userDict; }
      }

      // ISpellChecker
      public ISpellDictionary CustomDictionary
      {
         get { return _customDict; }
         set
         {
            // Assigning the same object again raises nothing; a different value notifies
            // DictionaryChanged listeners through RefreshAllMonitors.
            if (_customDict != value)
            {
               _customDict = value;
               RefreshAllMonitors(true);
            }
         }
      }
      public ISpellParser CustomParser
      {
         get { return _customParser; }
         set
         {
            // Same change-only notification as CustomDictionary, since a different parser may
            // split and filter words differently.
            if (_customParser != value)
            {
               _customParser = value;
               RefreshAllMonitors(true);
            }
         }
      }
      public WordList IgnoreList
      {
         get { return _ignoreList; }
      }
      public WordDictionary AutoReplaceList
      {
         get { return _autoReplaceList; }
      }

      // public members: methods

      // check all (part of) a text
      // return list of errors (sorted by position, as CharRange list)
      public CharRangeList CheckText(string text, int start, int length)
      {
         // results in sorted order
         CharRangeList errors = new CharRangeList();

         // words ending before this position are not reported
         int goodStart = start;
         // Parsing restarts at 0 so the parser always receives the real preceding word, which it
         // needs for duplicate detection. goodStart then keeps words that end before the requested
         // start out of the results.
         start = 0;

         // parse words out of the text
         if (Enabled)
         {
            // spell check text, get list of ranges that the control can turn into highlighted words
            string prevWord = null;
            // Upper bound is the requested start + length (start itself was reset to 0 above), so a
            // word beginning at or before this offset is still parsed; words starting past it end the loop.
            int checkEnd = goodStart + length;
            while (start <= checkEnd)
            {
               // get next word

               CharRange range = _customParser != null
                  ? _customParser.GetNextWord(text, start, Options.Ignore, prevWord)
                  : CharRange.GetNextWord(text, start, Options.Ignore, prevWord);

               // quit if no more words
               if (range == null || range.Start > checkEnd)
               {
                  // Example: with start 4 and length 3, checkEnd is 7, so a word starting at index
                  // 8 ends the scan while one starting at 7 is still checked.
                  break;
               }

               // lookup word
               if (range.End >= goodStart)
               {
                  // word is dupe
                  if (range.Duplicate)
                  {
                     // Duplicates are reported even when the repeated word is spelled correctly.
                     errors.Add(range);
                  }
                  // word is not in dictionary
                  else if (!CheckWord(range.Text))
                  {
                     // do not mark words followed by dots (abbreviations)
                     bool abbrevWord = false;
                     // Index just past the word. For "etc" starting at 10, the dot would sit at
                     // 13, and the word is accepted if "etc." with its dot is a known word.
                     int dot = range.Start + range.Text.Length;
                     if (dot < text.Length && text[dot] == '.')
                     {
                        if (CheckWord(range.Text + '.'))
                        {
                           abbrevWord = true;
                        }
                     }

                     if (!abbrevWord)
                     {
                        errors.Add(range);
                     }
                  }
               }

               // ready for next word
               start = range.Start + range.Text.Length;
               // The next search starts right after this word, and this word becomes prevWord for
               // the next parser call.
               prevWord = range.Text;
            }
         }
         return errors;
      }
      public CharRangeList CheckText(string text, int start)
      {
         // Checks from start to the end of the text. Passing the full text length only moves
         // checkEnd past the text, which is harmless.
         return CheckText(text, start, text.Length);
      }
      public CharRangeList CheckText(string text)
      {
         return CheckText(text, 0, text.Length);
      }

      //------------------------------------------------------------------------
      // check a word speling (should be optimized for speed)
      virtual public bool CheckWord(string word)
      {
         // clean up word
         if (CustomParser != null)
         {
            // The filtered form, not the original, is used for every lookup below. A filter that
            // returns null or empty makes the word count as correct.
            word = CustomParser.FilterWord(word);
         }

         // ingore words that are just not there
         if (string.IsNullOrEmpty(word))
         {
            return true;
         }

         // look in main brain
         if (_mainDict.Contains(word))
         {
            // The first source that knows the word wins. Every hit returns true, so the order only
            // changes how much work a word costs.
            return true;
         }

         // look in user dictionary
         if (_userDict.Contains(word))
         {
            return true;
         }

         // look in custom dictionary
         if (_customDict != null && _customDict.Contains(word))
         {
            return true;
         }

         // look in explict ignore (only for the current session)
         if (IgnoreList.Contains(word))
         {
            // Session-only list, filled by the "ignore all" context-menu item.
            return true;
         }

         // look in ignore paterns
         if (IgnoreWord(word))
         {
            // Pattern rules run last, so IgnoreWord only sees non-empty words that no dictionary
            // or list accepted.
            return true;
         }

         // bummer, not there
         return false;
      }

      //------------------------------------------------------------------------
      // get array of suggestions
      public string[] GetSuggestions(string word, int maxCount)
      {
         // Delegates to the SuggestionBuilder created in the constructor.
         return _suggestionBuilder.GetSuggestions(word, maxCount);
      }
      public string[] GetSuggestions(string word)
      {
         // Default cap of 15 suggestions.
         return GetSuggestions(word, 15);
      }


      // ** spell check control
      public void CheckControlAsync(object editor, bool fromCursor, ISpellDialog dlg)
      {
         // get ISpellCheckableEditor
         ISpellCheckableEditor eb = GetSpellCheckableEditor(editor);
         if (eb == null)
         {
            // The object is neither an ISpellCheckableEditor nor a Control that
            // SpellCheckableWrapper could wrap.
            throw new ArgumentException("This control does not implement the ISpellCheckableEditor interface.");
         }

         // initialize spelling
         eb.BeginSpell();

         // get first error, show errors
         int selStart = fromCursor ? eb.SelectionStart : 0;
         // fromCursor starts the first pass at the current selection; later passes check eb.Text
         // from its beginning.
         var errors = CheckText(eb.Text, selStart);

         // keep going until we find errors or there is no more text
         while (errors.Count == 0 && eb.HasMoreText())
         {
            // Each further pass checks the whole current Text. The loop stops at the first pass
            // that finds errors, or when HasMoreText returns false.
            errors = CheckText(eb.Text);
         }

         // raise checkcomplete 
         if (errors.Count == 0)
         {
            // EndSpell is paired with BeginSpell here because no dialog will close to do it. The
            // completion event gets a null dialog, so its ErrorCount reads 0.
            eb.EndSpell();
            OnCheckControlCompleted(new CheckControlCompletedEventArgs(null, eb, false));
            return;
         }

         // show spelling dialog
         if (dlg == null)
         {
            dlg = new C1SpellDialog();
         }

         eb.Control.Focus();
         dlg.Initialize(this, eb, errors);
         // A caller-supplied dialog must also be a C1Window; any other ISpellDialog fails this
         // cast with InvalidCastException.
         C1Window win = (C1Window)dlg;
         // Completion is raised from the Closed handler, so the method returns before the check
         // finishes.
         // a reused dialog must not report its completion once per call
         win.Closed -= new EventHandler(dialog_Closed);
         win.Closed += new EventHandler(dialog_Closed);
         win.ShowModal();
      }
      // get an ISpellCheckableEditor that wraps an editor (may be an ISpellCheckableEditor already)
      ISpellCheckableEditor GetSpellCheckableEditor(object editor)
      {
         // return editor if it already implements the ISpellCheckableEditor interface
         ISpellCheckableEditor castAsEditor = editor as ISpellCheckableEditor;
         // Wrapping is only tried for Control instances. Other objects yield null, which
         // CheckControlAsync turns into an ArgumentException.
         if (castAsEditor == null)
         {
            // create an ISpellCheckableEditor wrapper around known editor controls
            Control ctl = editor as Control;
            if (ctl != null)
            {
               castAsEditor = SpellCheckableWrapper.CreateWrapper(ctl);
            }
         }

         // done
         return castAsEditor;
      }
      void dialog_Closed(object sender, EventArgs e)
      {
         ISpellDialog dlg = sender as ISpellDialog;
         if (dlg != null && dlg.Editor != null)
         {
            // Ends the spelling session begun by BeginSpell in CheckControlAsync.
            dlg.Editor.EndSpell();
         }
         // Only a Cancel result counts as cancelled; any other DialogResult reports a normal
         // completion.
         bool cancelled = ((C1Window)sender).DialogResult == MessageBoxResult.Cancel;
         OnCheckControlCompleted(new CheckControlCompletedEventArgs(dlg, dlg.Editor, cancelled));
      }

      //------------------------------------------------------------------------
      // checkspelling overloads
      public void CheckControlAsync(object editor)
      {
         // Checks from the start of the text with the default dialog.
         CheckControlAsync(editor, false, null);
      }
      public void CheckControlAsync(object editor, bool fromCursor)
      {
         CheckControlAsync(editor, fromCursor, null);
      }

      //------------------------------------------------------------------------
      // internals
      internal void GetSuggestions(string word, List<string> list, int maxCount)
      {
         // Strategies run in this order against one shared list, and a candidate is only added
         // while the list is below maxCount. Earlier strategies therefore claim the slots first:
         // with maxCount 1, a valid capitalized form beats any dropped-letter form.
         CapitalizeChar(word, list, maxCount);
         DropChar(word, list, maxCount);
         AddChar(word, list, maxCount);
         ChangeChar(word, list, maxCount);
         SwapChar(word, list, maxCount);
         SplitWord(word, list, maxCount);
      }
      void CapitalizeChar(string word, List<string> list, int maxCount)
      {
         // Only words starting with a lower-case letter get a capitalized candidate, e.g. "paris"
         // becomes "Paris".
         if (char.IsLower(word, 0))
         {
            string newWord = char.ToUpper(word[0]) + word.Substring(1);
            TryWord(newWord, list, maxCount);
         }
      }
      void SwapChar(string word, List<string> list, int maxCount)
      {
         int count = word.Length;
         char[] chars = new char[count];
         word.CopyTo(0, chars, 0, count);

         for (int i = 0; i < count - 1; i++)
         {
            // Only adjacent characters of the same case are swapped, so "teh" yields "the" at
            // position 1, but no swap ever crosses a case boundary.
            if (char.IsLower(chars[i]) == char.IsLower(chars[i + 1]))
            {
               char temp = chars[i];
               chars[i] = chars[i + 1];
               chars[i + 1] = temp;
               TryWord(new string(chars), list, maxCount);
               // Swaps back after trying, so the next position starts from the original word.
               temp = chars[i];
               chars[i] = chars[i + 1];
               chars[i + 1] = temp;
            }
         }
      }
      void DropChar(string word, List<string> list, int maxCount)
      {
         int count = word.Length;
         // Words of one or two letters get no dropped-letter candidates. "thhe" yields "the" at
         // position 1 and again at 2, and the second copy is rejected as a duplicate.
         if (count > 2)
         {
            for (int i = 0; i < count; i++)
            {
               StringBuilder sb = new StringBuilder(count);
               sb.Append(word.Substring(0, i));
               sb.Append(word.Substring(i + 1));
               TryWord(sb.ToString(), list, maxCount);
            }
         }
      }
      void AddChar(string word, List<string> list, int maxCount)
      {
         int count = word.Length;
         // There are count + 1 insertion points, each tried with an apostrophe and then with a to
         // z, which gives 27 candidates per point, e.g. "dont" becomes "don't" and "wen" becomes
         // "when".
         for (int i = 0; i <= count; i++)
         {
            StringBuilder sb = new StringBuilder(count + 1);
            sb.Append(word.Substring(0, i));
            sb.Append('\'');
            sb.Append(word.Substring(i));
            TryWord(sb.ToString(), list, maxCount);
            for (char c = 'a'; c <= 'z'; c++)
            {
               sb = new StringBuilder(count + 1);
               sb.Append(word.Substring(0, i));
               sb.Append(c);
               sb.Append(word.Substring(i));
               TryWord(sb.ToString(), list, maxCount);
            }
         }
      }
      void ChangeChar(string word, List<string> list, int maxCount)
      {
         int count = word.Length;
         char[] chars = new char[count];
         word.CopyTo(0, chars, 0, count);
         for (int i = 0; i < count; i++)
         {
            char curChar = chars[i];
            // For an upper-case letter, the offset of -32 maps 'a'..'z' to 'A'..'Z', so the
            // replacement keeps the letter's case: index 0 of "Cet" tries "Aet", "Bet" and so on,
            // while index 1 tries "Cat".
            int toUpper = (char.IsLetter(curChar) && (char.IsUpper(curChar))) ? -32 : 0;
            for (char c = 'a'; c <= 'z'; c++)
            {
               if (c != curChar)
               {
                  chars[i] = (char)(c + toUpper);
                  TryWord(new string(chars), list, maxCount);
               }
            }
            // Restores the original character before moving to the next index.
            chars[i] = curChar;
         }
      }
      void SplitWord(string word, List<string> list, int maxCount)
      {
         int count = word.Length;
         // Only words of five or more letters are split. Split points 1 to count-2 leave at least
         // two characters on the right, e.g. "inthe" becomes "in the".
         if (count > 4)
         {
            for (int i = 1; i < count - 1; i++)
            {
               string left = word.Substring(0, i);
               // The halves are tested with CheckWord alone, so, unlike TryWord, a half that only
               // the ignore rules accept (such as a number) can still form a split.
               if (CheckWord(left))
               {
                  string right = word.Substring(i);
                  if (CheckWord(right))
                  {
                     string val = string.Format("{0} {1}", left, right);
                     // Split candidates obey the same cap and duplicate check as TryWord.
                     if (list.Count < maxCount)
                     {
                        if (!list.Contains(val))
                        {
                           list.Add(val);
                        }
                     }
                  }
               }
            }
         }
      }
      void TryWord(string word, List<string> list, int maxCount)
      {
         // The cap and duplicate checks run before the costlier dictionary lookup.
         if (list.Count < maxCount && !list.Contains(word))
         {
            // a candidate must be a known word, not one the ignore rules let pass ("aTeh" is mixed case)
            if (CheckWord(word) && !IgnoreWord(word))
            {
               list.Add(word);
            }
         }
      }

      //------------------------------------------------------------------------
      // ** internals
      internal void RefreshAllMonitors(bool checkSpelling)
      {
         // Notifies DictionaryChanged listeners with empty arguments.
         OnDictionaryChanged(EventArgs.Empty);
      }
      internal bool IgnoreWord(string word)
      {
         // get ignore flags
         IgnoreOptions ignore = Options.Ignore;

         // ignore html tags
         if ((ignore & IgnoreOptions.HtmlTags) != 0)
         {
            // When HtmlTags is set, any word starting with '<' is treated as markup; the word must
            // not be empty here.
            if (word[0] == '<')
            {
               return true;
            }
         }

         // ignore emails and URLs
         if ((ignore & IgnoreOptions.Urls) != 0)
         {
            int pos = word.IndexOfAny(_urlFileChars);
            // A URL character counts only if it is not the last character, so "end." goes on to
            // the later rules while "a.b" or "x@y" is ignored.
            if (pos > -1 && pos < word.Length - 1)
            {
               return true;
            }
         }

         // by default, ignore words that are numbers, upper case, or mixedcase
         int cntDigits = 0;
         int cntUpper = 0;
         int cntLower = 0;
         int cntOther = 0;
         int len = word.Length;
         // Each character falls into exactly one count: digit first, then upper case, then lower
         // case, otherwise other.
         for (int i = 0; i < len; i++)
         {
            if (char.IsDigit(word, i))
            {
               cntDigits++;
            }
            else if (char.IsUpper(word, i))
            {
               cntUpper++;
            }
            else if (char.IsLower(word, i))
            {
               cntLower++;
            }
            else
            {
               cntOther++;
            }
         }
         // Words with no letters at all are ignored whatever the options are, e.g. "123" or "--".
         if (cntDigits + cntOther == len)
         {
            return true;
         }
         // With Numbers set, any digit makes the word ignored, e.g. "abc1".
         if ((ignore & IgnoreOptions.Numbers) != 0 && cntDigits > 0)
         {
            return true;
         }
         // With UpperCase set, "NASA" or "U-S" is ignored. Digits are not counted here, so "A1"
         // can only be caught by the Numbers rule.
         if ((ignore & IgnoreOptions.UpperCase) != 0 && cntUpper + cntOther == len)
         {
            return true;
         }
         if ((ignore & IgnoreOptions.MixedCase) != 0 && cntUpper > 0 && cntLower > 0)
         {
            // A single leading capital is normal, so "Hello" is still checked, while "aTeh"
            // (lower-case first letter) and "McDonald" (two capitals) are ignored.
            if (char.IsLower(word, 0) || cntUpper > 1)
            {
               return true;
            }
         }

         // allow word
         return false;
      }

      //------------------------------------------------------------------------
      // ** overridable events

      // BadWordFound
      public event BadWordEventHandler BadWordFound;
      public virtual void OnBadWordFound(BadWordEventArgs e)
      {
         if (BadWordFound != null)
         {
            BadWordFound(this, e);
         }
      }

      // AutoReplace
      public event AutoReplaceEventHandler AutoReplace;
      public virtual void OnAutoReplace(AutoReplaceEventArgs e)
      {
         if (AutoReplace != null)
         {
            AutoReplace(this, e);
         }
      }
      // ContextMenu
      public event ContextMenuEventHandler ContextMenuCreated;
      public virtual void OnContextMenuCreated(ContextMenuEventArgs e)
      {
         if (ContextMenuCreated != null)
         {
            ContextMenuCreated(this, e);
         }
      }

      // CheckControlCompleted
      public event CheckControlCompletedEventHandler CheckControlCompleted;
      /// <summary>
      /// Raised both when no errors are found and when the spelling dialog closes.
      /// </summary>
      public virtual void OnCheckControlCompleted(CheckControlCompletedEventArgs e)
      {
         if (CheckControlCompleted != null)
         {
            CheckControlCompleted(this, e);
         }
      }

      // DictionaryChanged
      public event EventHandler DictionaryChanged;
      /// <summary>
      /// Protected, unlike the other raisers; it is reached through RefreshAllMonitors when the
      /// custom dictionary or the custom parser changes.
      /// </summary>
      protected virtual void OnDictionaryChanged(EventArgs e)
      {
         if (DictionaryChanged != null)
         {
            DictionaryChanged(this, e);
         }
      }

      IEnumerable<ICharRange> ISpellChecker.CheckText(string text)
      {
         // Exposes the CharRangeList as ICharRange items; the LINQ Cast runs lazily as the result
         // is enumerated.
         return CheckText(text).Cast<ICharRange>();
      }

      IEnumerable<string> ISpellChecker.GetSuggestions(string word, int maxSuggestions)
      {
         return GetSuggestions(word, maxSuggestions);
      }

      ICollection<string> ISpellChecker.IgnoreList
      {
         get { return IgnoreList; }
      }

      ICollection<string> ISpellChecker.UserDictionary
      {
         get { return UserDictionary; }
      }

      void ISpellChecker.ShowSuggestionsMenu(object editor, Point position, string word, Action<string> correctCallback)
      {
         GetSpellCheckableEditor(editor);

         C1ContextMenu menu = new C1ContextMenu();

         var editorControl = editor as Control;

         // get the list of suggestions
         var suggestions = this.GetSuggestions(word, 10);

         // Up to 10 suggestions come first as bold items; an empty result shows a plain "(no
         // suggestions)" entry instead.
         if (suggestions.Count() > 0)
         {
            foreach (var suggestion in suggestions)
            {
               // Copied per iteration so that each click handler passes its own suggestion to the
               // callback.
               var suggestionCapture = suggestion;

               var menuItem = new C1MenuItem
               {
                  Header = suggestionCapture,
                  FontWeight = FontWeights.Bold
               };

               menuItem.Click += (s, e) =>
               {
                  // The caller's callback does the replacement, and focus then returns to the
                  // editor when it is a Control.
                  correctCallback(suggestionCapture);
                  if (editorControl != null)
                  {
                     editorControl.Focus();
                  }
               };

               menu.Items.Add(menuItem);
            }
         }
         else
            menu.Items.Add("(no suggestions)");

         menu.Items.Add(new C1Separator { Margin = new Thickness(0d, 5d, 0d, 5d) });

         // Shared builder for the action items: each runs its action and then refocuses the
         // editor.
         Action<string, Action> CreateMenuItem = (string header, Action action) =>
         {
            var menuItem = new C1MenuItem { Header = header };
            menuItem.Click += (s, e) =>
            {
               action();
               if (editorControl != null)
               {
                  editorControl.Focus();
               }
            };
            menu.Items.Add(menuItem);
         };

         CreateMenuItem(C1.Silverlight.SpellChecker.Resources.C1_Silverlight_SpellChecker.ignoreAll, () =>
         {
            // The word goes to the session IgnoreList, which CheckWord consults.
            this.IgnoreList.Add(word);
         });

         CreateMenuItem(C1.Silverlight.SpellChecker.Resources.C1_Silverlight_SpellChecker.add, () =>
         {
            // Adds the word to the user dictionary, which CheckWord searches right after the main
            // dictionary.
            this.UserDictionary.AddWord(word);
         });

         CreateMenuItem(C1.Silverlight.SpellChecker.Resources.C1_Silverlight_SpellChecker.spelling, () =>
         {
            // Starts a full check from the beginning of the text with the default dialog.
            this.CheckControlAsync(editor);
         });

         menu.Show(null, position);
      }
   }

   //------------------------------------------------------------------------
   // events/delegates
   public class BadWordEventArgs : EventArgs
   {
      Control _dialog;
      Control _control;
      CharRange _error;
      CharRangeList _errors;
      bool _cancel;
      public BadWordEventArgs(Control dialog, Control control, CharRange error, CharRangeList errors)
      {
         _dialog = dialog;
         _control = control;
         _error = error;
         _errors = errors;
      }
      public Control Dialog
      {
         get { return _dialog; }
      }
      public Control Control
      {
         get { return _control; }
      }
      public CharRange BadWord
      {
         get { return _error; }
      }
      public CharRangeList BadWordList
      {
         get { return _errors; }
      }
      /// <summary>
      /// Writable so a handler can signal cancellation back to the code that raised the event.
      /// </summary>
      public bool Cancel
      {
         get { return _cancel; }
         set { _cancel = value; }
      }
   }
   public class AutoReplaceEventArgs : EventArgs
   {
      Control _control;
      string _found;
      string _replace;
      int _index;
      bool _cancel;
      public AutoReplaceEventArgs(Control control, string found, string replace, int index)
      {
         _control = control;
         _found = found;
         _replace = replace;
         _index = index;
      }
      public Control Control
      {
         get { return _control; }
      }
      public string Found
      {
         get { return _found; }
      }
      public string Replace
      {
         get { return _replace; }
         // Writable so a handler can change the replacement text.
         set { _replace = value; }
      }
      public bool Cancel
      {
         get { return _cancel; }
         set { _cancel = value; }
      }
   }
   public class ContextMenuEventArgs : EventArgs
   {
      public ContextMenuEventArgs()
      {
      }
   }
   public class CheckControlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
   {
      /// <summary>
      /// Passes no error and no user state to AsyncCompletedEventArgs; only the cancelled flag is
      /// forwarded.
      /// </summary>
      public CheckControlCompletedEventArgs(ISpellDialog dialog, ISpellCheckableEditor editor, bool cancelled)
         : base(null, cancelled, null)
      {
         _dialog = dialog;
         _editor = editor;
      }

      public int ErrorCount
      {
         // Reads 0 when the check finished without opening a dialog.
         get { return _dialog != null ? _dialog.ErrorCount : 0; }
      }
      public ISpellCheckableEditor Editor
      {
         get { return _editor; }
      }
      public ISpellDialog Dialog
      {
         get { return _dialog; }
      }

      ISpellCheckableEditor _editor;
      ISpellDialog _dialog;
   }
}
