using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;

using System.Xml.Linq;
using HelpBurnerApplication.Models;
using System.Collections.ObjectModel;

namespace HelpBurnerApplication
{
    // Holds some useful functions for working/searching with/retrieving the help burner LibraryXML
    public static class Library
    {
        // Holds the name of the library XML file
        private static string sLibraryFilename = "library.xml";

        // The LibraryXML file
        private static XDocument library = Storage.LoadLibrary();

        // Saves the library XML file
        public static void SaveLibrary()
        {
            // The library is loaded once, when the class is first used. If that load gave null,
            // every function in this class returns early or returns an empty result.
            if (library == null)
                return;

            Storage.SaveLibrary(library);
        }

        // This is called when one of the functions modifies the library. This is just a catch all for things that need to happen after a change to the library
        public static void LibraryChanged()
        {
            // So far we just want to save the library after the modification is made
            SaveLibrary();
        }

        // This function will either create a new topic entry in the library or update an existing one
        //  using the project/category passed in and return the topic entry in the library
        public static XElement SetTopicProjectCategory(TopicModel model, XElement project, XElement category)
        {
            // If the topic model is null then there is nothing to add
            if (model == null)
                return null;

            // Create a new library topic entry for this topic
            XElement Topic = CreateLibraryXMLForTopic(model);
            // if the new topic is null then something went wrong and return null
            if (Topic == null)
                return null;

            // Get the topic library topic if there is one in the library already and remove it if it exists
            XElement XTopic = TopicAlreadyExists(model.ID);
            // Any existing entry with this ID is removed first so the topic appears only once in
            // the library. The replacement is built from the model, and keeps the entry's Draft
            // flag, which exists only in the library.
            if (XTopic != null)
            {
                Topic.Add(XTopic.Attribute("Draft"));
                XTopic.Remove();
            }

            // See if a project was supplied first
            if (project != null)
            {
                // If the category was supplied then add the topic under the category
                if (category != null)
                    category.Add(Topic);
                else
                    project.Add(Topic);
            }
            else
            {
                // If there was no project supplied then add it to the unassigned project in the library by default
                XElement XProject = GetUnassignedProject();
                // Without an Unassigned project the topic is still returned but is not attached to
                // the library. Nothing here saves; the caller must call SaveLibrary or
                // LibraryChanged.
                if (XProject != null)
                {
                    // Add the Topic to the unassigned project
                    XProject.Add(Topic);
                }
            }

            // Return the new topic library entry
            return Topic;
        }

        // This function returns all the projects in the library
        public static List<XElement> GetAllProjects()
        {
            if (library == null)
                return null;

            // Descendants includes the Unassigned project. When there are no projects this returns
            // null, not an empty list.
            IEnumerable<XElement> projects = from s in library.Descendants("Project") select s;

            // Convert/return the enumerable into a List
            if (projects.Count() > 0)
                return projects.ToList();
            else
                return null;
        }

        // This function creates a new project in the XML file when given the project name
        public static XElement NewProject(string name)
        {
            // An empty name is accepted here, unlike in NewCategory, and no check is made for an
            // existing project with the same name.
            if (library == null || name == null)
                return null;

            // Create a new project element based on the name given
            XElement project = new XElement("Project", new XAttribute("Name", name));

            IEnumerable<XElement> projects = from p in library.Descendants("Projects") select p;

            // Without a Projects element the new project is never attached and null is returned.
            // No save is made in either case.
            if (projects.Any())
            {
                // Add the new project node to the projects element
                projects.First().Add(project);

                return project;
            }

            return null;
        }

        // This function creates a new category in the XML file when given the category name and the project
        public static XElement NewCategory(string name, XElement project)
        {
            // Names are not checked for duplicates within the project, and the new category is not
            // saved here.
            if (name == null || name.Length <= 0 || project == null)
                return null;

            // Create a new element based on the name given
            XElement category = new XElement("Category", new XAttribute("Name", name));

            // Add the new project node to the projects element
            project.Add(category);

            return category;
        }

