using System;
using System.Windows;
using System.Windows.Threading;

namespace HelpBurnerApplication
{
    /// <summary>
    /// Shows progress on MainPage: the publish panel (message, throbber and Done button) and the
    /// busy indicator, both over the modal overlay. Callable from any thread; the work runs on the
    /// UI thread. Without a MainPage as root visual nothing is shown.
    /// </summary>
    public static class ProgressHelper
    {
        private static void OnPage(Action<MainPage> action)
        {
            MainPage page = Application.Current != null ? Application.Current.RootVisual as MainPage : null;
            if (page != null)
            {
                page.InvokeIfNeeded(() => action(page));
            }
        }

        public static void ShowPublishProgress(string message)
        {
            OnPage(page =>
            {
                page.PublishMsg.Text = message;
                page.Throbber.Visibility = Visibility.Visible;
                page.DoneButton.Visibility = Visibility.Collapsed;
                page.PublishProgress.Visibility = Visibility.Visible;
                page.ModalOverlay.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Publishing has ended: the throbber goes and the Done button comes, so the last message
        /// stays up until Done, which calls HideProgress.
        /// </summary>
        public static void HidePublishProgress()
        {
            OnPage(page =>
            {
                page.Throbber.Visibility = Visibility.Collapsed;
                page.DoneButton.Visibility = Visibility.Visible;
            });
        }

        public static void ShowProgress(string message)
        {
            OnPage(page =>
            {
                page.busyIndicator.BusyContent = message;
                page.busyIndicator.IsBusy = true;
                page.ModalOverlay.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Hides everything ShowProgress and ShowPublishProgress put up.
        /// </summary>
        public static void HideProgress()
        {
            OnPage(page =>
            {
                page.busyIndicator.IsBusy = false;
                page.PublishProgress.Visibility = Visibility.Collapsed;
                page.ModalOverlay.Visibility = Visibility.Collapsed;
            });
        }
    }
}
