// Stand-in for the Prism 4 library (Microsoft.Practices.Prism), which NuGet here does not serve: its
// weak event handler list, as 264's DelegateCommandBase keeps its CanExecuteChanged handlers in it.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Commands
{
    /// <summary>
    /// Keeps event handlers by weak reference, so that a command does not keep its subscribers alive.
    /// </summary>
    public static class WeakEventHandlerManager
    {
        public static void AddWeakReferenceHandler(ref List<WeakReference> handlers, EventHandler handler, int defaultListSize)
        {
            if (handlers == null)
            {
                handlers = defaultListSize > 0 ? new List<WeakReference>(defaultListSize) : new List<WeakReference>();
            }

            handlers.Add(new WeakReference(handler));
        }

        /// <summary>
        /// Removes the handler and every handler already collected.
        /// </summary>
        public static void RemoveWeakReferenceHandler(List<WeakReference> handlers, EventHandler handler)
        {
            if (handlers != null)
            {
                handlers.RemoveAll(reference => !(reference.Target is EventHandler alive) || alive == handler);
            }
        }

        /// <summary>
        /// Calls every handler still alive with the sender and no arguments, and drops those collected.
        /// </summary>
        public static void CallWeakReferenceHandlers(object sender, List<WeakReference> handlers)
        {
            if (handlers != null)
            {
                handlers.RemoveAll(reference => reference.Target == null);
                foreach (var reference in handlers.ToArray())
                {
                    (reference.Target as EventHandler)?.Invoke(sender, EventArgs.Empty);
                }
            }
        }
    }
}
