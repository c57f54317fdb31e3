/*
 * Code-behind for a WPF user control whose content comes wholly from its XAML markup.
 */
namespace HelpBurnerApplication.UserControls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class GettingStartedControl : UserControl {

        public GettingStartedControl() {
            // Builds the XAML-defined content; named elements stay null until this call.
            InitializeComponent();
        }
    }
}
