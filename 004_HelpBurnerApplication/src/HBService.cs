/*
 * Plain data types for views to bind to: a library tree node whose icon depends on its level, and
 * list rows for projects, categories and topics. Each type keeps the XElement it describes, so a
 * selected row or node leads back to its XML.
 */
using System.Xml.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;

namespace HelpBurnerApplication  
{
    public class LibraryTreeNode
    {
        public string Name { get; set; }
        public XElement XElem { get; set; }

        /// <summary>
        /// A new BitmapImage is built on every read; levels 0, 1 and 2 each load their own resource
        /// image, and any other level gets an image with no source loaded.
        /// </summary>
        public BitmapImage Picture
        {
            get
            {
                BitmapImage image = new BitmapImage();

                if (Level == 0)
                    image.GetBitmapImageFromResource("Images/tree-folder-purple.png");

                if (Level == 1)
                    image.GetBitmapImageFromResource("Images/tree-folder.png");

                if (Level == 2)
                    image.GetBitmapImageFromResource("Images/tree-topic.png");

                return image;
            }}

        /// <summary>
        /// Starts as an empty collection, so Children is not null unless the setter assigns null.
        /// </summary>
        private ObservableCollection<LibraryTreeNode> childValues = new ObservableCollection<LibraryTreeNode>();

        public int Level { get; set; }

        public ObservableCollection<LibraryTreeNode> Children
        {
            get
            {
                return childValues;
            }
            set
            {
                childValues = value;
            }
        }
    }

    public class ProjectListData
    {
        public string Title { get; set; }
        public int TopicCount { get; set; }
        public FontWeight Weight { get; set; }
        public XElement XElem { get; set; }    

        /// <summary>
        /// Rows start at normal weight; callers may change Weight to set a row apart.
        /// </summary>
        public ProjectListData()
        {
            Weight = FontWeights.Normal;

        }
    }

    public class CategoryListData
    {
        public string Title { get; set; }
        public int TopicCount { get; set; }
        public ObservableCollection<TopicListData> Topics { get; set; }
        public XElement XElem { get; set; }

        public CategoryListData()
        {
        }
    }

    public class TopicListData
    {        
        public string PublishDate { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public string OpenDate { get; set; }
        public string Title { get; set; }
        public string Tags { get; set; }
        public string Categories { get; set; }
        public string ID { get; set; }
        public XElement XElem { get; set; }
        public SolidColorBrush GradientBorder { get; set; }
        public Color GradientTop { get; set; }
        public Color GradientBottom { get; set; }

        public TopicListData()
        {
        }
    }
}
