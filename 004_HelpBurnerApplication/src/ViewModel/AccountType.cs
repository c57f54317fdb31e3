/*
 * Lists the kinds of publishing account; MetaWebLog, with the value 0, is the only member.
 */
using System.Windows.Controls;
using HelpBurnerApplication.Publishing.Helpers;
using System.Windows;
using HelpBurnerApplication.Publishing.Wordpress;
using HelpBurnerApplication.Publishing;
using HelpBurnerApplication.Models;

namespace HelpBurnerApplication.ViewModel
{
    public enum AccountType
    {
        MetaWebLog
    }
}