        // This function creates a library topic entry populate with the data from the TopicModel
        public static XElement CreateLibraryXMLForTopic(TopicModel model)
        {
            if (model == null)
                return null;

            //
            // Create Tag Section
            //
            XElement tags = new XElement("Tags");
            foreach (string t in model.Tags())
            {
                tags.Add(new XElement("Tag", t));
            }

            //
            // Create Related Topics Section
            //
            XElement relatedTopics = new XElement("RelatedTopics");
            foreach (string r in model.Related())
            {
                relatedTopics.Add(new XElement("RelatedTopic", new XAttribute("ID", r)));
            }

            // BlogID and BlogPostID are written as empty strings when null, so every topic created
            // here has both attributes. A topic new to the library is created and modified now and
            // gets no open or publish date.
            String now = DateTime.Now.ToString();
            return new XElement("Topic", 
                new XAttribute("Name", model.Title), 
                new XAttribute("ID", model.ID), 
                new XAttribute("CreatedDate", model.CreatedDate == DateTime.MinValue ? now : model.CreatedDate.ToString()), 
                model.OpenDate == DateTime.MinValue ? null : new XAttribute("OpenDate", model.OpenDate.ToString()),
                new XAttribute("ModifiedDate", model.ModifiedDate == DateTime.MinValue ? now : model.ModifiedDate.ToString()),
                model.PublishDate == DateTime.MinValue ? null : new XAttribute("PublishDate", model.PublishDate.ToString()),
                new XAttribute("BlogID", (model.BlogID != null ? model.BlogID : "")),
                new XAttribute("BlogPostID", (model.BlogPostID != null ? model.BlogPostID : "")),
                tags, 
                relatedTopics);
        }

        // Used for the project page. Gets all projects and the number of topics in each as a list of Data
        public static List<ProjectListData> GetAllProjectsData()
        {
            // An empty list is returned instead of null so that BuildTreeView can call ForEach on
            // the result without checking it.
            List<ProjectListData> allProjects = new List<ProjectListData>();

            if (library == null)
                return allProjects;

            List<XElement> projects = GetAllProjects();
            if (projects == null)
                return allProjects;

            foreach (XElement project in projects)
            {
                try
                {
                    // The comparison ignores case, so a project named "UNASSIGNED" is also hidden.
                    // A project with no Name attribute throws here, and the empty catch skips that
                    // project.
                    if (project.Attribute("Name").Value.ToLower() != "unassigned")
                    {
                        // Descendants also counts topics inside the project's categories, so
                        // TopicCount is the total for the whole project.
                        List<XElement> topics = GetProjectTopics(project);
                        allProjects.Add(new ProjectListData()
                        {
                            Title = project.Attribute("Name").Value,
                            TopicCount = (topics != null ? topics.Count : 0),
                            XElem = project
                        });
                    }
                }
                catch { }
            }

            return allProjects;
        }

        // This function returns all the topics in the library
        public static List<XElement> GetAllTopics()
        {
            if (library == null)
                return null;

            IEnumerable<XElement> topics = from t in library.Descendants("Topic") select t;

            // Convert/return the enumerable into a List
            if (topics.Count() > 0)
                return topics.ToList();
            else
                return null;
        }

        // This function returns all categories
        public static List<XElement> GetProjectCategories(XElement project)
        {
            if (project == null)
                return null;

            // Categories at any depth are returned, not only direct children.
            IEnumerable<XElement> categories = from c in project.Descendants("Category") select c;

            // Convert/return the enumerable into a List
            if (categories.Count() > 0)
                return categories.ToList();
            else
                return null;
        }

        // This function returns all subtopics in a given category
        public static List<XElement> GetCategoriesTopics(XElement category)
        {
            if (category == null)
                return null;

            IEnumerable<XElement> topics = from t in category.Descendants("Topic") select t;

            // Convert/return the enumerable into a List
            if (topics.Count() > 0)
                return topics.ToList();
            else
                return null;
        }

        // Renames a category
        public static void RenameCategory(string name, XElement category)
        {
            if (name == null || name.Length <= 0 || category == null)
                return;

            // Change the name of the category
            if (category.Attribute("Name") != null)
            {
                // A save happens only when the Name attribute already exists; otherwise the call
                // does nothing.
                category.Attribute("Name").Value = name;
                LibraryChanged();
            }
        }

