/*
 * Settings panel bound to a new settings view model; on load it shows the first tab and shows the
 * open-folder button only when running out of browser with COM automation available. The close
 * handler raises the Close event without saving, while the border handler saves through the view
 * model first and then raises the same event. A chosen PNG is decoded into a bitmap and handed to
 * the view model as the logo, and the folder button asks the shell to open the storage folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices.Automation;

namespace HelpBurnerApplication.UserControls
{
    public partial class SettingsUserControl : UserControl 
    {
        public SettingsUserControl()
        {
            InitializeComponent();
            DataContext = new ViewModel.SettingsViewModel();

            this.Loaded += new RoutedEventHandler(SettingsUserControl_Loaded);
        }

        private void SettingsUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.tabControl.SelectedIndex = 0;
            this.OpenFolderButton.Visibility =  Application.Current.IsRunningOutOfBrowser && AutomationFactory.IsAvailable ? Visibility.Visible : Visibility.Collapsed;
        }

        public event EventHandler Close = null;


        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            CloseSettings();
        }

        private void CloseSettings()
        {
            // Raised with null event arguments; nothing happens when no handler is attached.
            if (Close != null)
                Close(this, null);
        }
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Saving is skipped if the data context has been replaced by another type, but the
            // panel still closes.
            if (DataContext != null && DataContext is ViewModel.SettingsViewModel)
                ((ViewModel.SettingsViewModel)DataContext).Save();

            CloseSettings();
        }

        private void SelectLogoButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = "Image files (*.png)|*.png";
                dialog.Multiselect = false;

                if (dialog.ShowDialog() == true)
                {
                    System.IO.Stream fs = dialog.File.OpenRead();

                    BitmapImage img = new BitmapImage();
                    // The file stream is disposed right after the bitmap has read from it.
                    using (fs)
                        img.SetSource(fs);

                    // Any dialog or decoding failure lands in the empty catch, leaving the logo
                    // unchanged.
                    if (DataContext != null && DataContext is ViewModel.SettingsViewModel)
                        ((ViewModel.SettingsViewModel)DataContext).SetLogoSource(img);
                }
            }
            catch { }
        }

        private void OpenFolderButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Late-bound through dynamic, so a missing shell object fails at run time and is
                // swallowed below.
                dynamic shellApplication = AutomationFactory.CreateObject("Shell.Application");

                shellApplication.Open(Storage.GetHelpBurnerFolder());
            }
            catch
            {
            }
        }
    }
}
