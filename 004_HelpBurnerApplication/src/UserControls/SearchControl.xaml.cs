using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HelpBurnerApplication.ViewModel;

namespace HelpBurnerApplication.UserControls
{
    /// <summary>
    /// The search box and its result list over a SearchViewModel. Choosing a result raises
    /// OpenTopic with the topic's XElement as sender and hides the results.
    /// </summary>
    public partial class SearchControl : UserControl
    {
        private SearchViewModel model = new SearchViewModel();

        public event EventHandler OpenTopic;

        public SearchControl()
        {
            InitializeComponent();

            DataContext = model;
            model.OpenTopic += (s, e) =>
            {
                model.IsCancelled = true;
                if (OpenTopic != null)
                    OpenTopic(s, e);
            };
        }

        private void SearchBox_KeyUp(object sender, KeyEventArgs e)
        {
            model.KeyPressed(e.Key);
        }

        private void SearchBox_GotFocus(object sender, RoutedEventArgs e)
        {
            model.Go();
        }
    }
}
