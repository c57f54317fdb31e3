/*
 * Tests the C1 spell checker loaded with the program's en-US dictionary, covering text checks,
 * suggestions, word lists, the spelling dialog and the suggestions menu. Each test builds its own
 * checker through Checker, so words added in one test never carry into another. The dialog and
 * menu tests first start a host around a bare Application, then press the dialog's buttons by
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Hosting;
using C1.Silverlight;
using C1.Silverlight.SpellChecker;
using Xunit;

namespace HelpBurnerApplication.Tests
{
    public class SpellCheckerTests
    {
        const string Dict = "004_HelpBurnerApplication/src/Resources/C1Spell_en-US.dct";

        /// <summary>
        /// Adds no members: HashSet's own members meet ISpellDictionary, so a literal word set can
        /// serve as the custom dictionary.
        /// </summary>
        class Words : HashSet<string>, ISpellDictionary { }

        // isolated storage and the host's documents folder under a temporary HOME
        public SpellCheckerTests() { ProgramSession.NewHome(); }

        // a checker with the program's dictionary, as App.Application_Startup makes it
        static C1SpellChecker Checker()
        {
            // Climbs from the output folder one parent at a time until the dictionary path exists;
            // if no ancestor holds it, Parent reaches null at the root and the loop throws.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, Dict))) dir = dir.Parent;
            var spell = new C1SpellChecker();
            using (var f = File.OpenRead(Path.Combine(dir.FullName, Dict))) spell.MainDictionary.Load(f);
            return spell;
        }

        static IEnumerable<string> Texts(CharRangeList errors) { return errors.Select(r => r.Text); }

        [Fact]
        public void CheckText_ReportsMisspeltAndRepeatedWords()
        {
            var spell = Checker();
            Assert.True(spell.Enabled);
            // "Teh" is misspelt, the second "the" is a repeat, and lower-case "paris" and the URL
            // are flagged, while NASA, iPhone, 2024 and "Paris" pass.
            var errors = spell.CheckText("Teh cat sat on the the mat: NASA, iPhone, 2024, Paris and paris; see www.example.com.");
            Assert.Equal(new[] { "Teh", "the", "paris", "www.example.com" }, Texts(errors));
            // Index 1 is the repeated "the", marked Duplicate rather than misspelt.
            Assert.True(errors[1].Duplicate);

            spell.Options.Ignore |= IgnoreOptions.Urls | IgnoreOptions.HtmlTags;
            // The stored word keeps its full stop, so "xyz." passes but a bare "xyz" does not.
            spell.UserDictionary.AddWord("xyz.");
            var text = "<a href=x>see</a> www.example.com, xyz. and xyz here";
            // With the tag and the URL ignored and "xyz." accepted, only the final bare "xyz" is
            // left; LastIndexOf gives its start.
            Assert.Equal(new[] { text.LastIndexOf("xyz") }, spell.CheckText(text).Select(r => r.Start));
        }

        [Fact]
        public void CheckText_FromAnOffset_ChecksThatPart()
        {
            // Start 8 and length 3 cover exactly "teh" (characters 8 to 10), so "qwz" after it is
            // never checked.
            Assert.Equal(new[] { "teh" }, Texts(Checker().CheckText("the cat teh dog qwz", 8, 3)));
        }

        [Fact]
        public void GetSuggestions_GivesDictionaryWords()
        {
            var spell = Checker();
            Assert.Contains("receive", spell.GetSuggestions("recieve"));
            Assert.Contains("spelling", spell.GetSuggestions("speling"));
            // a capitalised word: no candidates that only the mixed-case rule lets pass
            Assert.All(spell.GetSuggestions("Teh"), w => Assert.True(spell.MainDictionary.Contains(w), w));
        }

        [Fact]
        public void UserDictionaryIgnoreListAndCustomDictionary_MakeWordsCorrect()
        {
            var spell = Checker();
            int changed = 0;
            // Three changes are expected below: AddWord, IgnoreList.Add and the CustomDictionary
            // assignment.
            spell.DictionaryChanged += (s, e) => changed++;
            spell.UserDictionary.AddWord("frobnicate");
            spell.UserDictionary.SaveToIsolatedStorage("SpellTest.dct");
            // The second checker knows the word only through the saved file, and it accepts the
            // capitalised "Frobnicate" as well.
            var other = Checker();
            other.UserDictionary.LoadFromIsolatedStorage("SpellTest.dct");
            Assert.Empty(other.CheckText("Frobnicate it"));

            spell.IgnoreList.Add("qwz");
            spell.CustomDictionary = new Words { "blorp" };
            Assert.Empty(spell.CheckText("frobnicate qwz blorp"));
            Assert.Equal(3, changed);
        }

        [Fact]
        public void CheckControlAsync_DialogCorrectsTheTextBox()
        {
            var host = PluginHost.Start(() => new Application());
            var spell = Checker();
            var box = new TextBox { Text = "I havv a dogg and and a dogg." };
            var done = new List<CheckControlCompletedEventArgs>();
            spell.CheckControlCompleted += (s, e) => done.Add(e);
            // The dialog opens on the first error, and each click below moves it on to the next.
            spell.CheckControlAsync(box);

            var list = (ListBox)host.Find("lbSuggestions");
            host.Select(list, list.Items.IndexOf("have"));
            host.Click(host.Find("btnChange"));
            host.Click(host.Find("btnChangeAll")); // dogg -> dog, here and later
            host.Click(host.Find("btnChange"));    // the repeated "and" goes
            Assert.Equal("I have a dog and a dog.", box.Text);
            // The errors are "havv", "dogg" (both copies fixed by one Change All) and the repeated
            // "and", all reported in a single completion.
            Assert.Equal(3, done.Single().ErrorCount);
            Assert.False(done[0].Cancelled);

            box.Text = "all good";
            // Error-free text completes with no clicks, so its result is already recorded when
            // read.
            spell.CheckControlAsync(box);
            Assert.Equal(0, done[1].ErrorCount);
        }

        [Fact]
        public void CheckControlAsync_ReusedDialog_CompletesOncePerCheck()
        {
            var host = PluginHost.Start(() => new Application());
            var spell = Checker();
            var box = new TextBox { Text = "one twoo" };
            var dialog = new C1SpellDialog();
            var done = new List<CheckControlCompletedEventArgs>();
            spell.CheckControlCompleted += (s, e) => done.Add(e);
            spell.CheckControlAsync(box, false, dialog);
            host.Click(host.Find("btnCancel"));
            spell.CheckControlAsync(box, false, dialog);
            host.Click(host.Find("btnIgnore"));
            // One dialog instance serves both checks: Cancel ends the first check, and Ignore on
            // the only error "twoo" ends the second normally.
            Assert.Equal(new[] { true, false }, done.Select(e => e.Cancelled));
        }

        [Fact]
        public void ShowSuggestionsMenu_ChoosesIgnoresAndAdds()
        {
            var host = PluginHost.Start(() => new Application());
            var spell = Checker();
            ISpellChecker checker = spell;
            string chosen = null;
            checker.ShowSuggestionsMenu(new TextBox(), new Point(), "wrold", w => chosen = w);
            host.Execute("click world");
            Assert.Equal("world", chosen);

            checker.ShowSuggestionsMenu(new TextBox(), new Point(), "wrold", w => chosen = w);
            // The effects of Ignore All and Add to Dictionary are checked below, where neither
            // word is reported any more.
            host.Execute("click Ignore All");
            checker.ShowSuggestionsMenu(new TextBox(), new Point(), "blorp", w => chosen = w);
            host.Execute("click Add to Dictionary");
            Assert.Empty(spell.CheckText("wrold blorp"));
            Assert.Contains("blorp", checker.UserDictionary);
        }
    }
}
