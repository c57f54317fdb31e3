using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace HelpBurnerApplication.UserControls
{
    /// <summary>
    /// The library panel: the tree of projects, categories and topics from Library.BuildTreeView,
    /// the recently opened topics, and the commands that change the library. Opening a topic
    /// raises EditTopicItemClick with the topic's library element as sender.
    /// </summary>
    public partial class Library2Control : UserControl
    {
        public event EventHandler EditTopicItemClick;
        public event EventHandler ToggleLibrary;

        public Library2Control()
        {
            InitializeComponent();

            LibraryTree.ItemsSource = Library.BuildTreeView();
        }

        /// <summary>
        /// Saves the changed library and rebuilds the tree from it.
        /// </summary>
        public void LibraryChanged()
        {
            Library.LibraryChanged();
            LibraryTree.ItemsSource = Library.BuildTreeView();
        }

        private void OpenTopic(XElement topic)
        {
            if (EditTopicItemClick != null)
                EditTopicItemClick(topic, null);
        }

        private void ToggleButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ToggleLibrary != null)
                ToggleLibrary(this, null);
        }

        private void RecentButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            List<XElement> recent = Library.GetRecentTopics(10);
            RecentTopicList.ItemsSource = recent == null ? null : recent.Select(t => Library.CreateTopicListDataFromTopicXML(t)).ToList();
            RecentTopicPopup.IsOpen = true;

            // MainPage closes the popup on any click that reaches it unhandled.
            e.Handled = true;
        }

        private void RecentTopic_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RecentTopicPopup.IsOpen = false;
            OpenTopic(((TopicListData)((FrameworkElement)sender).DataContext).XElem);
        }

        private void TopicName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenTopic(((LibraryTreeNode)((FrameworkElement)sender).DataContext).XElem);
        }

        private void NewProjectButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Library.NewProject(NameBox.Text);
            LibraryChanged();
        }

        private void NewCategoryButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LibraryTreeNode project = (LibraryTreeNode)((FrameworkElement)sender).DataContext;
            Library.NewCategory(NameBox.Text, project.XElem);
            LibraryChanged();
        }

        private void RenameCategoryButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LibraryTreeNode category = (LibraryTreeNode)((FrameworkElement)sender).DataContext;
            Library.RenameCategory(NameBox.Text, category.XElem);
            LibraryChanged();
        }

        /// <summary>
        /// Copies the topic's folder and puts the copy's entry beside the original. The copy is
        /// not the original's blog post, so it gets no post ID.
        /// </summary>
        private void TopicButtons_Copy(object sender, EventArgs e)
        {
            XElement topic = (XElement)sender;
            string id = Storage.CopyTopic((string)topic.Attribute("ID"));
            if (id == null)
                return;

            XElement copy = new XElement(topic);
            copy.SetAttributeValue("ID", id);
            copy.SetAttributeValue("BlogPostID", "");
            topic.AddAfterSelf(copy);
            LibraryChanged();
        }

        /// <summary>
        /// Takes the topic out of the library; its folder stays on disk.
        /// </summary>
        private void TopicButtons_Delete(object sender, EventArgs e)
        {
            ((XElement)sender).Remove();
            LibraryChanged();
        }
    }
}
