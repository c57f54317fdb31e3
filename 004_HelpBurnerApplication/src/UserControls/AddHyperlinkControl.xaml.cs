/*
 * Backs a popup that builds a link target in one of three ways: a typed web address with
 * autocomplete from stored links, a "topic:" link to a project topic, or a "title:" link to a
 * numbered sub-title of the topic being edited. Loading fills all three lists, and assigning
 * Hyperlink preselects the list that matches an existing link. Choosing an option stores the
 * result in uri, saves the link history, closes the popup and raises AddLink, whose handlers read
 * uri.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace HelpBurnerApplication.UserControls
{
    public partial class AddHyperlinkControl : UserControl
    {
        List<RelatedTopicData> Topics = new List<RelatedTopicData>();
        public XElement XProject { get; set; }

        private List<string> LinkList = new List<string>();

        SolidColorBrush EnabledButton;
        SolidColorBrush DisabledButton;

        public AddHyperlinkControl()
        {
            EnabledButton = new SolidColorBrush().FromString("#FF848077");
            DisabledButton = new SolidColorBrush(Colors.Transparent);

            //  Required to initialize variables
            InitializeComponent();

            // The lists are filled on Loaded rather than in the constructor, so an XProject
            // assigned after construction but before loading is used.
            this.Loaded += (s, e) =>
            {
                Load();
            };
        }
        /// <summary>
        /// Each loader ends by focusing its own control when that control is enabled, so the last
        /// enabled one keeps focus. When a project is set, that is the topic combo.
        /// </summary>
        public void Load()
        {
            LoadAutocompleteList();
            LoadSubTitles();
            LoadTopics();
        }
        private void LoadAutocompleteList()
        {
            LinkAutocompleteBox.ItemsSource = null;
            LinkList.Clear();

            XDocument xdoc = Storage.LoadLinks();
            // With no stored links, the box keeps a null ItemsSource and is not focused.
            if (xdoc == null) return;

            var All = from link in xdoc.Descendants("Link")
                      select link;
            foreach (XElement link in All)
            {
                if (link.Attribute("uri") != null) LinkList.Add(link.Attribute("uri").Value);
            }

            LinkAutocompleteBox.ItemsSource = LinkList;
            LinkAutocompleteBox.UpdateLayout();
            LinkAutocompleteBox.Focus();
        }
        private void SaveAutocompleteList()
        {
            try
            {
                // Uri(string) throws for empty or relative text, so only absolute addresses get
                // saved; for anything else the method returns without writing.
                Uri temp = new Uri(LinkAutocompleteBox.Text);
            }
            catch
            {
                return;
            }
            XElement resource = new XElement("Links");

            // The typed address is added once, and then the whole list is rewritten as Links/Link
            // elements with a uri attribute, the same shape LoadAutocompleteList reads.
            if (!LinkList.Contains(LinkAutocompleteBox.Text)) LinkList.Add(LinkAutocompleteBox.Text);
            foreach (string Link in LinkList)
            {
                resource.Add(new XElement("Link", new XAttribute("uri", Link)));
            }
            XDocument xdoc = new XDocument(resource);

            Storage.SaveLinks(xdoc);
        }
        C1.Silverlight.RichTextBox.Documents.C1Hyperlink hyperlink;
        public C1.Silverlight.RichTextBox.Documents.C1Hyperlink Hyperlink
        {
            get { return hyperlink; }
            set
            {
                // Assigning the same link again does nothing. A null link, or one without a
                // NavigateUri, is stored without reloading any list.
                if (hyperlink == value) return;
                hyperlink = value;

                if (hyperlink != null && hyperlink.NavigateUri != null)
                {
                    string Uri = hyperlink.NavigateUri.ToString();
                    // "topic:" is tested before "title:", and only the matching list is reloaded.
                    // Any other address reloads the history and shows that address in the box.
                    if (Uri.Contains("topic:"))
                    {
                        LoadTopics();
                        return;
                    }
                    if (Uri.Contains("title:"))
                    {
                        LoadSubTitles();
                        return;
                    }
                    LoadAutocompleteList();
                    LinkAutocompleteBox.Text = Uri;
                    return;
                }
            }
        }
        void LoadTopics()
        {
            TopicCombo.ItemsSource = null;
            Topics.Clear();

            // This stays 0, the placeholder, unless a topic ID matches the current link.
            int i = 0;
            List<XElement> topics = Library.GetProjectTopics(XProject);
            if (topics != null)
            {
                foreach (XElement topic in topics)
                {
                    String ID = (topic.Attribute("ID") != null) ? topic.Attribute("ID").Value : null;
                    // Topics without an ID attribute are left out of the list.
                    if (ID != null)
                    {
                        // The link's URI must be "topic:" and the whole ID. The "+ 1" accounts
                        // for the placeholder inserted at index 0 below.
                        if (hyperlink != null && hyperlink.NavigateUri != null && hyperlink.NavigateUri.ToString() == "topic:" + ID) i = Topics.Count + 1;
                        Topics.Add(new RelatedTopicData()
                        {
                            Title = (topic.Attribute("Name") != null) ? topic.Attribute("Name").Value : "Unknown topic Name",
                            XElem = topic
                        });
                    }
                }
            }
            Topics.Insert(0, new RelatedTopicData() { Title = "Select a topic to link to...", XElem = null });
            TopicCombo.ItemsSource = Topics;
            TopicCombo.SelectedIndex = i;
            // Without a project, the combo is disabled but still holds the placeholder.
            TopicCombo.IsEnabled = XProject != null;
            TopicBorder.Background = (XProject == null) ? DisabledButton : EnabledButton;
            TopicBorder.Cursor = (XProject == null) ? Cursors.Arrow : Cursors.Hand;
            if (TopicCombo.IsEnabled) TopicCombo.Focus();
        }
        public XElement GetLinkedTopic()
        {
            // Index 0 is the placeholder, so choosing it returns null, the same as having no
            // selection.
            if (TopicCombo.SelectedIndex > 0 && TopicCombo.SelectedItem != null)
            {
                RelatedTopicData topic = TopicCombo.SelectedItem as RelatedTopicData;
                if (topic != null) return topic.XElem;
            }
            return null;
        }
        List<SubTitleLinkData> SubTitles = new List<SubTitleLinkData>();
        public void LoadSubTitles()
        {
            SubTitleCombo.ItemsSource = null;
            SubTitles.Clear();

            // selected is the combo index to show. i is the 1-based position of each
            // SubTitleControl among the editor's elements, which is the number a "title:" link
            // stores.
            int selected = 0,
                i = 1;
            ((App)Application.Current).editTopic.Elements
                .Where(e => e is SubTitleControl)
                .ToList().ForEach(sub =>
                {
                    string index = null;
                    if (hyperlink != null && hyperlink.NavigateUri != null)
                        index = hyperlink.NavigateUri.OriginalString.Substring(hyperlink.NavigateUri.OriginalString.IndexOf(':') + 1);
                    if (index != null && hyperlink.NavigateUri.ToString().Contains("title:") && index == i.ToString()) selected = SubTitles.Count + 1;
                    SubTitles.Add(new SubTitleLinkData(){Title = ((SubTitleControl)sub).SubTitleTextBox.Text, index = i++});
                });

            SubTitles.Insert(0, new SubTitleLinkData() { Title = "Select a sub-title to link to...", index = 0 });
            SubTitleCombo.ItemsSource = SubTitles;
            SubTitleCombo.SelectedIndex = selected;
            // If the placeholder is the only entry, there are no sub-titles, so the combo and its
            // button are disabled.
            SubTitleCombo.IsEnabled = SubTitles.Count > 1;
            SubTitleBorder.Background = (SubTitles.Count <= 1) ? DisabledButton : EnabledButton;
            SubTitleBorder.Cursor = (SubTitles.Count <= 1) ? Cursors.Arrow : Cursors.Hand;
            if (SubTitleCombo.IsEnabled) SubTitleCombo.Focus();
        }

        void CloseWindow()
        {
            MainPage parentWindow = Application.Current.RootVisual as MainPage;
            if (parentWindow != null)
            {
                parentWindow.AddLinkPopup.IsOpen = false;
                parentWindow.ModalOverlay.Visibility = Visibility.Collapsed;
            }
        }
        private void CloseButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CloseWindow();
        }

        /// <summary>
        /// Holds the result of the last choice, or null when that choice could not form a Uri.
        /// </summary>
        public Uri uri { get; set; }

        public event EventHandler AddLink;
        void AddLinkAndClose()
        {
            // This runs for every kind of choice, but it saves only when the link box holds an
            // absolute address.
            SaveAutocompleteList();

            CloseWindow();
            // Handlers run after the popup has closed and read the outcome from uri.
            if (AddLink != null) AddLink(this, null);
        }

        void TopicComboSelect()
        {
            try
            {
                RelatedTopicData topic = TopicCombo.SelectedItem as RelatedTopicData;
                // The placeholder has a null XElem, so choosing it throws here and the catch sets
                // uri to null.
                if (topic != null) uri = new Uri("topic:" + topic.XElem.Attribute("ID").Value);
                else uri = null;
            }
            catch { uri = null; }

            AddLinkAndClose();
        }
        private void TopicBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TopicComboSelect();
        }
        void LinkBoxSelect()
        {
            try
            {
                // Empty text, or text that is not an absolute address, leaves uri null.
                uri = new Uri(LinkAutocompleteBox.Text);
            }
            catch { uri = null; }

            AddLinkAndClose();
        }
        private void LinkBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LinkBoxSelect();
        }
        void SubTitleSelect()
        {
            try
            {
                var info = SubTitleCombo.SelectedItem as SubTitleLinkData;
                // Index 0 is the placeholder, so choosing it gives a null uri.
                if (info != null && info.index > 0) uri = new Uri("title:" + info.index);
                else uri = null;
            }
            catch { uri = null; }

            AddLinkAndClose();
        }
        private void SubTitleBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SubTitleSelect();
        }

        private void Grid_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape closes the popup without setting uri or raising AddLink.
            if (e.Key == Key.Escape) CloseWindow();
            else if (e.Key == Key.Enter)
            {
                // Enter acts on whichever control has focus, and any focused TextBox counts as the
                // link box. Enter does nothing when the placeholder is selected or the text is
                // empty.
                if (FocusManager.GetFocusedElement() == TopicCombo && TopicCombo.SelectedIndex > 0 ) TopicComboSelect();
                else if (FocusManager.GetFocusedElement() is TextBox && LinkAutocompleteBox.Text.Length > 0) LinkBoxSelect();
                else if (FocusManager.GetFocusedElement() == SubTitleCombo && SubTitleCombo.SelectedIndex > 0) SubTitleSelect();
            }
        }
    }
}
