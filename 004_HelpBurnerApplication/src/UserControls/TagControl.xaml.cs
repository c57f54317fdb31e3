using System.Windows;
using System.Windows.Controls;

namespace HelpBurnerApplication.UserControls
{
    /// <summary>
    /// One tag of a TagEditor: its text and the tagRemove button that TagEditor listens to.
    /// </summary>
    public partial class TagControl : UserControl
    {
        public TagControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tag's text, shown as its caption.
        /// </summary>
        public new string Tag
        {
            get { return (string)base.Tag; }
            set
            {
                base.Tag = value;
                caption.Text = value;
            }
        }
    }
}
