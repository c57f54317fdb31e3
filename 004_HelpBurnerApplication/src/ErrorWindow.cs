using System;
using System.Windows;
using System.Windows.Controls;

namespace HelpBurnerApplication
{
    /// <summary>
    /// Shows an exception that reached App.Application_UnhandledException in a child window.
    /// </summary>
    public class ErrorWindow : ChildWindow
    {
        private ErrorWindow(Exception exception)
        {
            Title = "Error";
            Content = new TextBlock { Text = exception.Message, TextWrapping = TextWrapping.Wrap };
        }

        public static void CreateNew(Exception exception)
        {
            new ErrorWindow(exception).Show();
        }
    }
}
