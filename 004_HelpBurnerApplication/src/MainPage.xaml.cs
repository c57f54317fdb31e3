using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Browser;
using System.IO.IsolatedStorage;
using HelpBurnerApplication.ViewModel;
using System.Xml.Linq;
using System.Windows.Threading;
using HelpBurnerApplication.Controls;
using HelpBurnerApplication.UserControls;
using HelpBurnerApplication.Publishing;
using Liquid.RichText;

namespace HelpBurnerApplication
{
    public partial class MainPage : UserControl
    {

        /// <summary>
        /// Reminder timer for unlicensed use. It is stopped whenever a trial or register popup is
        /// up and restarted when that popup is dismissed, so the next reminder comes a full
        /// interval later.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer trialTimer = new DispatcherTimer();

        public MainPage()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
           
            // The Closing hook exists only out of browser; in the browser there is no
            // unsaved-topic check on exit.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                Application.Current.MainWindow.Closing += new EventHandler<System.ComponentModel.ClosingEventArgs>(MainWindow_Closing);
            }

            // making the EditTopic instances avaialbe to the app.
            ((App)Application.Current).LibraryControl = LibraryControl;
            ((App)Application.Current).editTopic = EditTopic1Control;
            
            // set up the timer to remind folks not to pirate HelpBurner
            trialTimer.Interval = new TimeSpan(0,0,5,0);  // five minutes is the reminder rate on the trial
            trialTimer.Tick  += new EventHandler(trialTimer_Tick);
            trialTimer.Start();

            // set up the license entry popup stuff
            RegisterButton.MouseLeftButtonUp += new MouseButtonEventHandler(RegisterButton_MouseLeftButtonUp);
            QuitButton.MouseLeftButtonUp += new MouseButtonEventHandler(QuitButton_MouseLeftButtonUp);

            // make sure the evaluation expired thing is set up right
            if (LicenseManager.IsTrial())
            {
                if (LicenseManager.TrialExpired())
                {
                    ShowTrialExpired();
                }
            }

            // Loading a topic from search
            Search.OpenTopic += (s, ee) =>
            {
                XElement xTopic = s as XElement;
                LoadTopic(xTopic);
            };

            // EditTopic event binding stuff
            LibraryControl.EditTopicItemClick += (s, ee) =>
                {
                    XElement xTopic = s as XElement;
                    LoadTopic(xTopic);
                };

            // Library control "toggle" click
            LibraryControl.ToggleLibrary += (s,ee) =>
                {
                    // A width of 50 or less counts as collapsed, so the toggle slides the library
                    // in; anything wider slides it out.
                    if (LibraryControl.Width <= 50d)
                    {
                        SlideInLibrary.Begin();

                    }
                    else
                    {
                        SlideOutLibrary.Begin();
                    }
                };

            // New topic button
            EditTopic1Control.NewTopicButton.MouseLeftButtonUp += (s, ee) =>
                {
                    // see if we need to prompt to save the current topic
                    EditTopic1Control.SaveTopicPrompt(false, true,
                        (b) =>
                        {
                            // show the modal overlay
                            ModalOverlay.Opacity = 0.5;
                            ModalOverlay.Visibility = Visibility.Visible;

                            // clear the value
                            CreateTopicControl.Clear();

                            // move the popup so it's in the right spot
                            CreateTopicControl.Margin = new Thickness(CreateTopicControl.Margin.Left, PageScrollViewer.VerticalOffset, 0d, 0d);
                            CreateTopicPopup.IsOpen = true;
                            CreateTopicControl.TitleBox.Focus();
                        });
                };

            // save topic button
            EditTopic1Control.PublishButton.MouseLeftButtonUp += (s, ee) =>
                {
                    // trial
                    if (LicenseManager.IsTrial())
                    {
                        if (LicenseManager.TrialExpired())
                        {
                            ShowTrialExpired();
                            // An expired trial returns before the save prompt, so publishing can
                            // never start.
                            return;
                        }
                    }

                    // saves the state.
                    EditTopic1Control.SaveTopicPrompt(true, true,
                       (b) =>
                        {
                            // make sure we are set to publish
                            if (b)
                            {
                                // show the modal overlay
                                ModalOverlay.Opacity = 0.5;
                                ModalOverlay.Visibility = Visibility.Visible;

                                // show the publish control
                                PublishPopup.Margin = new Thickness(PublishPopup.Margin.Left, PageScrollViewer.VerticalOffset + 45d, 0d, 0d);
                                PublishPopup.IsOpen = true;
                            }
                        
                        });
                };

