using System.Windows.Controls;
using HelpBurnerApplication.Helpers;
using System.Windows;
using HelpBurnerApplication.Publishing.Wordpress;
using HelpBurnerApplication.Publishing;
using HelpBurnerApplication.Model;

namespace HelpBurnerApplication.ViewModel
{
    /// <summary>
    /// MetaWebLog is the only member, so it is also the default value.
    /// </summary>
    public enum AccountType
    {
        MetaWebLog
    }
}
