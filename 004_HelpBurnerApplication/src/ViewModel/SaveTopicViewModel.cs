/*
 * Holds what a save-topic dialog edits (topic name, chosen project, chosen category) and lists the
 * projects and their categories for it to bind to. Populate fills the project list from Library,
 * then sets ProjectIndex. Setting ProjectIndex rebuilds Categories from that project's XElement
 * and preselects the category that Populate stored. CategoryXElement and ProjectXElement turn the
 * selected indexes back into XElements. TriggerSaveEvent and TriggerCancelEvent raise events for a
 * listener to handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace HelpBurnerApplication.ViewModel
{
    public class SaveTopicViewModel : INotifyPropertyChanged
    {

        #region Fields (3) 

        /// <summary>
        /// Shown until Populate replaces it with the name the caller passes.
        /// </summary>
        private string _TopicName = "Topic Name";
        /// <summary>
        /// -1 means nothing is selected; both XElement getters then return null, as they do before
        /// Populate runs.
        /// </summary>
        private int _Project = -1;
        private int _Category = -1;
        /// <summary>
        /// The category to preselect, kept from the last Populate; each later project change also
        /// tries to match it.
        /// </summary>
        private XElement _XCategory = null;
        private ObservableCollection<ProjectListData> _Projects = new ObservableCollection<ProjectListData>();

        private ObservableCollection<CategoryListData> _Categories = new ObservableCollection<CategoryListData>();


        #endregion Fields 

        #region Constructors (1) 

        public SaveTopicViewModel()
        {
        }

        #endregion Constructors 

        #region Properties (7) 

        public ObservableCollection<CategoryListData> Categories
        {
            get { return _Categories; }
        }

        /// <summary>
        /// Maps the selected index to its element; for example CategoryIndex 2 yields
        /// Categories[2].XElem.
        /// </summary>
        public XElement CategoryXElement
        {
            get
            {
                if (CategoryIndex < 0)
                    return null;

                return Categories[CategoryIndex].XElem;
            }
        }

        public int CategoryIndex
        {
            get { return _Category; }

            set
            {
                // Only a real change notifies, so setting -1 when it is already -1 raises nothing.
                if (_Category != value)
                {
                    _Category = value;
                    RaisePropertyChanged("CategoryIndex");
                }
            }
        }

        public ObservableCollection<ProjectListData> Projects
        {
            get { return _Projects; }
        }
        public XElement ProjectXElement
        {
            get
            {
                if (ProjectIndex < 0)
                    return null;

                return Projects[ProjectIndex].XElem;
            }
        }

        public int ProjectIndex
        {
            get { return _Project; }

            set
            {
                if (_Project != value)
                {
                    _Project = value;

                    // The category list is rebuilt on every project change, so categories from the
                    // previous project never remain, nor does their selection.
                    _Categories.Clear();
                    // Reset together with the cleared list, so CategoryXElement returns null while
                    // the new list is built.
                    CategoryIndex = -1;

                    if (value >= 0)
                    {
                        XElement project = Projects[value].XElem;
                        // A null result leaves the list empty and CategoryIndex at -1.
                        ObservableCollection<CategoryListData> data = Library.GetProjectsCategoriesData(project);
                        if (data != null)
                        {
                            List<CategoryListData> cats = new List<CategoryListData>(data);
                            cats.ForEach(x => _Categories.Add(x));

                            // XElement does not overload ==, so this matches only the very same
                            // element instance, not an equal copy; no match gives -1.
                            CategoryIndex = cats.FindIndex(x => x.XElem == _XCategory);

                            // Falls back to the first category when no category was given or it is
                            // not in this project; a project without categories keeps -1.
                            if ((_XCategory == null || CategoryIndex < 0) && cats.Count > 0)
                                CategoryIndex = 0;
                        }
                    }

                    // Raised last, once the categories and their index are settled; CategoryIndex
                    // has already sent its own notice.
                    RaisePropertyChanged("ProjectIndex");
                    RaisePropertyChanged("Categories");
                }
            }
        }
        public string TopicName
        {
            get { return _TopicName; }

            set
            {
                if (_TopicName != value)
                {
                    _TopicName = value;
                    RaisePropertyChanged("TopicName");
                }
            }
        }

        #endregion Properties 

        #region Events (2) 

        public event EventHandler Save;

        public event EventHandler Cancel;

        #endregion Events 

        #region Methods (4) 

        // Public Methods (3) 

        public void Populate(string name, XElement project, XElement category)
        {
            TopicName = name;

            // so that the ProjectIndex set below always rebuilds the categories
            ProjectIndex = -1;
            Projects.Clear();
            List<ProjectListData> projs = new List<ProjectListData>();
            projs = Library.GetAllProjectsData();

            // With no project data, Projects stays empty and ProjectIndex stays -1.
            if (projs != null)
            {
                projs.ForEach(x => Projects.Add(x));

                // Set before ProjectIndex, because that setter reads it to choose which category
                // to select.
                _XCategory = category;
                // If project is the second entry, index 1 loads its categories and selects
                // category; a project not in the list gives -1 and an empty category list.
                ProjectIndex = projs.FindIndex(x => x.XElem == project);
            }
        }

        public void TriggerSaveEvent()
        {
            // Raised with null EventArgs; with no subscriber nothing happens.
            if (Save != null)
                Save(this, null);
        }


        public void TriggerCancelEvent()
        {
            if (Cancel != null)
                Cancel(this, null);
        }

        // Private Methods (1) 

        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Methods 

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

    }
}