            // cancel the publish process
            PublishingControl.Close += (s, ee) =>
                {

                    // hide the publishing page
                    PublishPopup.IsOpen = false;

                    // hide the modal overlay
                    ModalOverlay.Visibility = Visibility.Collapsed;
                };

            // starting the process - once we get here,
            // there are no other edits.
            PublishingControl.Publish += (s, ee) =>
                {

                    // hide the publishing page
                    PublishPopup.IsOpen = false;

                    // hide the modal overlay
                    ModalOverlay.Visibility = Visibility.Collapsed;

                    // run the publish process here

                    // publish
                    EditTopic1Control.PublishTopic();

                    // publish
                    if (PublishingControl.DataContext != null && PublishingControl.DataContext is PublishViewModel)
                    {
                        // marking as published
                        Library.UpdateTopicPublishedDate(EditTopic1Control.XTopic);

                        // publish settings
                        PublishSettings publishSettings = (PublishingControl.DataContext as PublishViewModel).Settings;

                        // progress publish
                        ProgressHelper.ShowPublishProgress("publishing...");

                        // create an export manager
                        var export = new ExportManager();

                        // create the data model
                        export.BuildDataModel(
                            EditTopic1Control.XProject,
                            EditTopic1Control.XTopic,
                            publishSettings);

                        // check which got checked
                        switch (publishSettings._FormatIndex)
                        {
                            // PDF    
                            case ExportFormat.FormatPDF:
                                // Case 0 is PDF. PDF and HTML hide the progress right after Export
                                // returns, but the blog case does not, so the progress panel stays
                                // up after the blog export call.
                                export.Export("PDF",publishSettings.TemplatePath);
                                ProgressHelper.HidePublishProgress();
                                break;

                            // HTML
                            case ExportFormat.FormatHTML:
                                export.Export("HTML", publishSettings.TemplatePath);
                                ProgressHelper.HidePublishProgress();
                                break;

                            // Blog
                            case ExportFormat.FormatBlog:
                                // The blog format takes the selected account and category instead
                                // of a template, so they are assigned before Export and the
                                // template path is passed as empty.
                                export.MetaWebLogAccount = (PublishingControl.DataContext as PublishViewModel).SelectedAccount;
                                export.MetaWebLogCategory = (PublishingControl.DataContext as PublishViewModel).SelectedCategory;
                                export.Export("METAWEBLOG","");
                                break;

                        }
                    }
                };

            // cancel the new topic
            CreateTopicControl.Cancel += (s, ee) =>
                {
                    // hide the popup
                    CreateTopicPopup.IsOpen = false;

                    // hide the modal overlay
                    ModalOverlay.Visibility = Visibility.Collapsed;
                };

            // create the new topic
            CreateTopicControl.Create += (s, ee) =>
            {
                // Hide the popup
                CreateTopicPopup.IsOpen = false;

                // hide overlay
                ModalOverlay.Visibility = Visibility.Collapsed;

                // make sure the editor is nice and clean.
                EditTopic1Control.Clear();

                // set the topic title
                EditTopic1Control.TitleTextBox.Text = CreateTopicControl.TitleBox.Text;

            };


            // The link picked in the link popup: a new address for the link being edited, or a
            // new link on the selection of the editor whose toolbar opened the popup.
            AddLinkControl.AddLink += (s, ee) =>
            {
                if (AddLinkControl.uri == null) { return; }
                if (AddLinkControl.Hyperlink != null) { AddLinkControl.Hyperlink.NavigateUri = AddLinkControl.uri; }
                else { addLinkTarget.Selection.MakeHyperlink(AddLinkControl.uri); }
            };