        // This function gets all the subtopics of the passed element and returns them as a list of data
        public static ObservableCollection<TopicListData> GetSubTopicsData(XElement element)
        {
            // If the library Xml isn't valid just return null
            if (library == null)
                return null;

            try
            {
                ObservableCollection<TopicListData> topicsData = new ObservableCollection<TopicListData>();
                // A null element throws here, and the catch turns that into a null result. A
                // failure on any single topic, such as an unparsable date, also makes the whole
                // result null.
                IEnumerable<XElement> topics = from t in element.Descendants("Topic") select t;
                foreach (XElement topic in topics)
                {
                    TopicListData topicData = new TopicListData();

                    // Create topic data from the topic xml
                    topicData = CreateTopicListDataFromTopicXML(topic);

                    topicsData.Add(topicData);
                }
                return topicsData;
            }
            catch
            {
                return null;
            }
        }

        // This function will create a tree nodes in tree format using all the projects, categories, and topics in the library
        public static ObservableCollection<LibraryTreeNode> BuildTreeView()
        {
            // If the library Xml isn't valid just return null
            if (library == null)
                return null;

            // Create a new tree from Library XML
            ObservableCollection<LibraryTreeNode> tree = new ObservableCollection<LibraryTreeNode>();

            // Create new tree from projects

            // Get all the projects from the library
            GetAllProjectsData().ForEach(project => 
                {
                    // Create a new tree node for the project
                    LibraryTreeNode projectNode = new LibraryTreeNode();

                    projectNode.Name = project.Title;
                    projectNode.XElem = project.XElem;
                    // Levels are 0 for projects, 1 for categories and 2 for topics.
                    projectNode.Level = 0;

                    // Get sub (categories/topics) of each project
                    ObservableCollection<CategoryListData> projectsCategories = GetProjectsCategoriesData(project.XElem);

                    // If there are no categories then this part is finished and skip the rest
                    if (projectsCategories == null)
                    {
                        tree.Add(projectNode);
                        return;
                    }

                    // Only topics inside categories become nodes. Topics placed directly under a
                    // project do not appear in the tree, and the Unassigned project is never
                    // included because GetAllProjectsData leaves it out.
                    projectsCategories.ToList().ForEach(category => 
                    {
                        // Create new node for project's category
                        LibraryTreeNode projectsCategoryNode = new LibraryTreeNode();

                        // Populate the node
                        projectsCategoryNode.Name = category.Title;
                        projectsCategoryNode.XElem = category.XElem;
                        projectsCategoryNode.Level = 1;

                        //
                        // Get the subtopics of each category
                        //

                        // If no sub topics then skip the rest
                        if (category.Topics == null)
                        {
                            // Topics is null when GetSubTopicsData failed, so the category is
                            // shown without children.
                            projectNode.Children.Add(projectsCategoryNode);
                            return;
                        }

                        // For each sub topic create a node for it
                        category.Topics.ToList().ForEach(topic => 
                        {
                            LibraryTreeNode subTopicNode = new LibraryTreeNode();

                            // Populate node
                            subTopicNode.Name = topic.Title;
                            subTopicNode.XElem = topic.XElem;
                            subTopicNode.Level = 2;

                            // Add the sub topic node to the category node as child
                            projectsCategoryNode.Children.Add(subTopicNode);
                        });

                        // Add the project's category node (with it's topic nodes) to the project node as child
                        projectNode.Children.Add(projectsCategoryNode);
                    });

                    // Add the project node (with all categories and topics) to the tree as a base node
                    tree.Add(projectNode);
                });

            return tree;
        }

        // This function returns all the sub (categories and topics) of a project
        public static ObservableCollection<CategoryListData> GetProjectsCategoriesData(XElement project)
        {
            // Return null if the library/project wasn't passed
            if (library == null || project == null)
                return null;

            ObservableCollection<CategoryListData> categoriesData = new ObservableCollection<CategoryListData>();
            // When the project has no categories the result is an empty collection, not null.
            List<XElement> categories = GetProjectCategories(project);
            if (categories != null)
            {
                foreach (XElement category in categories)
                {
                    // Topics in nested categories are counted under every enclosing category as
                    // well.
                    ObservableCollection<TopicListData> categorysTopics = GetSubTopicsData(category);
                    categoriesData.Add(new CategoryListData()
                    {
                        Title = category.Attribute("Name").Value,
                        Topics = categorysTopics,
                        TopicCount = (categorysTopics != null ? categorysTopics.Count : 0),
                        XElem = category
                    });
                }
            }
            return categoriesData;
        }

