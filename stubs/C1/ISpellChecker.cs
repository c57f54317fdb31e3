// Stands in for C1.Silverlight's ISpellChecker: what an editor asks of a spell checker (C1SpellChecker implements it).
using System;
using System.Collections.Generic;
using System.Windows;

namespace C1.Silverlight
{
    public interface ISpellChecker
    {
        IEnumerable<ICharRange> CheckText(string text);
        IEnumerable<string> GetSuggestions(string word, int maxSuggestions);
        ICollection<string> IgnoreList { get; }
        ICollection<string> UserDictionary { get; }
        void ShowSuggestionsMenu(object editor, Point position, string word, Action<string> correctCallback);
    }
}
