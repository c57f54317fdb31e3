/*
 * Code-behind for another WPF user control whose content is defined only in its XAML markup.
 */
namespace HelpBurnerApplication.UserControls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class HelpPopupcontrol : UserControl {

        public HelpPopupcontrol() {
            // Loads the markup's element tree; code that touches named elements must run after
            // this.
            InitializeComponent();
        }
    }
}