        // This function returns the topics of a given project
        public static List<XElement> GetProjectTopics(XElement project)
        {
            if (project == null)
                return null;

            IEnumerable<XElement> topics = from t in project.Descendants("Topic") select t;

            // Convert/return the enumerable into a List
            if (topics.Count() > 0)
                return topics.ToList();
            else
                return null;
        }

        // This function returns an element of XML topic from the Library
        public static XElement GetTopic(string id)
        {
            // Return nothing if there's no library, or ID passed in is not valid
            if (library == null || string.IsNullOrEmpty(id))
                return null;

            // If several topics share an ID, the first one in document order is returned.
            IEnumerable<XElement> topic = from t in library.Descendants("Topic") 
                                          where t.Attribute("ID") != null && t.Attribute("ID").Value == id 
                                          select t;

            // Return the topic is there is a topic with this id
            if (topic.Count() > 0)
                return topic.First();
            else
                return null;
        }
      
        // This function gets the recently opened topics
        public static List<XElement> GetRecentTopics(int count)
        {
            // A count of 0 or less gives an empty list, not null. For example, a count of 5 with 3
            // opened topics returns those 3.
            if (library == null)
                return null;

            // Get the topics that have been opened, most recently opened first
            var query = from t in library.Descendants("Topic")
                        where t.Attribute("OpenDate") != null
                        orderby DateTime.Parse(t.Attribute("OpenDate").Value) descending
                        select t;

            // Convert/return the enumerable into a List
            if (query.Count() > 0)
                return query.Take(count).ToList();
            else
                return null;
        }

        // This function returns the unassigned project from the library
        public static XElement GetUnassignedProject()
        {
            // Return nothing if there's no library
            if (library == null)
                return null;

            // Unlike GetAllProjectsData, this match is case-sensitive. A project with no Name
            // attribute throws here.
            var unassignedProject = library.Descendants("Project").Where(project => project.Attribute("Name").Value == "Unassigned");
            if (unassignedProject.Any())
                return unassignedProject.First();
            else
                return null;
        }

        // This function takes a topic element from the library XML and returns the project where this topic belongs
        //      It only returns the first one. Topics *shouldn't* be allowed in the library twice
        public static XElement GetTopicProject(XElement topic)
        {
            // Return nothing if there's no library, or if topic is null
            if (library == null || topic == null)
                return null;

            // Find the first Elements ancestors with the name of "Project"
            IEnumerable<XElement> project = topic.Ancestors("Project");
            // Ancestors lists the nearest ancestor first. A topic in the Unassigned project
            // reports no project, the same as a topic outside any project.
            if (project.Any() && project.First().Attribute("Name").Value != "Unassigned")
                return project.First();
            else
                return null;
        }

        // This fucntion takes a topic element from the library XML and returns the category where this topic belongs
        //      It only returns the first one. Topics *shouldn't* be allowed in the library twice
        public static XElement GetTopicCategory(XElement topic)
        {
            // Return nothing if there's no library, or if topic is null
            if (library == null || topic == null)
                return null;

            // The nearest enclosing category is returned, so a topic in a nested category gets the
            // inner one.
            IEnumerable<XElement> category = topic.Ancestors("Category");
            if (category.Any())
                return category.First();
            else
                return null;
        }

        // checks if a topic already exists in the library, returns the topic if it does
        public static XElement TopicAlreadyExists(string id)
        {
            if (library == null)
                return null;

            // With a null id nothing matches, because an attribute's Value is never null. Unlike
            // GetTopic, an empty id can match a topic whose ID is empty.
            IEnumerable<XElement> topic = from xtopic in library.Descendants("Topic") where xtopic.Attribute("ID") != null && xtopic.Attribute("ID").Value == id select xtopic;
            if (topic.Any())
                return topic.First();
            else
                return null;
        }

