/*
 * Three Silverlight view models that notify bindings through INotifyPropertyChanged.
 * SearchViewModel filters topics from Library by name or tag as the search text changes, and
 * raises OpenTopic when a result index is chosen. AccountsViewModel copies the Accounts store into
 * an observable collection and exposes the selected account's fields as flat properties. Most of
 * its setters write edits straight back through Accounts.AddUpdateAccount. Dependent properties
 * are refreshed by raising their names as strings, so a renamed property must also be renamed in
 * every RaisePropertyChanged call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Resources;
using System.Windows.Browser;
using System.Windows.Documents;
using C1.Silverlight.RichTextBox;

using Liquid;


namespace HelpBurnerApplication.ViewModel
{
    public class SearchViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as placeholder text; because the setter acts only on a change, this initial value
        /// never triggers a search.
        /// </summary>
        private string _Search = "Search";

        /// <summary>
        /// -1 means nothing is selected; any value outside 0..Count-1 is stored but opens no topic.
        /// </summary>
        private int _SearchIndex = -1;
        private ObservableCollection<SearchResult> _Results = new ObservableCollection<SearchResult>();
        public SearchViewModel()
        {
        }
        /// <summary>
        /// Hides the results through ResultsVisible without clearing the collection, so they can be
        /// shown again.
        /// </summary>
        private bool _IsCancelled = false;

        public string Search
        {
            get
            {
                return _Search;
            }
            set
            {
                // A new search text also clears the cancelled flag, so results hidden with Escape
                // reappear as soon as the user types.
                if (_Search != value )
                {
                    _IsCancelled = false;
                    _Search = value;

                    // Text shorter than two characters runs no search and leaves the earlier
                    // results in place. For example, typing "ab" and then deleting back to "a"
                    // still shows the matches for "ab".
                    if (_Search.Length >= 2)
                        PerformSearch();
                    // These notifications fire even when no search ran, so the count and
                    // visibility always reflect the current collection.
                    RaisePropertyChanged("IsCancelled");
                    RaisePropertyChanged("ResultsVisible");
                    RaisePropertyChanged("Search");
                    RaisePropertyChanged("SearchResults");
                    RaisePropertyChanged("ResultCount");
                }
            }
        }
        /// <summary>
        /// Shows existing results again by clearing the cancelled flag and refreshing the dependent
        /// bindings, without repeating the search.
        /// </summary>
        public void Go()
        {
            IsCancelled = false;
            RaisePropertyChanged("IsCancelled");
            RaisePropertyChanged("ResultsVisible");
            RaisePropertyChanged("ResultCount");
        }
        /// <summary>
        /// True only when there is at least one result and the user has not cancelled.
        /// </summary>
        public bool ResultsVisible
        {
            get
            {
                return (_Results != null && _Results.Count() > 0 && !_IsCancelled);
            }
        }
        public bool IsCancelled
        {
            get
            {
                return _IsCancelled;
            }
            set
            {
                if (_IsCancelled != value)
                {
                    _IsCancelled = value;
                    RaisePropertyChanged("IsCancelled");
                    RaisePropertyChanged("ResultsVisible");
                }
            }
        }

        /// <summary>
        /// Rebuilds the results from scratch. Topics without a non-empty Name attribute are
        /// skipped. The rest match, ignoring case, if the search text appears in the name or in
        /// their tags joined with commas. Because of that join, "net,web" matches a topic whose
        /// tags include "net" followed by "web".
        /// </summary>
        private void PerformSearch()
        {
            _Results.Clear();
            // A null topic list from Library is treated as empty, so the search then yields no
            // results.
            List<XElement> allTopics = Library.GetAllTopics() ?? new List<XElement>();
            var matchingTopics = from topic in allTopics select new { topic, tags = (from tag in topic.Descendants("Tag") where tag.Value != null select tag.Value).ToArray() };
            var searchResult = from topics in matchingTopics where topics.topic.Attribute("Name") != null && topics.topic.Attribute("Name").Value.Length > 0 && (topics.topic.Attribute("Name").Value.ToLower().Contains(_Search.ToLower()) || string.Join(",", topics.tags).ToLower().Contains(_Search.ToLower())) select topics.topic;
            foreach (XElement result in searchResult)
            {
                SearchResult sr = new SearchResult() { Title = result.Attribute("Name").Value, Tags = (from tag in result.Descendants("Tag") where tag.Value != null select tag.Value).ToList(), XTopic = result };
                // Contains uses SearchResult's equality, and sr is always a new object, so
                // duplicates are dropped only if SearchResult defines value equality.
                if (!_Results.Contains(sr))
                    _Results.Add(sr);
            }
        }


        public ObservableCollection<SearchResult> SearchResults
        {
            get
            {
                return _Results;
            }
        }

        public event EventHandler OpenTopic;

        /// <summary>
        /// Assigning a new index in range raises OpenTopic, passing the selected topic's XElement
        /// as the sender. Assigning the same index again does nothing, so the same topic is not
        /// reopened.
        /// </summary>
        public int SearchIndex
        {
            get
            {
                return _SearchIndex;
            }
            set
            {
                if (_SearchIndex != value)
                {
                    _SearchIndex = value;

                    if (OpenTopic != null && value >= 0 && value < _Results.Count)
                        OpenTopic(this._Results[value].XTopic, null);

                    RaisePropertyChanged("SearchIndex");
                }
            }
        }

        /// <summary>
        /// Formats the count for display, for example 3 results give "3 result(s)" and an empty
        /// collection gives "0 result(s)".
        /// </summary>
        public string ResultCount
        {
            get
            {
                if (_Results == null)
                    return "No results";
                else
                    return _Results.Count + " result(s)";
            }
        }

        /// <summary>
        /// Only Escape is handled: it hides the results through IsCancelled. Every other key is
        /// ignored.
        /// </summary>
        public void KeyPressed(Key key)
        {
            switch (key)
            {
                case Key.Escape:
                    IsCancelled = true;
                    break;
            }
        }


        public event EventHandler Save;
        public event EventHandler Cancel;

        /// <summary>
        /// Raised with null event args; without subscribers, nothing happens.
        /// </summary>
        public void TriggerSaveEvent()
        {
            if (Save != null)
                Save(this, null);
        }
        public void TriggerCancelEvent()
        {
            if (Cancel != null)
                Cancel(this, null);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler to a local first keeps it from becoming null between the check and
        /// the call if a subscriber detaches.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }




    /// <summary>
    /// Keeps _Accounts in step with the Accounts store and routes edits of the selected account
    /// through flat properties for binding.
    /// </summary>
    public class AccountsViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<Account> _Accounts = new ObservableCollection<Account>();
        private Account _SelectedAccount;


        /// <summary>
        /// Loads accounts at once, so the list is filled before any binding reads it.
        /// </summary>
        public AccountsViewModel()
        {
            Load();
        }

        /// <summary>
        /// Rebuilds the collection from the store's XML elements; a null list leaves it empty.
        /// SelectedAccount is not reset here, so it may refer to an object no longer in the
        /// collection.
        /// </summary>
        public void Load()
        {
            _Accounts.Clear();

            List<XElement> accountsList = Accounts.GetAllAccounts();
            if (accountsList != null)
                accountsList.ForEach(account => _Accounts.Add(Accounts.CreateAccountFromXML(account)));
            RaisePropertyChanged("AccountItems");
            RaisePropertyChanged("SelectedAccount");

        }

        public ObservableCollection<Account> AccountItems
        {
            get
            {
                return _Accounts;
            }
        }

        public Account SelectedAccount
        {
            get
            {
                return _SelectedAccount;

            }
            set
            {

                // The field is always updated, but change notifications fire only when the new
                // value is found in _Accounts. Setting null therefore raises nothing, which is why
                // DeleteAccount raises the same names itself.
                if (_SelectedAccount != value)
                {
                    _SelectedAccount = value;
                    Account acct = _Accounts.IndexOf(value) >= 0 ? _Accounts[_Accounts.IndexOf(value)] : null;
                    if (acct != null)
                    {
                        RaisePropertyChanged("SelectedAccount");
                        RaisePropertyChanged("ModalOverlayVisibility");
                        RaisePropertyChanged("AccountTypeIndex");
                        RaisePropertyChanged("AccountDescription");
                        RaisePropertyChanged("AccountUrl");
                        RaisePropertyChanged("AccountUsername");
                        RaisePropertyChanged("AccountPassword");
                        RaisePropertyChanged("AccountCategories");
                        RaisePropertyChanged("AccountCategoryIndex");
                    }
                }
            }
        }

        /// <summary>
        /// Persists a new default account before adding it and then selecting it. Because it is
        /// already in the collection when selected, the selection setter raises its notifications.
        /// </summary>
        public void AddAccount(ListBox list)
        {
            Account acct = new Account();
            Accounts.AddUpdateAccount(acct);
            _Accounts.Add(acct);
            SelectedAccount = acct;
            RaisePropertyChanged("AccountItems");
            RaisePropertyChanged("SelectedAccount");
        }

        /// <summary>
        /// Removes the account from the store and from the collection, then clears the selection.
        /// It raises every dependent name itself, because the setter stays silent for null.
        /// </summary>
        public void DeleteAccount(ListBox list)
        {
            if (SelectedAccount == null)
                return;
            Accounts.DeleteAccount(SelectedAccount);
            _Accounts.Remove(SelectedAccount);
            SelectedAccount = null;
            RaisePropertyChanged("AccountItems");
            RaisePropertyChanged("SelectedAccount");
            RaisePropertyChanged("ModalOverlayVisibility");
            RaisePropertyChanged("AccountTypeIndex");
            RaisePropertyChanged("AccountDescription");
            RaisePropertyChanged("AccountUrl");
            RaisePropertyChanged("AccountUsername");
            RaisePropertyChanged("AccountPassword");
            RaisePropertyChanged("AccountCategories");
            RaisePropertyChanged("AccountCategoryIndex");
        }

        /// <summary>
        /// The overlay is visible exactly when no account is selected.
        /// </summary>
        public Visibility ModalOverlayVisibility
        {
            get
            {
                if (SelectedAccount != null)
                {
                    return Visibility.Collapsed;

                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Exposes the account type as an int index and returns 0 when nothing is selected. The
        /// setter casts the index back to AccountType and persists the change. It raises
        /// AccountItems so list entries showing the type can refresh.
        /// </summary>
        public int AccountTypeIndex
        {
            get
            {
                return SelectedAccount == null ? 0 : (int)SelectedAccount.AType;
            }
            set
            {
                if ((int)SelectedAccount.AType != value)
                {
                    SelectedAccount.AType = (AccountType)value;
                    Accounts.AddUpdateAccount(SelectedAccount);
                    RaisePropertyChanged("AccountTypeIndex");
                    RaisePropertyChanged("AccountItems");
                }
            }
        }

        /// <summary>
        /// Without a selection the getter returns placeholder text and the setter ignores edits.
        /// Otherwise a changed value is saved to the store at once.
        /// </summary>
        public string AccountDescription
        {
            get
            {
                return SelectedAccount == null ? "Account desctription" : SelectedAccount.Description;
            }
            set
            {
                if (SelectedAccount != null && SelectedAccount.Description != value)
                {
                    SelectedAccount.Description = value;
                    Accounts.AddUpdateAccount(SelectedAccount);
                    RaisePropertyChanged("AccountDescription");
                    RaisePropertyChanged("AccountItems");
                }
            }
        }

        /// <summary>
        /// Same pattern as AccountDescription, except the getter returns an empty string when
        /// nothing is selected.
        /// </summary>
        public string AccountUrl
        {
            get
            {
                return SelectedAccount == null ? string.Empty : SelectedAccount.Url;
            }
            set
            {
                if (SelectedAccount != null && SelectedAccount.Url != value)
                {
                    SelectedAccount.Url = value;
                    Accounts.AddUpdateAccount(SelectedAccount);
                    RaisePropertyChanged("AccountUrl");
                    RaisePropertyChanged("AccountItems");
                }
            }
        }

        /// <summary>
        /// Same pattern as AccountUrl, applied to the user name.
        /// </summary>
        public string AccountUsername
        {
            get
            {
                return SelectedAccount == null ? string.Empty : SelectedAccount.UserName;
            }
            set
            {
                if (SelectedAccount != null && SelectedAccount.UserName != value)
                {
                    SelectedAccount.UserName = value;
                    Accounts.AddUpdateAccount(SelectedAccount);
                    RaisePropertyChanged("AccountUsername");
                    RaisePropertyChanged("AccountItems");
                }
            }
        }

        /// <summary>
        /// Same pattern as AccountUrl, applied to the password, which is stored and persisted as
        /// plain text in the Account object.
        /// </summary>
        public string AccountPassword
        {
            get
            {
                return SelectedAccount == null ? string.Empty : SelectedAccount.Password;
            }
            set
            {
                if (SelectedAccount != null && SelectedAccount.Password != value)
                {
                    SelectedAccount.Password = value;
                    Accounts.AddUpdateAccount(SelectedAccount);
                    RaisePropertyChanged("AccountPassword");
                    RaisePropertyChanged("AccountItems");
                }
            }
        }

    #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }

    /// <summary>
    /// Holds one account's fields and raises a change notification for each field that changes.
    /// </summary>
    public class Account : INotifyPropertyChanged
    {
        private string _Description;
        private string _Url;
        private string _UserName;
        private string _Password;
        private string _LastCategory;
        private AccountType _AType;
        private string _ID;

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }
        public string Url
        {
            get
            {
                return _Url;
            }
            set
            {
                if (_Url != value)
                {
                    _Url = value;
                    RaisePropertyChanged("Url");
                }
            }
        }
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                if (_UserName != value)
                {
                    _UserName = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (_Password != value)
                {
                    _Password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }
        public string LastCategory
        {
            get
            {
                return _LastCategory;
            }
            set
            {
                if (_LastCategory != value)
                {
                    _LastCategory = value;
                    RaisePropertyChanged("LastCategory");
                }
            }
        }

        public AccountType AType
        {
            get
            {
                return _AType;

            }
            set
            {
                if (_AType != value)
                {
                    _AType = value;
                    // Thumbnail is derived from AType, so both names are raised together.
                    RaisePropertyChanged("AType");
                    RaisePropertyChanged("Thumbnail");
                }
            }
        }

        /// <summary>
        /// The first read fetches an ID from Accounts.GetAccountID and keeps it, so the ID stays
        /// fixed unless it is set explicitly. The setter raises no notification.
        /// </summary>
        public string ID
        {
            get
            {
                if (_ID == null)
                    _ID = Accounts.GetAccountID();
                return _ID;
            }
            set
            {
                if (_ID != value)
                {
                    _ID = value;
                }
            }
        }


        /// <summary>
        /// Builds a new image on each read: the blog icon for MetaWebLog and the other icon for any
        /// other type. Any exception during loading returns null instead of throwing.
        /// </summary>
        public BitmapImage Thumbnail
        {
            get
            {
                try
                {
                    BitmapImage image = new BitmapImage();
                    if (AType == AccountType.MetaWebLog)
                        image.GetBitmapImageFromResource("Images/blog.png");
                    else
                        image.GetBitmapImageFromResource("Images/24x24/zendesk-24.png");
                    return image;
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// New accounts default to MetaWebLog with placeholder description text. The other text
        /// fields start as empty strings rather than null, so the view-model setters compare
        /// against empty text.
        /// </summary>
        public Account()
        {
            AType = AccountType.MetaWebLog;
            Description = "Account description";
            Url = UserName = Password = LastCategory = "";
            RaisePropertyChanged("Thumbnail");
        }
      

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
