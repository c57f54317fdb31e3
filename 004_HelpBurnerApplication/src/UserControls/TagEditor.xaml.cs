/*
 * A tag entry control. Text typed into an auto-complete box becomes a TagControl chip appended to
 * a panel, and each chip holds its caption in its Tag property and removes itself when its remove
 * element is clicked. Tags() reads the captions back from the panel's TagControl children in panel
 * order. Every change to the panel raises PropertyChanged for Count so bindings can follow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;

namespace HelpBurnerApplication.UserControls
{
    public partial class TagEditor : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Counts every panel child, not only TagControl ones, so it can differ from Tags().Count
        /// if other elements sit in the panel.
        /// </summary>
        public int Count
        {
            get
            {
                return this.tagPanel.Children.Count;
            }
        }

        public TagEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focus that lands on the panel is passed on to the input box, and the instructions are
        /// shown.
        /// </summary>
        private void tagPanel_GotFocus(object sender, RoutedEventArgs e)
        {
            tagInstructions.Visibility = System.Windows.Visibility.Visible;
            autoCompleteBox.Focus();
        }

        private void tagPanel_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        public void Clear()
        {
            // Removes index 0 once for each child counted at the start; with 3 children the loop
            // runs for i = 3, 2, 1 and leaves the panel empty.
            for (int i = this.tagPanel.Children.Count; i > 0; i--)
            {
                this.tagPanel.Children.RemoveAt(0);
            }

            this.UpdateLayout();

            RaisePropertyChanged("Count");
        }

        private void autoCompleteBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Tab, Enter or platform key code 188 commits the typed text, then the box is emptied.
            // On KeyUp a typed comma is already in the text, so it is trimmed off.
            if (e.Key == Key.Tab || e.Key == Key.Enter || e.PlatformKeyCode == 188)
            {
                this.AddTag(autoCompleteBox.Text.TrimEnd(','));
                autoCompleteBox.Text = "";
            }
        }

        public void AddTag(String caption)
        {
            // Empty captions are ignored, such as a lone comma trimmed to nothing; duplicates are
            // not checked and add a second chip.
            if (caption.Length > 0)
            {
                TagControl tag = new TagControl();
                tag.Margin = new Thickness(0, 0, 6, 6);
                tag.Tag = caption;

                // The lambda captures this chip, so clicking its remove element takes out exactly
                // that chip and refreshes Count.
                tag.tagRemove.MouseLeftButtonUp += (s, e) =>
                {
                    this.tagPanel.Children.Remove(tag);

                    RaisePropertyChanged("Count");
                };

                // Inserting at the current count appends, so tags keep their entry order.
                this.tagPanel.Children.Insert(this.tagPanel.Children.Count, tag);

                RaisePropertyChanged("Count");
            }
        }

        public List<String> Tags()
        {
            List<String> result = new List<string>();

            foreach (var child in this.tagPanel.Children)
            {
                if (child is TagControl)
                {
                    TagControl t = (TagControl)child;

                    result.Add(t.Tag);
                }
            }
            return result;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
