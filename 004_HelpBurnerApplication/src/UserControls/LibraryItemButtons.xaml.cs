/*
 * Raises Copy or Delete when the matching button is released, passing the control's Tag as the
 * sender so handlers can tell which item the buttons belong to. Nothing is raised when the event
 * has no handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace HelpBurnerApplication.UserControls
{
    public partial class LibraryItemButtons : UserControl
    {
        public LibraryItemButtons()
        {
            InitializeComponent();
        }

        #region Copy 
        public event EventHandler Copy;

        private void CopyButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(Copy!=null)
                Copy(this.Tag, null);
        }
        #endregion
        #region Delete 
        public event EventHandler Delete;

        private void DeleteButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Delete != null)
                Delete(this.Tag, null);
        }
        #endregion
    }
}
