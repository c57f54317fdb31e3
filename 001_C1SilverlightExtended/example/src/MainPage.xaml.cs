/*
 * Wires the sample page's controls together. The constructor fills the book with six page titles,
 * hooks its page-change event to the page-number label and hands the property grid a fresh
 * settings object. The click handlers only forward to the book and the cube. The page-number text
 * is set once at the end of construction and again on every page turn, so it is right before the
 * first turn.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight;
using C1.Silverlight.Extended;

namespace ExtendedExample
{
    /// <summary>
    /// The page: a book of chapters, a cube, a cover flow, a colour picker in an expander, some HTML and a
    /// property grid showing the page's settings.
    /// </summary>
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// The settings shown in the property grid.
        /// </summary>
        public class PageSettings
        {
            /// <summary>
            /// DefaultValue only describes a default to code that reads the attribute; nothing here
            /// assigns Title, so it starts as null.
            /// </summary>
            [DefaultValue("Help")]
            public string Title { get; set; }
            public Color Accent { get; set; }
            public Uri Homepage { get; set; }
            public List<PageSettings> Sections { get; set; }
            public int Saves { get; private set; }
            public void Save() { Saves++; }
        }

        public MainPage()
        {
            InitializeComponent();
            Book.ItemsSource = new[] { "Cover", "Contents", "Chapter 1", "Chapter 2", "Index", "Back" };
            Book.CurrentPageChanged += (s, e) => ShowPageNumber();
            // Only Sections is given a value: an empty list, so the grid has a list to show for it
            // rather than null.
            Properties.SelectedObject = new PageSettings { Sections = new List<PageSettings>() };
            ShowPageNumber();
        }

        private void ShowPageNumber()
        {
            // InvariantCulture keeps the number's text independent of the user's regional
            // settings.
            PageNumber.Text = string.Format(CultureInfo.InvariantCulture, "Page {0}", Book.CurrentPage);
        }

        private void PreviousPage_Click(object sender, RoutedEventArgs e)
        {
            Book.TurnPage(false);
        }

        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            Book.TurnPage(true);
        }

        private void ShowFront_Click(object sender, RoutedEventArgs e)
        {
            Cube.ShowFace(CubeFace.Front);
        }

        private void ShowTop_Click(object sender, RoutedEventArgs e)
        {
            Cube.ShowFace(CubeFace.Top);
        }

        private void ColorPicker_SelectedColorChanged(object sender, PropertyChangedEventArgs<Color> e)
        {
            // The header shows the colour's ToString form, which in Silverlight is a hex #AARRGGBB
            // string.
            ColorExpander.Header = "Colour " + e.NewValue;
        }
    }
}
