/*
 * A user control whose mouse-button handler passes installation straight to App.Current.Install
 * and does no work of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using HelpBurnerApplication;

namespace HelpBurnerApplication
{
  public partial class Installer : UserControl
  {
    public Installer()
    {
      InitializeComponent();
    }

    private void InstallClick(object sender, MouseButtonEventArgs e)
    {
      App.Current.Install();
    }
  }
}
