/*
 * Waits on a BackgroundWorker until the caller reports every image published, then hands Html to
 * the OnSuccess callback on the UI dispatcher. The caller sets TotalImages, calls Start, and
 * raises PublishedImages (and sets Html) as uploads finish. The worker only polls these values and
 * does no publishing itself.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace HelpBurnerApplication.Publishing
{
    public class ImagePublisher
    {
        #region Public Properties
        public int TotalImages { get; set; }
        public int PublishedImages { get; set; }
        public string Html { get; set; }
        #endregion

        #region Private Members
        private Action<string> success;
        private BackgroundWorker thread = new BackgroundWorker();
        #endregion

        #region Constructor + Methods
        public ImagePublisher(Action<string> OnSuccess)
        {
            TotalImages = 0;
            PublishedImages = 0;

            success = OnSuccess;

            thread.WorkerSupportsCancellation = true;
            thread.DoWork += new DoWorkEventHandler(thread_DoWork);
            thread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(thread_RunWorkerCompleted);
        }

        public void Start()
        {
            if (!thread.IsBusy)
                thread.RunWorkerAsync();
        }

        void thread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Checks twice a second; with TotalImages still 0 the loop is skipped and completion
            // fires at once.
            while (PublishedImages < TotalImages)
            {
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                Thread.Sleep(500);
            }
        }

        private void thread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Also runs after cancellation, so success can still receive Html then.
            if (success != null)
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    success(Html);
                });
        }
        #endregion Constructor + Methods
    }
}
