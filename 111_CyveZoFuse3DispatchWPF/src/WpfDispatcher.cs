/*
 * Wraps a given WPF Dispatcher behind IDispatcher, so code using the library interface can run
 * actions on that dispatcher's thread. Each overload without a priority passes Normal. Priorities
 * are converted with ToWindowsDispatcherPriority just before the call into WPF.
 */
using CyveZo.Fuse3.Dispatch.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace CyveZo.Fuse3.Dispatch.WPF
{
    // This Dispatcher can be used in a multi-window WPF application.
    public class WpfDispatcher : IDispatcher
    {
        /// <summary>
        /// Internal and settable, so code in this assembly can replace or clear the target; a null
        /// value is handled by CheckAccess and BeginInvoke.
        /// </summary>
        internal Dispatcher Dispatcher { get; set; }

        public WpfDispatcher(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public bool CheckAccess()
        {
            // Comparing with true turns a null dispatcher into false rather than null.
            return Dispatcher?.CheckAccess() == true;
        }

        public void Invoke(Action action)
        {
            Invoke(action, Interfaces.DispatcherPriority.Normal);
        }

        public void Invoke(Action action, Interfaces.DispatcherPriority dispatcherPriority)
        {
            Dispatcher.Invoke(action, dispatcherPriority.ToWindowsDispatcherPriority());
        }

        public Task BeginInvoke(Action action)
        {
            return BeginInvoke(action, Interfaces.DispatcherPriority.Normal);
        }

        public async Task BeginInvoke(Action action, Interfaces.DispatcherPriority dispatcherPriority)
        {
            // With no dispatcher, the returned task completes at once and the action never runs.
            if (Dispatcher != null)
            {
                // Awaiting the operation makes the returned Task finish only after the action has
                // run on the dispatcher thread.
                await Dispatcher?.BeginInvoke(action, dispatcherPriority.ToWindowsDispatcherPriority());
            }
        }
    }
}
