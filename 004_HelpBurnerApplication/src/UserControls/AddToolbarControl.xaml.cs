/*
 * Code-behind for a toolbar user control whose only behaviour is loading its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication.UserControls
{
    public partial class AddToolbarControl : UserControl
    {
        public AddToolbarControl()
        {
            InitializeComponent();
        }
    }
}
