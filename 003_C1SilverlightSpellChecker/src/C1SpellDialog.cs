/*
 * Walks a list of spelling error ranges one at a time and lets the user fix each. Initialize
 * resets the state and calls MoveNext. MoveNext skips errors resolved meanwhile, checks the
 * editor's next text when the list runs out, and shows the next real error with its sentence and
 * suggestions. Every button acts on the current error and then calls MoveNext again. Replacements
 * change the editor text, so _shift carries the total length change needed to map later offsets
 * measured on the old text. When nothing is left, Finish sets the result and closes; if that
 * happens during Initialize, the Loaded handler closes the window once it is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using C1.Silverlight;

namespace C1.Silverlight.SpellChecker
{
   // the spelling dialog: shows each error in its sentence with suggestions, and changes,
   // ignores or adds it as the user asks
   public class C1SpellDialog : C1Window, ISpellDialog
   {
      C1SpellChecker _spell;
      ISpellCheckableEditor _editor;
      CharRangeList _errors;
      int _index;          // current error
      /// <summary>
      /// Error ranges keep their original offsets, and adding _shift gives the current position.
      /// Replacing 'teh' with 'the' leaves it at 0; deleting 'recieve' together with one space
      /// before it subtracts 8.
      /// </summary>
      int _shift;          // how much the changes so far moved the errors after them
      int _errorCount;
      bool _done;
      /// <summary>
      /// Maps words chosen with Change All to their replacements; MoveNext applies them to later
      /// errors with the same text without showing them.
      /// </summary>
      Dictionary<string, string> _changeAll = new Dictionary<string, string>();

      TextBlock _lblError, _txtSentence;
      TextBox _txtChange;
      ListBox _lbSuggestions;

      /// <summary>
      /// Sentence bounds used by ShowError; a line break also ends a sentence.
      /// </summary>
      static char[] _sentenceEnd = ".!?\r\n".ToCharArray();

      // c'tor
      public C1SpellDialog()
      {
         Header = "Spelling";

         // plain view: the error in its sentence, the replacement, suggestions and the buttons
         StackPanel panel = new StackPanel { Margin = new Thickness(8) };
         _lblError = new TextBlock();
         _txtSentence = new TextBlock { TextWrapping = TextWrapping.Wrap };
         _txtChange = new TextBox { Name = "txtChange" };
         _lbSuggestions = new ListBox { Name = "lbSuggestions", Height = 100 };
         _lbSuggestions.SelectionChanged += (s, e) =>
         {
            if (_lbSuggestions.SelectedItem != null)
            {
               _txtChange.Text = (string)_lbSuggestions.SelectedItem;
            }
         };
         panel.Children.Add(_lblError);
         panel.Children.Add(_txtSentence);
         panel.Children.Add(new TextBlock { Text = "Change to:" });
         panel.Children.Add(_txtChange);
         panel.Children.Add(new TextBlock { Text = "Suggestions:" });
         panel.Children.Add(_lbSuggestions);

         StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
         AddButton(buttons, "btnIgnore", "Ignore", () => MoveNext());
         AddButton(buttons, "btnIgnoreAll", C1.Silverlight.SpellChecker.Resources.C1_Silverlight_SpellChecker.ignoreAll, () =>
         {
            // Ignore All and Add change the checker's lists and move on; later errors of the same
            // word are rechecked with CheckWord in MoveNext.
            _spell.IgnoreList.Add(CurrentError.Text);
            MoveNext();
         });
         AddButton(buttons, "btnAdd", C1.Silverlight.SpellChecker.Resources.C1_Silverlight_SpellChecker.add, () =>
         {
            _spell.UserDictionary.AddWord(CurrentError.Text);
            MoveNext();
         });
         AddButton(buttons, "btnChange", "Change", () =>
         {
            Replace(CurrentError, _txtChange.Text);
            MoveNext();
         });
         AddButton(buttons, "btnChangeAll", "Change All", () =>
         {
            // The mapping is stored before replacing, so later occurrences are changed silently;
            // an empty change text deletes them.
            _changeAll[CurrentError.Text] = _txtChange.Text;
            Replace(CurrentError, _txtChange.Text);
            MoveNext();
         });
         AddButton(buttons, "btnCancel", "Cancel", () => Finish(MessageBoxResult.Cancel));
         panel.Children.Add(buttons);
         Content = panel;

         // every error was skipped before the dialog was shown
         Loaded += (s, e) =>
         {
            // Initialize can finish before the window loads when no error survives, so the close
            // has to wait until the window is loaded.
            if (_done)
            {
               Close();
            }
         };
      }
      void AddButton(Panel panel, string name, string text, Action action)
      {
         Button btn = new Button { Name = name, Content = text, Margin = new Thickness(2) };
         btn.Click += (s, e) => action();
         panel.Children.Add(btn);
      }

      // ISpellDialog
      public void Initialize(C1SpellChecker spell, ISpellCheckableEditor editor, CharRangeList errors)
      {
         _spell = spell;
         _editor = editor;
         _errors = errors;
         // Starts at -1 so that the first MoveNext lands on index 0.
         _index = -1;
         _shift = 0;
         _errorCount = 0;
         _done = false;
         _changeAll.Clear();
         DialogResult = MessageBoxResult.None;
         MoveNext();
      }
      public ISpellCheckableEditor Editor
      {
         get { return _editor; }
      }
      public int ErrorCount
      {
         get { return _errorCount; }
      }

      // internals
      CharRange CurrentError
      {
         get { return _errors[_index]; }
      }

      // show the next error that is still an error, or close when there are no more
      void MoveNext()
      {
         for (;;)
         {
            _index++;
            if (_index >= _errors.Count)
            {
               // Once the list is used up, the loop either finishes or checks the editor's current
               // text and starts over with a fresh list and zero shift.
               if (!_editor.HasMoreText())
               {
                  Finish(MessageBoxResult.OK);
                  return;
               }
               _errors = _spell.CheckText(_editor.Text);
               _index = -1;
               _shift = 0;
               continue;
            }

            // words changed with Change All, ignored or added meanwhile
            CharRange error = CurrentError;
            string replacement;
            // A Change All word is replaced and skipped without counting toward ErrorCount.
            if (_changeAll.TryGetValue(error.Text, out replacement))
            {
               Replace(error, replacement);
               continue;
            }
            // Repeated words are never rechecked. Other words that now pass CheckWord, for example
            // after Add or Ignore All, are skipped.
            if (!error.Duplicate && _spell.CheckWord(error.Text))
            {
               continue;
            }

            // the handler may skip the word
            BadWordEventArgs e = new BadWordEventArgs(this, _editor.Control, error, _errors);
            // A handler that sets Cancel skips this error; it is neither counted nor shown.
            _spell.OnBadWordFound(e);
            if (e.Cancel)
            {
               continue;
            }
            _errorCount++;
            ShowError(error);
            return;
         }
      }
      void ShowError(CharRange error)
      {
         // the sentence holding the error, the error selected in the editor
         string text = _editor.Text;
         int start = error.Start + _shift;
         int from = start > 0 ? text.LastIndexOfAny(_sentenceEnd, start - 1) + 1 : 0;
         int to = text.IndexOfAny(_sentenceEnd, start + error.Length);
         to = to < 0 ? text.Length : to + 1;
         _txtSentence.Text = text.Substring(from, to - from).Trim();
         _editor.Select(start, error.Length);

         // a repeated word is removed by default
         string[] suggestions = error.Duplicate ? new string[0] : _spell.GetSuggestions(error.Text);
         _lblError.Text = error.Duplicate ? "Repeated word:" : "Not in dictionary:";
         _lbSuggestions.Items.Clear();
         foreach (string s in suggestions)
         {
            _lbSuggestions.Items.Add(s);
         }
         // The change box starts with the first suggestion, or with the word itself when there is
         // none. For a repeated word it is empty, so Change deletes the word.
         _txtChange.Text = error.Duplicate ? string.Empty : suggestions.Length > 0 ? suggestions[0] : error.Text;
      }
      void Replace(CharRange error, string text)
      {
         int start = error.Start + _shift;
         int length = error.Length;

         // removing a word takes the spaces before it along (not a line break, which would join paragraphs)
         if (text.Length == 0)
         {
            // In 'the  the' with the second word at 5 and length 3, the range widens back over
            // both spaces to start 3, length 5.
            while (start > 0 && (_editor.Text[start - 1] == ' ' || _editor.Text[start - 1] == '\t'))
            {
               start--;
               length++;
            }
         }
         _editor.Select(start, length);
         _editor.SelectedText = text;
         _shift += text.Length - length;
      }
      void Finish(MessageBoxResult result)
      {
         // _done tells the Loaded handler to close the window when this runs before it is shown.
         _done = true;
         DialogResult = result;
         Close();
      }
   }
}
