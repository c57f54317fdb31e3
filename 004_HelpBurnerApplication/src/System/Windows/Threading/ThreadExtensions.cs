/*
 * Runs an action on a dependency object's dispatcher thread, directly when the caller is already
 * on it.
 */
namespace System.Windows.Threading
{
    internal static class ThreadExtensions
    {
        public static void InvokeIfNeeded(this System.Windows.DependencyObject ctl, System.Action action)
        {
            if (ctl.Dispatcher.CheckAccess())
            {
                action();
                return;
            }

            // Queued without waiting, so this method can return before the action runs.
            ctl.Dispatcher.BeginInvoke(action);
        }
    }
}
