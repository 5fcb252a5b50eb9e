/*
 * Runs an action on the WPF application's dispatcher thread: directly when already on it,
 * otherwise queued with BeginInvoke and awaited, so callers on any thread can await UI work.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CyveZo.Fuse3.Dialogs.Extensions
{
    public static class ThreadingExtensions
    {
        /// <summary>
        /// A null action completes at once; Application.Current must not be null.
        /// </summary>
        public static async Task RunOnUIThreadAsync(this Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    await Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }
    }
}