        // This function updates the topic in the library with the ID of it's counterpart on the blog
        public static void UpdateTopicBlogPostID(XElement topic, string blogID, string newBlogPostID)
        {
            // Do nothing if there's no library, or if topic is null
            if (library == null || topic == null || blogID == null || newBlogPostID == null)
                return;

            // If the BlogID and postID exist already delete them
            if (topic.Attribute("BlogID") != null)
                topic.Attribute("BlogID").Remove();
            // Both attributes are removed and added again rather than overwritten, so they end up
            // last in the attribute list.
            if (topic.Attribute("BlogPostID") != null)
                topic.Attribute("BlogPostID").Remove();

            XAttribute newBlogIDAttribute = new XAttribute("BlogID", blogID);
            XAttribute newBlogPostAttribute = new XAttribute("BlogPostID", newBlogPostID);

            // Add the new blog IDs
            topic.Add(newBlogIDAttribute);
            topic.Add(newBlogPostAttribute);

            // Do any after library changed stuffs
            LibraryChanged();
        }

        // This function updates the dates on the topic
        public static void UpdateTopicDate(XElement topic, string tag)
        {
            // Do nothing there's no library, or if the topic in null
            if (library == null || topic == null || tag == null)
                return;

            // The date is overwritten or added, and the library is saved either way.
            if (topic.Attribute(tag) != null)
                topic.Attribute(tag).Value = DateTime.Now.ToString();
            else
            {
                // DateTime.Now.ToString uses the current culture, and GetTopicDate and the list
                // data parse it back with DateTime.Parse under the current culture.
                XAttribute attr = new XAttribute(tag, DateTime.Now.ToString());
                topic.Add(attr);
            }
            LibraryChanged();
        }
        // This function updates the open date on the topic
        public static void UpdateTopicOpenDate(XElement topic)
        {
            UpdateTopicDate(topic, "OpenDate");
        }
        // This function updates the modified date on the topic
        public static void UpdateTopicModifiedDate(XElement topic)
        {
            UpdateTopicDate(topic, "ModifiedDate");
        }
        // This function updates the published date on the topic
        public static void UpdateTopicPublishedDate(XElement topic)
        {
            UpdateTopicDate(topic, "PublishDate");
        }
        // This function gets the requested date
        public static DateTime GetTopicDate(XElement topic, string tag)
        {
            // Do nothing there's no library, or if the topic in null
            if (library == null || topic == null || tag == null)
                return DateTime.MinValue;

            // A missing attribute gives DateTime.MinValue, but a value that cannot be parsed
            // throws.
            if (topic.Attribute(tag) != null)
                return DateTime.Parse(topic.Attribute(tag).Value);
            else
                return DateTime.MinValue;
        }

        // This function takes a topic element and goes and finds all of the related topics
        public static List<XElement> GetRelatedTopics(XElement topic)
        {
            if (topic == null)
                return null;

            var relatedTopics = from t in topic.Descendants("RelatedTopic") select t;
            if (relatedTopics.Any())
                return relatedTopics.ToList();
            else
                return null;
        }

        // This function takes a topic element and goes and finds all of the related topics and adds a new one to the list
        public static void AddRelatedTopic(XElement topic, XElement topicToAdd)
        {
            if (topic == null || topicToAdd == null)
                return;

            //
            // First we confirm that there's a related topic tag, otherwise add one
            //

            var relatedElem = from t in topic.Descendants("RelatedTopics") select t;
            // Any RelatedTopics element at any depth counts. After one is added, the query is run
            // again so the new element can be found.
            if (!relatedElem.Any())
            {
                topic.Add(new XElement("RelatedTopics"));
                relatedElem = from t in topic.Descendants("RelatedTopics") select t;
            }

            if (relatedElem.Any())
            {
                // A topic with no ID attribute adds nothing. An ID already in the list is added
                // again, so duplicates are possible.
                string idToAdd = (topicToAdd.Attribute("ID") != null ? topicToAdd.Attribute("ID").Value : null);
                if (idToAdd != null)
                {
                    var newRelatedElem = new XElement("RelatedTopic", new XAttribute("ID", idToAdd));
                    relatedElem.First().Add(newRelatedElem);

                    LibraryChanged();
                }
            }
        }

        // This function takes a topic element and goes and finds all of the related topics and removes one specified through the ID
        public static void RemoveRelatedTopic(XElement topic, string IdToRemove)
        {
            if (topic == null || IdToRemove == null)
                return;

            //
            // Confirm that there is such a element with this ID
            //
            var relatedToRemove = from t in topic.Descendants("RelatedTopic") where t.Attribute("ID").Value == IdToRemove select t;
            if (relatedToRemove.Any())
            {
                // Every RelatedTopic with this ID is removed, including duplicates. The matches
                // are collected before removal, so changing the tree while querying it is not a
                // problem.
                relatedToRemove.Remove();

                LibraryChanged();
            }
        }
        
