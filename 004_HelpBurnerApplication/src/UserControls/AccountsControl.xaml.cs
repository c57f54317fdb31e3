/*
 * Code-behind for an accounts editor that creates an AccountsViewModel as its data context and
 * forwards add and delete clicks to it together with the AccountList element. The login check
 * builds an export engine from the selected account's URL, user name and password, shows a
 * progress indicator, and replaces it with a status glyph in either the success or the error
 * callback passed to CanLogin.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using HelpBurnerApplication.ViewModel;
using HelpBurnerApplication.Publishing;

namespace HelpBurnerApplication.UserControls
{
    public partial class AccountsControl : UserControl
    {
        public AccountsControl() {
        InitializeComponent();
        // Each control instance gets its own view model; the handlers below recover it with an
        // as-cast and do nothing if DataContext holds something else.
        DataContext = new AccountsViewModel();
        Loaded += (s, e) => { 
        };
      }

        private void AddAccount_Click(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as AccountsViewModel;
            if (viewModel != null)
            {
                viewModel.AddAccount(AccountList);
                // UpdateLayout forces a synchronous layout pass, so the list shows the change at
                // once.
                base.UpdateLayout();
            }
        }

        private void DeleteAccount_Click(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as AccountsViewModel;
            if (viewModel != null)
            {
                viewModel.DeleteAccount(AccountList);
                base.UpdateLayout();
            }
        }

        private void CheckLoginLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as AccountsViewModel;

            // Does nothing when no account is selected.
            if (viewModel != null && viewModel.SelectedAccount != null)
            {
                var account = viewModel.SelectedAccount;

                // prepare the WordPress Export
                WordpressExport exportEngine = new WordpressExport();
                // The XML-RPC endpoint is the account URL with the endpoint path appended.
                exportEngine.XmlRpcUri = account.Url + "/xmlrpc.php";
                exportEngine.Username = account.UserName;
                exportEngine.Password = account.Password;

                // Display the 'throbber'!
                Throbber.Visibility = Visibility.Visible;
                // A glyph left from an earlier check is hidden while this test runs.
                TickCrossLabel.Visibility = Visibility.Collapsed;

                // create test
                exportEngine.CanLogin(
                  cb: () =>
                  {
                      // turn off the throbber
                      Throbber.Visibility = Visibility.Collapsed;

                      // hide the loading symbol and set the tick 
                      TickCrossLabel.Text = "a";
                      // Both callbacks hide the throbber before showing the glyph, so only one
                      // indicator is visible; they differ in glyph text, font size and colour.
                      TickCrossLabel.Visibility = Visibility.Visible;
                      TickCrossLabel.FontSize = 18;
                      TickCrossLabel.Foreground = new SolidColorBrush().FromString("#FF0A8700");
                  },
                  err: () =>
                  {
                      // turn off the throbber
                      Throbber.Visibility = Visibility.Collapsed;

                      // hide the loading symbol and set the cross    
                      TickCrossLabel.Text = "r";
                      TickCrossLabel.Visibility = Visibility.Visible;
                      TickCrossLabel.FontSize = 12;
                      TickCrossLabel.Foreground = new SolidColorBrush().FromString("#FF870000");
                  });
            }
        }
    }
}
