/*
 * Hosts the publish dialog. It is backed by a PublishViewModel and slides an accounts panel in and
 * out with storyboards. Publishing saves the view model and then raises Publish. Closing raises
 * Close. Both events go to whoever subscribed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;

using ImageTools;
namespace HelpBurnerApplication.UserControls
{ 
  public partial class PublishControl : UserControl
  {
      public PublishControl()
      {
          InitializeComponent();
          DataContext = new ViewModel.PublishViewModel();

          this.Loaded += (s, e) =>
          {
              // The accounts panel starts at zero width, and SlideInAccounts brings it into view.
              Accounts.Width = 0;
              Accounts.DoneButton.MouseLeftButtonUp += (ss, ee) =>
              {
                  SlideOutAccounts.Begin();
              };

              // Growing the width by one and shrinking it back forces the panel to measure and lay
              // out again after an account is added.
              Accounts.AddAccount.MouseLeftButtonUp += (ss, ee) =>
              {
                  Accounts.Width += 1;
                  Accounts.InvalidateMeasure();
                  Accounts.UpdateLayout();
                  Accounts.Width -= 1;
              };
              
          };
      }

      private void Close_Click(object sender, MouseButtonEventArgs e)
      {
          CloseWindow();
      }

      public event EventHandler Close;

      /// <summary>
      /// The event is raised with null arguments, so handlers must not read them.
      /// </summary>
      private void CloseWindow()
      {
          if (Close != null)
          {
              Close(this, null);
          }
      }

      public event EventHandler Publish;

      private void PublishButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
          var publish = (ViewModel.PublishViewModel)DataContext;
          // The settings are saved before Publish fires, so subscribers see the saved values.
          publish.Save();
          if (Publish != null)
          {
              Publish(this, null);
          }
      }

      private void AccountsButton_LeftButtonUp(object sender, MouseButtonEventArgs e)
      {
          SlideInAccounts.Begin();

          // This runs together with the slide-out handler attached on Loaded, so releasing Done
          // both hides the panel and reloads the accounts, once: the handler removes itself.
          MouseButtonEventHandler reload = null;
          reload = (s, ee) =>
          {
              Accounts.DoneButton.MouseLeftButtonUp -= reload;
              ((ViewModel.PublishViewModel)DataContext).LoadAccounts();
          };
          Accounts.DoneButton.MouseLeftButtonUp += reload;
      }
  }
}
