using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication.UserControls
{
    /// <summary>
    /// Help bubble
    /// </summary>
    public partial class HelpBubble: UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HelpBubble()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