        // This function returns if a topic is allow to be passed on to blogger or not
        public static bool IsTopicDraft(XElement topic)
        {
            // The presence of the attribute alone marks a draft, whatever its value. TopicDraft
            // deletes the attribute instead of storing "False".
            if (topic != null && topic.Attribute("Draft") != null)
                return true;
            else
                return false;
        }

        // This function marks a topic as save as draft (or not) using an attribute in the library XML
        public static void TopicDraft(XElement topic, bool isDraft)
        {
            if (library == null || topic == null)
                return;

            // If isDraft is false that mean the actual attribute should be deleted
            if (isDraft == false)
            {
                if (topic.Attribute("Draft") != null)
                    topic.Attributes("Draft").Remove();
            }
            else
            {
                // If the attribute doesn't exist then still create it
                if (topic.Attribute("Draft") != null)
                    topic.Attribute("Draft").Value = isDraft.ToString();
                else
                {
                    XAttribute newVal = new XAttribute("Draft", isDraft.ToString());
                    topic.Add(newVal);
                }
            }

            // The library is saved even when nothing changed, for example when clearing a draft
            // flag that was not set.
            LibraryChanged();
        }

        // This function takes a topic xml element and returns a new topic list data with all its
        //      populated values from the xml
        public static TopicListData CreateTopicListDataFromTopicXML(XElement topic)
        {
            // return null if the topic passed in is null
            if (topic == null)
                return null;

            // Create a useful string from the tags
            string tags = "Tags: ";

            // For tags "a" and "b" this gives "Tags: a,b". With no tags it stays "Tags: ".
            tags += string.Join(",",
                from tag in topic.Descendants("Tag")
                where tag.Value != null
                select tag.Value
                );

            // Create the topicListData
            TopicListData topicData = new TopicListData()
            {
                PublishDate = (topic.Attribute("PublishDate") != null ? DateTime.Parse(topic.Attribute("PublishDate").Value).ToString("MMMM d, yyyy") : ""),
                CreatedDate = (topic.Attribute("CreatedDate") != null ? DateTime.Parse(topic.Attribute("CreatedDate").Value).ToString("MMMM d, yyyy") : ""),
                ModifiedDate = (topic.Attribute("ModifiedDate") != null ? DateTime.Parse(topic.Attribute("ModifiedDate").Value).ToString("MMMM d, yyyy") : ""),
                OpenDate = (topic.Attribute("OpenDate") != null ? DateTime.Parse(topic.Attribute("OpenDate").Value).ToString("d MMM yyyy") : "not opened"),
                Title = topic.Attribute("Name").Value,
                Tags = tags,
                Categories = (GetTopicCategory(topic) != null ? (string)GetTopicCategory(topic).Attribute("Name") : ""),
                ID = topic.Attribute("ID").Value,
                XElem = topic
            };

            // Set the topics colorings
            string borderColor = "#FFABABAB";
            // Colours are #AARRGGBB strings, and the leading FF makes them fully opaque. Grey is
            // used for topics that are neither published nor drafts.
            string topColor = "#FFF0F0F0";
            string bottomColor = "#FFC6C6C6";

            // PublishDate is empty only when the attribute is missing. Green marks a published
            // topic.
            if (topicData.PublishDate != "")
            {
                borderColor = "#FF8EB632";
                topColor = "#FFC7E6A0";
                bottomColor = "#FF9DDF4A";
            }
            // This check comes after the published check, so a draft that also has a PublishDate
            // is shown in red.
            if (topic.Attribute("Draft") != null)
            {
                borderColor = "#FF75000F";
                topColor = "#FFCE9094";
                bottomColor = "#FFCC0D00";
            }
            topicData.GradientBorder = new SolidColorBrush().FromString(borderColor);
            // The top and bottom values are colours rather than brushes, while the border is a
            // brush.
            topicData.GradientTop = new SolidColorBrush().FromString(topColor).Color;
            topicData.GradientBottom = new SolidColorBrush().FromString(bottomColor).Color;

            return topicData;
        }
    }
}
