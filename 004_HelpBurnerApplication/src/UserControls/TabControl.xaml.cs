/*
 * A plain user control that only loads its XAML-defined content when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication.UserControls {
    public partial class TabControl : UserControl {
        public TabControl() {
            InitializeComponent();
        }
    }
}
