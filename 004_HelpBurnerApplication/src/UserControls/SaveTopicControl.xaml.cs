/*
 * Code-behind that makes a new SaveTopicViewModel its own DataContext and forwards left-button
 * releases on two borders to it. One border calls its cancel trigger and the other its save
 * trigger.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication.UserControls
{
    public partial class SaveTopicControl : UserControl
    {
        public SaveTopicControl()
        {
            InitializeComponent();
            DataContext = new ViewModel.SaveTopicViewModel();
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The cast assumes DataContext is still a SaveTopicViewModel; the null check skips the
            // call only when DataContext has been cleared.
            if (this.DataContext != null)
            {
                ((ViewModel.SaveTopicViewModel)this.DataContext).TriggerCancelEvent();
            }
        }

        private void Border_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext != null)
            {
                ((ViewModel.SaveTopicViewModel)this.DataContext).TriggerSaveEvent();
            }
        }
    }
}
