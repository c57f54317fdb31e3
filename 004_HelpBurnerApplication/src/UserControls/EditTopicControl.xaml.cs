/*
 * Provides the editor for one help topic: a title, a subtitle, an introduction and a panel of
 * added elements (sub-titles, rich-text blocks and images). The toolbar or stored content can
 * create these elements. The topic is linked to library XML through XProject, XCategory and
 * XTopic, and setting these refreshes the draft label and the related-topic lists, which read and
 * write through Library. Saving goes through SaveTopicPrompt, which either writes an already saved
 * topic straight away or opens SaveTopicWindow to pick a name, project and category before
 * SaveTopic stores and registers it. Clear resets everything for a new topic, and UndoStack events
 * drive the trash/undo banner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using HelpBurnerApplication.Models;
using HelpBurnerApplication.Publishing;
using C1.Silverlight;
using ImageTools;
using ImageTools.IO.Png;
using HelpBurnerApplication.Controls;
using System.Windows.Threading;

namespace HelpBurnerApplication.UserControls
{
    public partial class EditTopicControl : UserControl
    {
        /// <summary>
        /// Set back to true by Clear for every new topic.
        /// </summary>
        public Boolean DragDropEnabled = true;
        
        /// <summary>
        /// Stays null until the ID getter first needs it, then holds a folder name from Storage.
        /// </summary>
        private String _ID;
        /// <summary>
        /// These three library nodes are null for a topic that has never been saved; a null XTopic
        /// is what makes IsSaved false.
        /// </summary>
        private XElement _XProject;
        private XElement _XCategory;
        private XElement _XTopic;
        /// <summary>
        /// Started in the Loaded handler with a two-minute interval; Clear stops it during a reset
        /// and starts it again afterwards.
        /// </summary>
        private DispatcherTimer autoSaveTimer = new DispatcherTimer();
        /// <summary>
        /// Rows for RelatedTopicsList, rebuilt by LoadRelatedTopics; every row is marked Checked.
        /// </summary>
        private List<RelatedTopicData> RelatedItems = new List<RelatedTopicData>();
        /// <summary>
        /// Source for RelatedTopicsCombo; index 0 is always the placeholder, so a combo index is
        /// also an index into this list.
        /// </summary>
        private List<RelatedTopicData> items = new List<RelatedTopicData>();

        
        public EditTopicControl()
        {
            // Runs before the Loaded hook because the handler uses the named parts this call
            // creates.
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(EditTopicControl_Loaded);
        }

        /// <summary>
        /// Wires the timer, undo event, auto-save bindings and toolbar buttons, then empties the
        /// element panel and refreshes the draft label and related-topic combo for the current
        /// XTopic and XProject.
        /// </summary>
        public void EditTopicControl_Loaded(object sender, RoutedEventArgs e)
        {
            autoSaveTimer.Interval = new TimeSpan(0, 0, 2, 0, 0);  // Interval 2 minutes
            autoSaveTimer.Tick += new EventHandler(autoSaveTimer_Tick);
            autoSaveTimer.Start();

            // add the event handler for undo
            UndoStack.AddEvent += new UndoHandler(UndoStack_AddEvent);

            // The title, subtitle and introduction editors are each passed to
            // AutoSave.BindUIChange together with this control.
            AutoSave.BindUIChange(TitleTextBox, this);
            AutoSave.BindUIChange(SubTitleTextBox, this);
            AutoSave.BindUIChange(richEdit, this);

            // clear down old UI elements
            ElementPanel.Children.Clear();

            // update the draft label
            UpdateDraftLabel();

            // populate the related topics list
            LoadRelatedTopicList();

            // attach event handlers for element toolbar
            ElementToolbar.TitleButton.MouseLeftButtonUp += new MouseButtonEventHandler(ElementButton_MouseLeftButtonUp);
            // All four toolbar buttons share one handler, which tells them apart by sender.
            ElementToolbar.RichtextButton.MouseLeftButtonUp += new MouseButtonEventHandler(ElementButton_MouseLeftButtonUp);
            ElementToolbar.ImageButton.MouseLeftButtonUp += new MouseButtonEventHandler(ElementButton_MouseLeftButtonUp);
            ElementToolbar.CameraButton.MouseLeftButtonUp += new MouseButtonEventHandler(ElementButton_MouseLeftButtonUp);
        }

        /// <summary>
        /// Stops the timer first so no tick runs while the fields and UI are half reset.
        /// </summary>
        public void Clear()
        {
            // stop the auto save timer
            autoSaveTimer.Stop();

            // Clearing _ID makes the ID getter generate a new folder name on its next read, and
            // clearing _XTopic makes the next save open the save dialog; the setters are bypassed,
            // so the refreshes are done explicitly further down.
            _ID = null;
            _XProject = null;
            _XCategory = null;
            _XTopic = null;

            // show edit controls
            GettingStarted.Visibility = Visibility.Collapsed;
            // Hides the getting-started view in favour of the editor.
            EditTopicPanel.Visibility = Visibility.Visible;

            // clear down old UI elements
            ElementPanel.Children.Clear();

            // The watermark is applied after the text is emptied so the placeholder text shows
            // again.
            TitleTextBox.Text = "";
            TitleTextBox.ApplyWatermark();

            SubTitleTextBox.Text = "";
            SubTitleTextBox.ApplyWatermark();
            
            richEdit.Text = "";
            richEdit.ApplyWatermark();

            DragDropEnabled = true;

            // clear undo
            UndoStack.Clear();
            // The undo stack is now empty, so the banner fades out and collapses once the fade
            // completes.
            FadeOutUndo.Begin();
            FadeOutUndo.Completed += (s, ea) =>
                {
                    UndoMessage.Visibility = Visibility.Collapsed;
                };

            // With XTopic and XProject now null, UpdateDraftLabel checks a null topic and
            // LoadRelatedTopicList returns early with the combo left empty.
            RelatedTopicsList.ItemsSource = null;
            Tags.Clear();
            UpdateDraftLabel();
            LoadRelatedTopicList();

            // restart the auto save timer
            autoSaveTimer.Start();
        }

        /// <summary>
        /// Returns the panel children that are sub-title, rich-text or image elements, in panel
        /// order; children of any other type are skipped.
        /// </summary>
        public List<UserControl> Elements
        {
            get
            {
                List<UserControl> lUC = new List<UserControl>();
                UserControl uc;

                foreach (var item in ElementPanel.Children)
                {
                    // A child that is not a UserControl becomes null here and fails every type
                    // test below.
                    uc = item as UserControl;

                    if (uc is SubTitleControl)
                    {
                        lUC.Add(uc);
                    }

                    if (uc is C1RichEditControl)
                    {
                        lUC.Add(uc);
                    }

                    if (uc is ImageEditorControl)
                    {
                        lUC.Add(uc);
                    }
                }

                return lUC;
            }
        }

        /// <summary>
        /// The first non-empty argument decides the kind of element: title beats html, which beats
        /// imagePath. For example, ("Intro", "&lt;p&gt;x&lt;/p&gt;", null) yields a sub-title
        /// reading "Intro". If all three are empty, nothing is added and null is returned. If
        /// setting the content throws, the element has already been added to the panel and is still
        /// returned.
        /// </summary>
        public UserControl AddElement(String title, String html, String imagePath)
        {
            UserControl uc = null;

            try
            {
                if (!String.IsNullOrEmpty(title))
                {
                    uc = AddElement(true, false, false);

                    (uc as SubTitleControl).SubTitleTextBox.Text = title;
                }

                else if (!String.IsNullOrEmpty(html))
                {
                    uc = AddElement(false, true, false);

                    (uc as C1RichEditControl).HtmlText = html;
                }

                else if (!String.IsNullOrEmpty(imagePath))
                {
                    uc = AddElement(false, false, true);

                    (uc as ImageEditorControl).ImagePath = imagePath;
                }
            }

            catch
            {
            }

            return uc;
        }

        /// <summary>
        /// The first true flag picks the type, and no true flag returns null without adding
        /// anything. Names use the child count before the add, so a panel holding two children
        /// yields "RichEdit3". Tag is the text the undo banner shows.
        /// </summary>
        private UserControl AddElement(Boolean title, Boolean richtext, Boolean image)
        {
            UserControl uc = null;

            if (title)
            {
                uc = new SubTitleControl()
                {
                    Name = "Sub-title " + (ElementPanel.Children.Count + 1).ToString(),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 8, 0, 0),
                    Width = 630.0,
                    Tag = "Sub-title"
                };
            }
            
            else if (richtext)
            {
                // Height NaN lets the editor size to its content, with 30 as the lower bound.
                uc = new C1RichEditControl()
                {
                    Name = "RichEdit" + (ElementPanel.Children.Count + 1).ToString(),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(0, 8, 0, 0),
                    Width = 630.0,
                    FontWeight = FontWeights.Normal,
                    DefaultFontWeight = FontWeights.Normal,
                    Height = Double.NaN,
                    MinHeight = 30.0,
                    MinRichEditHeight = 30.0,
                    WatermarkText = "Topic introduction/description (optional)...",
                    StandardForeground = new SolidColorBrush().FromString("#FF333333"),
                    WatermarkForeground = new SolidColorBrush().FromString("#FF333333"),     
                    Tag = "Richtext"              
                };
            }
            
            else if (image)
            {
                uc = new ImageEditorControl()
                {
                    Name = "ImageEditor" + (ElementPanel.Children.Count + 1).ToString(),
                    Width = 630.0,
                    Height = Double.NaN,
                    Margin = new Thickness(0, 0, 0, 10),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Tag = "Image"
                };
            }

            // Each new element gets its own BaseElementHelper, which is handed the control and
            // then stored in that control's element field before the control joins the panel.
            if (uc != null)
            {
                BaseElementHelper baseElement = new BaseElementHelper();
                baseElement.AddElementBase(uc);

                if (title)
                {
                    (uc as SubTitleControl).element = baseElement;
                }

                else if (richtext)
                {
                    (uc as C1RichEditControl).element = baseElement;
                }

                else if (image)
                {
                    (uc as ImageEditorControl).element = baseElement;
                }

                // add to panel
                ElementPanel.Children.Add(uc);
            }

            return uc;
        }

        /// <summary>
        /// Adds an element of the kind matching the clicked button, appended at the end of the
        /// panel.
        /// </summary>
        private void ElementButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender == ElementToolbar.TitleButton)
            {
                // AddElement with the title flag always returns a SubTitleControl, so this cast
                // holds; its text is selected and focused for immediate typing.
                UserControl uc = AddElement(true, false, false);

                (uc as SubTitleControl).SubTitleTextBox.SelectAll();
                (uc as SubTitleControl).SubTitleTextBox.Focus();
            }

            else if (sender == ElementToolbar.RichtextButton)
            {
                AddElement(false, true, false);
                // Forces a layout pass straight after the rich-text editor is added.
                this.UpdateLayout();
            }

            else if (sender == ElementToolbar.ImageButton || 
                     sender == ElementToolbar.CameraButton)
            {
                // The image and camera buttons both create an empty image element, then fill it
                // from a file import or a capture.
                UserControl uc = AddElement(false, false, true);

                if (sender == ElementToolbar.ImageButton)
                {
                    (uc as ImageEditorControl).ImportImage();
                }
                
                else if (sender == ElementToolbar.CameraButton)
                {
                    (uc as ImageEditorControl).CaptureImage();
                }
            }
        }

        /// <summary>
        /// Appends a copy of the given element at the end of the panel and returns it, or returns
        /// null for null input, an unknown type or an exception.
        /// </summary>
        private UserControl DuplicateElement(UserControl e)
        {
            if (e == null)
            {
                return null;
            }

            try
            {
                if (e is SubTitleControl)
                {
                    String title = (e as SubTitleControl).SubTitleTextBox.Text;
                    // An empty sub-title makes every argument empty, so no copy is added and null
                    // is returned.
                    return AddElement(title, null, null);
                }

                if (e is C1RichEditControl)
                {
                    String html = (e as C1RichEditControl).HtmlText;
                    return AddElement(null, html, null);
                }

                if (e is ImageEditorControl)
                {
                    // The image copy goes through the flag overload because it is rebuilt from the
                    // source image, not from a path.
                    ImageEditorControl iec = AddElement(false, false, true) as ImageEditorControl;

                    if (iec != null)
                    {
                        // The pixels are loaded first; the export path, size, border and
                        // annotations are then copied onto the loaded image.
                        iec.LoadImage((e as ImageEditorControl).img.ToStream(), null);
                        iec.ExportImagePath = (e as ImageEditorControl).ExportImagePath;
                        // The stored size is cast to int, so 200.7 by 150.2 becomes 200 by 150.
                        iec.ResizeImage((int)(e as ImageEditorControl).Resized.X, (int)(e as ImageEditorControl).Resized.Y);
                        iec.Border = (e as ImageEditorControl).Border;
                        iec.SetBorder();
                        iec.SetAnnotationXML((e as ImageEditorControl).GetAnnotationXML());
                    }

                    return iec;
                }
            }

            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Undoes the last trash step, then looks at the next entry: if there is none, the banner
        /// fades out; otherwise it names that entry by its Tag.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            UndoStack.Undo();
            FrameworkElement f = UndoStack.Peek();

            if (f == null)
            {
                FadeOutUndo.Begin();
                FadeOutUndo.Completed += (s, ea) =>
                {
                    UndoMessage.Visibility = Visibility.Collapsed;
                };

                return;
            }

            if (f.Tag != null)
            {
                UndoTypeText.Text = f.Tag.ToString();
            }

            // Wording differs from the add event because this entry was already in the trash.
            UndoDescText.Text = "is in the Trash.";
        }

        /// <summary>
        /// UndoStack raises this when an element is pushed. The message names the element by its
        /// Tag, which AddElement sets to "Sub-title", "Richtext" or "Image".
        /// </summary>
        void UndoStack_AddEvent(FrameworkElement f)
        {
            // An element without a Tag keeps whatever name the banner showed last.
            if (f.Tag != null)
            {
                UndoTypeText.Text = f.Tag.ToString();
            }

            UndoDescText.Text = "was moved to the Trash.";

            // The banner is made visible before the fade-in starts so the animation can be seen.
            UndoMessage.Visibility = Visibility.Visible;
            FadeInUndo.Begin();
        }
        
        // accessors
        public String ID
        {
            // Reading the ID of a new topic assigns its storage folder name on first access and
            // keeps it until Clear or the setter changes it.
            get
            {
                // generate an ID if one not assigned
                if (_ID == null)
                {
                    _ID = Storage.GetTopicFolderName();
                }

                return _ID;
            }

            set
            {
                // Assigning null makes the next read generate a fresh name.
                if (_ID != value)
                {
                    _ID = value;
                }
            }
        }

        /// <summary>
        /// The related-topic combo lists the topics of this project, so a change of project reloads
        /// it.
        /// </summary>
        public XElement XProject
        {
            get
            {
                return _XProject;
            }

            set
            {
                // This is a reference comparison on the node, so assigning the same node again
                // does no refresh.
                if (_XProject == value)
                {
                    return;
                }

                _XProject = value;

                // update related topic list
                LoadRelatedTopicList();
            }
        }

        /// <summary>
        /// Stored only; SaveTopicPrompt and SaveTopic pass it on to the dialog and the library.
        /// </summary>
        public XElement XCategory
        {
            get
            {
                return _XCategory;
            }

            set
            {
                if (_XCategory == value)
                {
                    return;
                }

                _XCategory = value;
            }
        }

        public XElement XTopic
        {
            get
            {
                return _XTopic;
            }

            // A new topic node refreshes the draft label, the related-topic list and the combo's
            // check marks, in that order.
            set
            {
                if (_XTopic == value)
                {
                    return;
                }

                _XTopic = value;

                UpdateDraftLabel();
                LoadRelatedTopics();
                LoadRelatedTopicList();
            }
        }

        /// <summary>
        /// True once a save has assigned XTopic, and false again after Clear.
        /// </summary>
        public Boolean IsSaved
        {
            get
            {
                return XTopic != null;
            }
        }

        /// <summary>
        /// All four conditions must hold, so a single panel element or any header text makes the
        /// topic non-empty.
        /// </summary>
        public Boolean IsTopicEmpty()
        {
            return ElementPanel.Children.Count <= 0
                && TitleTextBox.Empty
                && SubTitleTextBox.Empty
                && richEdit.Empty;
        }


        void autoSaveTimer_Tick(object sender, EventArgs e)
        {
            if (IsTopicEmpty())
            {
                return;
            }
        }
        
        // save the topic to isolated storage, then update the library unless auto-saving
        private void SaveTopic(Boolean saveIfEmpty, Boolean autosave)
        {
            if (!saveIfEmpty && IsTopicEmpty())
            {
                return;
            }

            MessageText.Text = "Saving...";
            Message.Visibility = Visibility.Visible;
            FadeInMessage.Begin();

            // The modified date is stamped before the write, so the stored copy carries it.
            Library.UpdateTopicModifiedDate(XTopic);
            Storage.SaveToIsolated(this);

            FadeOutMessage.Begin();
            // The handler removes itself when it runs, so repeated saves do not stack handlers on
            // the shared storyboard.
            EventHandler hideMessage = null;
            hideMessage = (s, ee) =>
            {
                FadeOutMessage.Completed -= hideMessage;
                Message.Visibility = Visibility.Collapsed;
            };
            FadeOutMessage.Completed += hideMessage;

            if (autosave)
            {
                return;
            }

            // The result goes through the XTopic setter, which refreshes the draft label and both
            // related-topic lists.
            TopicModel topic = new TopicModel(this);
            XTopic = Library.SetTopicProjectCategory(topic, XProject, XCategory);

            // update the library
            (Application.Current as App).LibraryControl.LibraryChanged();
        }

        // prompt the user whether they want to save changes to the topic before
        // doing something like opening a new topic. Either way, if the topic contains
        // nothing there is no need to prompt to save it. 
        public void SaveTopicPrompt(Boolean saveIfEmpty, Boolean promptFirst, Action<Boolean> OnSaveOrCancel)
        {
            // if already saved a publish etc. - just save don't prompt
            if (IsSaved)
            {
                // An already saved topic is written to isolated storage without re-registering it,
                // even if empty, and the callback gets true.
                SaveTopic(true, true);

                if (OnSaveOrCancel != null)
                {
                    OnSaveOrCancel(true);   
                }

                return;
            }

            // check if topic is empty so no need to prompt or actually save
            if (!saveIfEmpty && IsTopicEmpty())
            {
                if (OnSaveOrCancel != null)
                {
                    OnSaveOrCancel(false);
                }

                return;
            }

            // prompt user about saving (e.g. canceling a new topic question)
            if (promptFirst && !IsSaved)
            {
                MessageBoxResult r = MessageBox.Show("Save the current topic?", "Save Topic", MessageBoxButton.OKCancel);

                if (r == MessageBoxResult.Cancel)
                {
                    if (OnSaveOrCancel != null)
                    {
                        OnSaveOrCancel(false);
                    }

                    return;
                }
            }

            // save dialog
            SaveTopicWindow dialog = new SaveTopicWindow();

            // If the dialog's DataContext is not a SaveTopicViewModel, no dialog is shown and
            // OnSaveOrCancel is not called.
            HelpBurnerApplication.ViewModel.SaveTopicViewModel ViewModel = dialog.SaveControl.DataContext as HelpBurnerApplication.ViewModel.SaveTopicViewModel;

            if (ViewModel != null)
            {
                ViewModel.Populate(TitleTextBox.Text, XProject, XCategory);

                // Show does not block, so the method returns before the user answers; the outcome
                // arrives only in this Closed handler. On OK, the chosen name, project and
                // category are applied, where the XProject setter reloads the combo, and then the
                // topic is saved and registered before the callback gets true.
                dialog.Closed += (s, e) =>
                {
                    if (dialog.DialogResult == true && ViewModel != null)
                    {
                        TitleTextBox.Text = ViewModel.TopicName;

                        XProject = ViewModel.ProjectXElement;
                        XCategory = ViewModel.CategoryXElement;

                        // save the topic
                        SaveTopic(true, false);
                    }

                    if (OnSaveOrCancel != null)
                    {
                        OnSaveOrCancel(dialog.DialogResult == true);
                    }
                };

                dialog.Show();
            }
        }

        /// <summary>
        /// Always goes to the save dialog for an unsaved topic, with no OK/Cancel question first.
        /// </summary>
        private void SaveButton_Click(object sender, MouseButtonEventArgs e)
        {
            // prompt to save then save always
            SaveTopicPrompt(true, false, null);
        }

        // topic is published so save to isolated only
        public void PublishTopic()
        {
            // Skips an empty topic and otherwise writes only to isolated storage, leaving library
            // registration untouched.
            SaveTopic(false, true);
        }

        /// <summary>
        /// Entries without an ID or whose ID the library cannot resolve are dropped. A null XTopic,
        /// or a null related list, leaves the list unbound.
        /// </summary>
        private void LoadRelatedTopics()
        {
            RelatedTopicsList.ItemsSource = null;

            if (XTopic == null)
            {
                return;
            }

            List<XElement> La = Library.GetRelatedTopics(XTopic);

            if (La == null)
            {
                return;
            }

            RelatedItems.Clear();

            foreach (XElement e in La)
            {
                String id = e.Attribute("ID") != null ? e.Attribute("ID").Value : null;
                if (id != null)
                {
                    XElement eRelated = Library.GetTopic(id);

                    if (eRelated != null)
                    {
                        RelatedItems.Add(new RelatedTopicData()
                        {
                            Title = eRelated.Attribute("Name") != null ? eRelated.Attribute("Name").Value : null,
                            Checked = true,
                            XElem = eRelated
                        });
                    }
                }
            }

            // Because the same list instance is reused, the source is nulled first and then
            // re-bound so the view re-reads it.
            RelatedTopicsList.ItemsSource = RelatedItems;
        }

        /// <summary>
        /// Example: project topics A and B with B related gives the rows placeholder, A unchecked
        /// and B checked, with the placeholder selected.
        /// </summary>
        private void LoadRelatedTopicList()
        {
            RelatedTopicsCombo.ItemsSource = null;

            if (XProject == null)
            {
                return;
            }

            List<XElement> lAll = Library.GetProjectTopics(XProject);
            
            if (lAll == null)
            {
                return;
            }

            // XTopic may be null for an unsaved topic; if this returns null, every row is left
            // unchecked.
            List<XElement> lSelected = Library.GetRelatedTopics(XTopic);

            items.Clear();

            // add all items with check mark for related topics
            foreach (var e in lAll)
            {
                // A topic is checked when a RelatedTopic entry carries its ID.
                items.Add(new RelatedTopicData()
                {
                    Title = e.Attribute("Name") != null ? e.Attribute("Name").Value : "",
                    Checked = lSelected != null && lSelected.Any(r => (string)r.Attribute("ID") == (string)e.Attribute("ID")),
                    XElem = e
                });
            }

            // The placeholder goes first, before the project topics.
            items.Insert(0, new RelatedTopicData()
                {
                    Title = "Select a topic...",
                    Checked = false,
                    XElem = null
                });

            RelatedTopicsCombo.ItemsSource = items;
            RelatedTopicsCombo.SelectedIndex = 0;
        }

        private void RelatedTopicsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the placeholder, and LoadRelatedTopicList resets the selection to it,
            // which raises this handler without adding anything.
            if (RelatedTopicsCombo.SelectedIndex <= 0)
            {
                return;
            }

            // items is the combo's source, so the selected index maps straight to the chosen topic
            // node.
            XElement XTopic2Add = items[RelatedTopicsCombo.SelectedIndex].XElem;
            if (XTopic2Add != null)
            {
                Library.AddRelatedTopic(XTopic, XTopic2Add);
                // Only the related-topic list is reloaded; the combo keeps the chosen entry
                // selected.
                LoadRelatedTopics();
            }
        }

        /// <summary>
        /// The button's Tag carries the related topic's node; a node without an ID attribute passes
        /// a null id to the library.
        /// </summary>
        private void DeleteRelatedTopic_Click(object sender, RoutedEventArgs e)
        {
            HyperlinkButton button = sender as HyperlinkButton;

            if (button != null && button.Tag != null)
            {
                XElement XRelatedTopic = button.Tag as XElement;

                if (XRelatedTopic != null)
                {
                    String id = XRelatedTopic.Attribute("ID") != null ? XRelatedTopic.Attribute("ID").Value : null;

                    Library.RemoveRelatedTopic(XTopic, id);
                    LoadRelatedTopics();
                }
            }
        }

        /// <summary>
        /// Closing plays the slide-out and closes the popup when it completes, while opening shows
        /// the popup before sliding in so the motion is visible. Marking the event handled stops
        /// the click from bubbling to parent elements.
        /// </summary>
        private void TagsButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (TagsPopup.IsOpen)
            {
                SlideOutTags.Begin();
                SlideOutTags.Completed += (s, ee) =>
                {
                    TagsPopup.IsOpen = false;
                };
            }

            else
            {
                TagsPopup.IsOpen = true;
                SlideInTags.Begin();
            }
            
            e.Handled = true;
        }

        /// <summary>
        /// Same open and close sequence as the tags popup, applied to the related-topics popup.
        /// </summary>
        private void RelatedTopicsButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (RelatedTopicsPopup.IsOpen)
            {
                SlideOutRelatedTopics.Begin();
                SlideOutRelatedTopics.Completed += (s, ee) =>
                    {
                        RelatedTopicsPopup.IsOpen = false;
                    };
            }

            else
            {
                RelatedTopicsPopup.IsOpen = true;
                SlideInRelatedTopics.Begin();
            }

            e.Handled = true;
        }
        
        private void Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In Silverlight, handling the right-button press suppresses the default plug-in
            // context menu.
            e.Handled = true;
        }

        private void Border_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }
        
        private void LayoutRoot_GotFocus(object sender, RoutedEventArgs e)
        {
            
        }

        private void LayoutRoot_LostFocus(object sender, RoutedEventArgs e)
        {
            
        }

        // copy the topic to the clipboard as HTML
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Copying needs the topic to be in the library, so it asks to save first. The export
            // runs only when the callback reports a save; it renders HTML without cover or
            // contents, using the e-mail template under Documents\HelpBurner, writes
            // Clipboard\clipboard.html and copies the result to the clipboard.
            SaveTopicPrompt(true, true, 
            (b) =>
            {
                if (b)
                {
                    ProgressHelper.ShowProgress("copying to clipboard...");

                    PublishSettings ps = new PublishSettings();
                    ps._Cover = ps._Contents = false;
                    ps._FormatIndex = ExportFormat.FormatHTML;
                    ps.CopyToClipboard = true;

                    String documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    
                    ps.TemplatePath = System.IO.Path.Combine(documents, "HelpBurner", "Templates", "HTML", "E-mail");
                    ps.OutputFolder = System.IO.Path.Combine(documents, "HelpBurner", "Clipboard");
                    ps.OutputFile = "clipboard.html";

                    ExportManager em = new ExportManager();

                    // The data model is built from the project and topic before the export reads
                    // the template.
                    em.BuildDataModel(XProject, XTopic, ps);
                    em.Export("HTML", ps.TemplatePath);

                    ProgressHelper.HideProgress();
                }
            });
        }

        /// <summary>
        /// Called with a null XTopic from Clear and the Loaded handler, as well as for saved
        /// topics; draft and non-draft topics get different button colours and symbol glyphs.
        /// </summary>
        private void UpdateDraftLabel()
        {
            if (Library.IsTopicDraft(XTopic))
            {
                DraftButton.Background = new SolidColorBrush().FromString("#FFAA2121");

                DraftLabel.Foreground = DraftSymbol.Foreground = new SolidColorBrush(Colors.White);

                DraftSymbol.Text = "a";
                DraftSymbol.FontSize = 11;
            }

            else
            {
                DraftButton.Background = new SolidColorBrush().FromString("#FFdbdbdb");

                DraftLabel.Foreground = DraftSymbol.Foreground = new SolidColorBrush().FromString("#FF616161");

                DraftSymbol.Text = "r";
                DraftSymbol.FontSize = 10;
            }
        }

        private void DraftButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Flips the topic's draft flag in the library, then restyles the button to match.
            Library.TopicDraft(XTopic, !(Library.IsTopicDraft(XTopic)));
            UpdateDraftLabel();
        }
    }
}
