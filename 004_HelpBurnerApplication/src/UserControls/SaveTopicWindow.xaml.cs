/*
 * Closes the save dialog according to the view model: Save sets DialogResult true, Cancel sets it
 * false.
 */
using System.Windows;
using System.Windows.Controls;
using HelpBurnerApplication.ViewModel;

namespace HelpBurnerApplication.UserControls
{
    public partial class SaveTopicWindow : ChildWindow
    {
        public SaveTopicWindow()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(SaveTopicWindow_Loaded);
        }

        private void SaveTopicWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Get the ViewModel
            SaveTopicViewModel ViewModel = SaveControl.DataContext as SaveTopicViewModel;
            // If SaveControl's DataContext is not a SaveTopicViewModel, no handler is attached and
            // those events cannot close the window.
            if (ViewModel != null)
            {
                ViewModel.Cancel += (s, ee) => { this.DialogResult = false; };
                ViewModel.Save += (s, ee) => { this.DialogResult = true; };
            }
        }
    }
}
