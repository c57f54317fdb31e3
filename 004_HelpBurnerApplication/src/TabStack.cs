/*
 * Keeps a list of editor tabs, each pairing an EditTopicControl with its tab header, and records
 * which one is active by its list index. AddTab registers a pair and activates it. ActivateTab
 * highlights the matching header, then HideNonActiveTabs greys out every other header. The list
 * and the index are static, so every caller shares one set of tabs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HelpBurnerApplication
{
    public static class TabStack
    {
        /// <summary>
        /// This is a position in tabs, not an identifier, and only ActivateTab sets it.
        /// </summary>
        static int ActiveTab = 0;
        public static UserControls.TabControl AddTab(string name, UserControls.EditTopicControl e, Panel container)
        {
            if (e == null) return null;
            if (name == null || name.Length <= 0)
                name = "Untitled";

            UserControls.TabControl t = new UserControls.TabControl();
            t.MouseLeftButtonUp += (s, ee) =>
            {
                ActivateTab(e);
            };
            t.PostTitle.Text = name;
            // The header follows the editor's title, but clearing the title box keeps the last
            // non-empty text.
            e.TitleTextBox.TextChanged += (s, te) =>
            {
                if (e.TitleTextBox.Text != null && e.TitleTextBox.Text.Length > 0)
                    t.PostTitle.Text = e.TitleTextBox.Text;
            };

            TabElement tabElement = new TabElement();
            tabElement.post = e;
            tabElement.tab = t;
            // The pair must be in the list before ActivateTab runs, because ActivateTab finds the
            // editor by searching the list.
            tabs.Add(tabElement);

            ActivateTab(e);

            if (container != null)
                container.Children.Add(t);

            return tabElement.tab;
        }
        class TabElement
        {
            public UserControls.EditTopicControl post;
            public UserControls.TabControl tab;
        }
        static List<TabElement> tabs = new List<TabElement>();

        public static void HideNonActiveTabs()
        {
            foreach (TabElement tabElement in tabs)
            {
                if (tabElement.post != null)
                {
                    if (tabs.IndexOf(tabElement) != ActiveTab)
                    {
                        tabElement.tab.Triangle.Visibility = Visibility.Collapsed;
                        tabElement.tab.TabBorder.Background = new SolidColorBrush(Color.FromArgb(255, 224, 224, 224));
                        tabElement.tab.PostTitle.Foreground = new SolidColorBrush(Color.FromArgb(255, 56, 56, 56));
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing if e was never added. Otherwise it records e's index, styles its header as
        /// active and restyles the others. Because of the break, only the first entry for e is
        /// used.
        /// </summary>
        public static void ActivateTab(UserControls.EditTopicControl e)
        {
            foreach (TabElement tabElement in tabs)
            {
                if (tabElement.post != null)
                {
                    if (tabElement.post == e)
                    {
                        ActiveTab = tabs.IndexOf(tabElement);

                        tabElement.tab.Triangle.Visibility = Visibility.Visible;
                        tabElement.tab.TabBorder.Background = new SolidColorBrush(Color.FromArgb(255, 0, 156, 255));
                        tabElement.tab.PostTitle.Foreground = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));

                        HideNonActiveTabs();
                        break;
                    }
                }
            }
        }
    }
}
