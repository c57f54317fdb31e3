/*
 * Backs the publish options: the chosen indices and flags live in one PublishSettings object and
 * are exposed as change-notifying properties that cast list indices to the ExportType and
 * ExportFormat enums. Changing the format or the publish target rebuilds the template list, the
 * account list or both. Picking an account points the WordPress exporter at it and fetches its
 * categories through success and failure callbacks. Load runs from the constructor to restore five
 * options from isolated storage, and Save writes them back.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using HelpBurnerApplication.Publishing;
using HelpBurnerApplication.Publishing.Wordpress;

namespace HelpBurnerApplication.ViewModel {
    public class PublishViewModel : INotifyPropertyChanged {
        private bool isBlogError;
        private bool isLoadingCategories;
 
        /// <summary>
        /// The single store for all selections; the properties read and write its fields directly,
        /// and Settings hands out this same instance.
        /// </summary>
        private PublishSettings _settings = new PublishSettings();

        private ObservableCollection<Template> _Templates = new ObservableCollection<Template>();
        /// <summary>
        /// Its endpoint and credentials are replaced each time AccountsIndex changes to a valid
        /// entry; LoadBlogCategories queries it.
        /// </summary>
        private WordpressExport wordpress = new WordpressExport();
        private ObservableCollection<Account> _Accounts = new ObservableCollection<Account>();
        private CategoryInfo _CategoryItem = new CategoryInfo();
        private ObservableCollection<CategoryInfo> _Categories = new ObservableCollection<CategoryInfo>();
        
        public PublishViewModel() {
            Load();
        }

        /// <summary>
        /// Values are assigned through the public setters, so a restored index also reloads its
        /// lists, but only when it differs from what _settings already holds. Missing keys give
        /// format 0, no drafts, cover and contents on. Any exception, such as a failed cast of a
        /// stored value, is swallowed and keeps the values set before it.
        /// </summary>
        public void Load() {
            try {
                if (IsolatedStorageSettings.ApplicationSettings != null) {
                    // This runs with the format already in _settings, before the stored
                    // FormatIndex is applied.
                    LoadAccounts();
                    WhatToPublishIndex = IsolatedStorageSettings.ApplicationSettings.Contains("WhatToPublishIndex") ? (int)IsolatedStorageSettings.ApplicationSettings["WhatToPublishIndex"] : 0;
                    FormatIndex = IsolatedStorageSettings.ApplicationSettings.Contains("FormatIndex") ? (int)IsolatedStorageSettings.ApplicationSettings["FormatIndex"] : 0;
                    Drafts = IsolatedStorageSettings.ApplicationSettings.Contains("Drafts") ? (bool)IsolatedStorageSettings.ApplicationSettings["Drafts"] : false;
                    Cover = IsolatedStorageSettings.ApplicationSettings.Contains("Cover") ? (bool)IsolatedStorageSettings.ApplicationSettings["Cover"] : true;
                    Contents = IsolatedStorageSettings.ApplicationSettings.Contains("Contents") ? (bool)IsolatedStorageSettings.ApplicationSettings["Contents"] : true;
                }
            } catch {
            }
        }

        /// <summary>
        /// Only these five options persist; template, account and category selections are rebuilt
        /// by the loaders. Storage errors are ignored.
        /// </summary>
        public void Save() {
            try {
                IsolatedStorageSettings.ApplicationSettings["WhatToPublishIndex"] = WhatToPublishIndex;
                IsolatedStorageSettings.ApplicationSettings["FormatIndex"] = FormatIndex;
                IsolatedStorageSettings.ApplicationSettings["Drafts"] = Drafts;
                IsolatedStorageSettings.ApplicationSettings["Cover"] = Cover;
                IsolatedStorageSettings.ApplicationSettings["Contents"] = Contents;
                IsolatedStorageSettings.ApplicationSettings.Save();
            } catch {
            }
        }

        public PublishSettings Settings {
            get { return _settings; }
        }

        public int WhatToPublishIndex {
            get { return (int)_settings._WhatToPublishIndex; }
            set {
                if ((int)_settings._WhatToPublishIndex != value) {
                    // The index is cast straight to ExportType, so list order must match the enum.
                    // Index 1 is the project export, which needs project.html templates and shows
                    // the drafts option.
                    _settings._WhatToPublishIndex = (ExportType)value;
                    LoadTemplates();
                    RaisePropertyChanged("WhatToPublishIndex");
                    RaisePropertyChanged("DraftsVisible");
                }
            }
        }
        
        public Visibility DraftsVisible {
            get { return WhatToPublishIndex == 1 ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool Drafts {
            get { return _settings._Drafts; }
            set {
                if (_settings._Drafts != value) {
                    _settings._Drafts = value;
                    RaisePropertyChanged("Drafts");
                }
            }
        }
        
        public int FormatIndex {
            get { return (int)_settings._FormatIndex; }
            set {
                if ((int)_settings._FormatIndex != value) {
                    _settings._FormatIndex = (ExportFormat)value;
                    
                    // Each loader ignores formats it does not serve. Index 0 is PDF, 1 HTML, 2 a
                    // blog account and higher a ZenDesk account, going by the labels below.
                    LoadAccounts();
                    LoadTemplates();

                    RaisePropertyChanged("FormatIndex");
                    RaisePropertyChanged("AccountVisible");
                    RaisePropertyChanged("AccountLabel");
                    RaisePropertyChanged("TemplateVisible");
                    RaisePropertyChanged("TemplateLabel");
                    RaisePropertyChanged("OptionsVisible");
                }
            }
        }

        /// <summary>
        /// Formats above 1 keep their existing list. For HTML, a subfolder of
        /// Documents\HelpBurner\Templates\HTML counts only if it holds project.html for a project
        /// export, or topic.html otherwise. PDF gets one built-in entry with a null path.
        /// </summary>
        void LoadTemplates() {
            if (FormatIndex > 1) return;
            
            //clear
            _Templates.Clear();
            // The reset goes to the field, not the property, so the following TemplatesIndex = 0
            // is always a change and its setter copies the new path. If no HTML folder qualifies,
            // the index stays -1.
            _settings._TemplatesIndex = -1;

            if (FormatIndex == 1) {
                //HTML
                var standardTemplates = Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                var root = Path.Combine(standardTemplates, "HelpBurner", "Templates", "HTML");
                var filteredFolders = (Directory.Exists(root) ? Directory.EnumerateDirectories(root, "*") : Enumerable.Empty<string>()).Where(folder => {
                    // EnumerateDirectories yields full paths, so Combine returns folder unchanged.
                    var path = Path.Combine(root, folder);
                    if (WhatToPublishIndex == 1) // Project
                        return (Directory.Exists(path) && File.Exists(Path.Combine(path, "project.html")));
                    else
                        return (Directory.Exists(path) && File.Exists(Path.Combine(path, "topic.html")));
                }).ToList();
                
                // A folder ...\HTML\Blue holding topic.html becomes an entry named Blue whose Path
                // is the full folder path.
                filteredFolders.ForEach(t => _Templates.Add(new Template { Path = t, Name = Path.GetFileName(t) }));

                //select first
                if (_Templates.Count > 0) TemplatesIndex = 0;
            } else if (FormatIndex == 0) {
                _Templates.Add(new Template { Path = null, Name = "Standard PDF" } );
                TemplatesIndex = 0;
            }

            RaisePropertyChanged("Templates");
            RaisePropertyChanged("TemplatesIndex");
        }

        public Visibility TemplateVisible {
            get { return FormatIndex <= 1 ? Visibility.Visible : Visibility.Collapsed; }
        }
        
        public String TemplateLabel {
            get { return FormatIndex == 1 ? "HTML template" : "PDF template"; }
        }

        public int TemplatesIndex {
            get { return _settings._TemplatesIndex; }
            set {
                if (_settings._TemplatesIndex != value) {
                    _settings._TemplatesIndex = value;
                    // Out-of-range values, such as the -1 reset, change the index but leave
                    // TemplatePath as it was.
                    if (value >= 0 && value < Templates.Count)
                        _settings.TemplatePath = Templates[value].Path;
                    
                    RaisePropertyChanged("TemplatesIndex");
                }
            }
        }

        public ObservableCollection<Template> Templates {
            get { return _Templates; }
        }

        public Visibility OptionsVisible {
            get { return FormatIndex == 0 ? Visibility.Visible : Visibility.Collapsed; }
        }
        
        public bool Cover {
            get { return _settings._Cover; }
            set {
                if (_settings._Cover != value) {
                    _settings._Cover = value;
                    RaisePropertyChanged("Cover");
                }
            }
        }
        
        public bool Contents {
            get { return _settings._Contents; }
            set {
                if (_settings._Contents != value) {
                    _settings._Contents = value;
                    RaisePropertyChanged("Contents");
                }
            }
        }

        /// <summary>
        /// Formats 2 and up publish to an account, so the account picker shows here while
        /// TemplateVisible hides the template picker.
        /// </summary>
        public Visibility AccountVisible{
            get { return FormatIndex > 1 ? Visibility.Visible : Visibility.Collapsed; }
        }

        public String AccountLabel {
            get { return FormatIndex == 2 ? "Blog account" : "ZenDesk account"; }
        }

        /// <summary>
        /// Does nothing for PDF and HTML. Otherwise it converts each stored entry with
        /// CreateAccountFromXML and selects the first one. The setter acts only on a change, so the
        /// endpoint and category reload run only if the index was not already 0. A null result
        /// leaves the list empty with no notification.
        /// </summary>
        public void LoadAccounts() {
            if (FormatIndex < 2) return;
            //clear
            _Accounts.Clear();

            var allAccounts = Accounts.GetAllAccounts();
            if (allAccounts != null) {
                allAccounts.ForEach(account => _Accounts.Add(Accounts.CreateAccountFromXML(account)));
                AccountsIndex = 0;

                RaisePropertyChanged("XAccounts");
                RaisePropertyChanged("AccountsIndex");
            }
        }

        public int AccountsIndex {
            get { return _settings._AccountsIndex; }
            set {
                if (_settings._AccountsIndex != value) {
                    _settings._AccountsIndex = value;
                    if (value >= 0 && value < _Accounts.Count) {
                        // The XML-RPC endpoint is the account URL plus /xmlrpc.php, so site/blog
                        // gives site/blog/xmlrpc.php.
                        wordpress.XmlRpcUri = _Accounts[value].Url + "/xmlrpc.php";
                        wordpress.Username = _Accounts[value].UserName;
                        wordpress.Password = _Accounts[value].Password;
                    }
                    
                    // Categories reload on every index change. For an out-of-range index the
                    // exporter keeps the previous account's settings.
                    LoadBlogCategories();
                    RaisePropertyChanged("AccountsIndex");
                }
            }
        }

        public Account SelectedAccount {
            get {
                // Null when the index is outside the list, such as -1 or after an empty load;
                // CategoryItem and the category callback check for this.
                return _Accounts == null || AccountsIndex < 0 || AccountsIndex >= _Accounts.Count ? null : _Accounts[AccountsIndex];
            }
        }

        public ObservableCollection<Account> XAccounts {
            get { return _Accounts; }
        }
        
        /// <summary>
        /// Clears the list and shows the loading indicator before the asynchronous request. Either
        /// callback ends the loading state and re-announces the list and the selection.
        /// </summary>
        void LoadBlogCategories() {
            _Categories.Clear();
            isBlogError = false;
            isLoadingCategories = true;
            RaisePropertyChanged("BlogError");
            RaisePropertyChanged("CategoryThrobberVisible");
            wordpress.GetCategories(() => {
                // A new collection replaces the cleared one, so bindings see the new items only
                // through the XCategories notification below.
                _Categories = new ObservableCollection<CategoryInfo>(wordpress.Categories);
                
                // Selection order: the account's last used category id if set (null when nothing
                // matches), else the first category, else an empty CategoryInfo. It is assigned to
                // the field, so restoring a selection does not write the account back.
                _CategoryItem = SelectedAccount != null && SelectedAccount.LastCategory != "" ? _Categories.FirstOrDefault(cat => cat.categoryid == SelectedAccount.LastCategory) : _Categories != null && _Categories.Count > 0 ? _Categories[0] : new CategoryInfo();
                
                isLoadingCategories = false;
                RaisePropertyChanged("CategoryThrobberVisible");
                RaisePropertyChanged("XCategories");
                RaisePropertyChanged("CategoryItem");
            }, () => {
                // Unlike the success path, this goes through the setter, and the error flag makes
                // BlogError visible.
                CategoryItem = new CategoryInfo();
                isBlogError = true;
                isLoadingCategories = false;
                RaisePropertyChanged("BlogError");
                RaisePropertyChanged("CategoryThrobberVisible");
                RaisePropertyChanged("XCategories");
                RaisePropertyChanged("CategoryItem");
            });
        }

        public Visibility BlogError {
            get { return isBlogError ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility CategoryThrobberVisible {
            get { return isLoadingCategories ? Visibility.Visible : Visibility.Collapsed; }
        }

        public ObservableCollection<CategoryInfo> XCategories {
            get { return _Categories; }
        }

        public CategoryInfo CategoryItem {
            get { return _CategoryItem; }
            set {
                _CategoryItem = value;
                
                // Save last category ID used for blog
                if (_CategoryItem.categoryid != null && _CategoryItem.categoryid != "" && SelectedAccount != null && SelectedAccount.LastCategory != _CategoryItem.categoryid) {
                    // A changed, non-empty id is written into the selected account and stored, so
                    // the next category load for that account reselects it.
                    var selectedAccount = SelectedAccount;
                    selectedAccount.LastCategory = _CategoryItem.categoryid;
                    Accounts.AddUpdateAccount(selectedAccount);
                }
                RaisePropertyChanged("CategoryItem");
            }
        }

        public CategoryInfo SelectedCategory {
            get {
                return _CategoryItem;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises only when a handler is attached. Names must match the bound property names, such
        /// as XCategories and XAccounts rather than the field names.
        /// </summary>
        void RaisePropertyChanged(string propertyName) {
            if (PropertyChanged != null) 
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