            // Settings buttonness
            SettingsControl.Close += (s, ee) =>
            {
                // The overlay and popup are hidden only after the slide-out finishes, so the
                // animation stays visible over the overlay.
                SlideOutSettings.Begin();
                EventHandler hideSettings = null;
                hideSettings = (ss, eee) =>
                {
                    SlideOutSettings.Completed -= hideSettings;
                    ModalOverlay.Visibility = Visibility.Collapsed;
                    SettingsPopup.IsOpen = false;
                };
                SlideOutSettings.Completed += hideSettings;
                
            };
                
        }

        private C1.Silverlight.RichTextBox.C1RichTextBox addLinkTarget;

        /// <summary>
        /// Opens the link popup for an editor; link is the one under its last click, or null.
        /// </summary>
        public void ShowAddLink(C1.Silverlight.RichTextBox.C1RichTextBox target, C1.Silverlight.RichTextBox.Documents.C1Hyperlink link)
        {
            addLinkTarget = target;
            AddLinkControl.XProject = EditTopic1Control.XProject;
            AddLinkControl.Hyperlink = link;
            ModalOverlay.Visibility = Visibility.Visible;
            AddLinkPopup.IsOpen = true;
        }

        /// <summary>
        /// Stops the reminder so it cannot appear over the expired panel, and shows the evaluation
        /// panel that the plain register popup keeps collapsed.
        /// </summary>
        public void ShowTrialExpired()
        {
            trialTimer.Stop();
            EvaluationPanel.Visibility = Visibility.Visible;
            RegisterPopupTitle.Text = "HELPBURNER - EVALUATION EXPIRED";
            ModalOverlay.Visibility = Visibility.Visible;
            RegisterPopup.Visibility = Visibility.Visible;

        }

        private void QuitButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RegisterPopup.Visibility = Visibility.Collapsed;
            ModalOverlay.Visibility = Visibility.Collapsed;
            // Closing the register popup restarts the reminder, including after an expiry notice.
            trialTimer.Start();

        }

        private void RegisterButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LicenseManager.Register(RegisterName.Text, RegisterKey.Text);
            // The popup closes only when registration leaves the app licensed; otherwise it stays
            // open for another try.
            if ( LicenseManager.IsLicensed() )
            {
                RegisterPopup.Visibility = Visibility.Collapsed;
                ModalOverlay.Visibility = Visibility.Collapsed;
            }
            else
            {
                MessageBox.Show("Oops! That license key (or name) was not correct.  Please try and re-enter them again (hint: copying and pasting works better).  If you still need help, please contact us: http://product.example/support.html");
            }
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.ClosingEventArgs e)
        {
            // When the close cannot be cancelled, no prompt is shown and unsaved edits are not
            // checked.
            if (e.IsCancelable)
            {
                // check to see if there are no changes in editTopic
                if (EditTopic1Control.IsSaved)
                {
                    // IsSaved is read again below after this call, so any change this call makes
                    // to the saved state decides whether the exit question appears.
                    EditTopic1Control.SaveTopicPrompt(false, false, null);
                }

                // if the editTopic not saved and not empty, ask if we want to close.
                if (!EditTopic1Control.IsSaved && !EditTopic1Control.IsTopicEmpty() && MessageBox.Show("Exit HelpBurner without saving your current topic?", "Exit without saving?", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    // Closing is cancelled only when the topic is unsaved, not empty, and the user
                    // picks Cancel; the message box is never shown for saved or empty topics.
                    e.Cancel = true;
                }
            }
        }

        public void LoadTopic(XElement topic)
        {
            if (topic == null) { return; }

            // update the last opened date
            Library.UpdateTopicOpenDate(topic);
            
            // getting the dcouument ID
            string id = (string)topic.Attribute("ID");
            // The open date is updated before the ID check, so a topic without an ID still gets
            // its open date changed but is never loaded.
            if (id == null) { return; }

            // see if we should save the current topic
            EditTopic1Control.SaveTopicPrompt(false, true,
                (b) =>
                {
                    // clear the current topic
                    EditTopic1Control.Clear();

                    // Setting the current project. 
                    EditTopic1Control.XProject = Library.GetTopicProject(topic);

                    // Setting the current category. 
                    EditTopic1Control.XCategory = Library.GetTopicCategory(topic);

                    // Setting the current topic. 
                    EditTopic1Control.XTopic = topic;

                    // Loading the topic
                    EditTopic1Control.ID = id;
                    // The editor is cleared before project, category, topic and ID are assigned,
                    // and the ID is set before loading, since the load is given only the control.
                    Storage.LoadFromIsolated(EditTopic1Control); 
                });
            

        }

        private void Settings_Click(object sender, MouseButtonEventArgs e)
        {
            // Settings are reloaded each time the dialog opens, so it shows current values rather
            // than earlier unsaved edits.
            if (SettingsControl.DataContext != null && SettingsControl.DataContext is SettingsViewModel)
            { (SettingsControl.DataContext as SettingsViewModel).Load(); }

            // show the modal overlay
            ModalOverlay.Visibility = Visibility.Visible;

            // Show the dialog
            SettingsPopup.IsOpen = true;

            // slide the popup in
            SlideInSettings.Begin();
            
        }

        /// <summary>
        /// Any click that reaches the root unhandled closes the help, recent-topic, image-menu,
        /// related-topic and tag popups, so a control that opens one of these must mark its click
        /// handled.
        /// </summary>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // hide the popup
            HelpPopup.IsOpen = false;

            // hide the Library popup
            LibraryControl.RecentTopicPopup.IsOpen = false;

            EditTopic1Control.Elements.Where(el => el is UserControls.ImageEditorControl).ToList().ForEach(
                element =>
                {
                    UserControls.ImageEditorControl EditImageElement = element as UserControls.ImageEditorControl;
                    if (EditImageElement != null)
                    {
                        EditImageElement.HideMenus();
                    }

                });

            // hide the related topics popup
            EditTopic1Control.SlideOutRelatedTopics.Begin();
            // The popup is closed only once the slide-out finishes, so it does not vanish
            // mid-animation.
            EventHandler closeRelated = null;
            closeRelated = (s, ee) =>
            {
                EditTopic1Control.SlideOutRelatedTopics.Completed -= closeRelated;
                EditTopic1Control.RelatedTopicsPopup.IsOpen = false;
            };
            EditTopic1Control.SlideOutRelatedTopics.Completed += closeRelated;
            
            // hide the tags popup
            EditTopic1Control.SlideOutTags.Begin();
            EventHandler closeTags = null;
            closeTags = (s, ee) =>
            {
                EditTopic1Control.SlideOutTags.Completed -= closeTags;
                EditTopic1Control.TagsPopup.IsOpen = false;               
            };
            EditTopic1Control.SlideOutTags.Completed += closeTags;

        }

        private void CloseNotification_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SlideOutNotification.Begin();
            // The panel is collapsed only after the slide-out completes, so it is not removed
            // mid-animation.
            EventHandler hideNotification = null;
            hideNotification = (s, ee) =>
                {
                    SlideOutNotification.Completed -= hideNotification;
                    NotificationPanel.Visibility = Visibility.Collapsed;
                }; 
            SlideOutNotification.Completed += hideNotification;
        }

        private void DoneButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // hide the progress popup
            ProgressHelper.HidePublishProgress();
            // hide the progress behind everything
            ProgressHelper.HideProgress();
        }

        private void HelpPopupMenu_ItemSelected(object sender, Liquid.MenuEventArgs e)
        {
            // hide the popup
            HelpPopup.IsOpen = false;
            e.Cancel = true;
            
            string url = null;
            switch (e.Tag.ToString())
            {
                case "help":
                    url = "http://www.product.example/help";
                    break;
                case "support":
                    url = "http://www.product.example/support.html";
                    break;
                case "feedback":
                    url = "http://getsatisfaction.com/exampleproduct";
                    break;
                case "community":
                    url = "http://getsatisfaction.com/exampleproduct";
                    break;
                case "website":
                    url = "http://www.product.example";
                    break;
                case "register":
                    trialTimer.Stop();
                    RegisterPopupTitle.Text = "REGISTER HELPBURNER";
                    EvaluationPanel.Visibility = Visibility.Collapsed;
                    ModalOverlay.Visibility = Visibility.Visible;
                    RegisterPopup.Visibility = Visibility.Visible;
                    break;

            }
            // Only the link entries set a URL; "register" leaves it null and opens the popup
            // instead. Any failure to open the link is ignored.
            if (url != null)
            {
                try
                {
                    new MyHyperlink(url);
                }
                catch { }
            }
            
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HelpPopup.IsOpen = true;
            // Marking the click handled stops it bubbling to UserControl_MouseLeftButtonUp on the
            // root, which would close the help popup this handler has just opened.
            e.Handled = true;
        }

        void trialTimer_Tick(object sender, EventArgs e)
        {
            // if we are licensed, do nothing.
            if (LicenseManager.IsLicensed()) { return; }

            // show the modal overlay
            ModalOverlay.Visibility = Visibility.Visible;

            // show the popup
            TrialPopup.Visibility = Visibility.Visible;
            // Stopping here keeps reminders from stacking while this popup is open; DismissButton
            // restarts the timer.
            trialTimer.Stop();
        }

        private void BuyHelpBurnerClick(object sender, MouseButtonEventArgs e)
        {
            new MyHyperlink("http://www.product.example");
        }

        private void DismissButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TrialPopup.Visibility = Visibility.Collapsed;
            ModalOverlay.Visibility = Visibility.Collapsed;
            trialTimer.Start();
        }

        private void PubchaseLinkClick(object sender, MouseButtonEventArgs e)
        {
            new MyHyperlink("http://www.product.example/buy.html");
        }

       
    }
}
