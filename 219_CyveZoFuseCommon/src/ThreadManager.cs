using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// This class is a singleton used as a thread safe gateway 
    /// to UI application specific constructs.
    /// --
    /// Things that will be accessed through use of this object are the main thread dispatcher
    /// and the main application thread dispatcher.
    /// </summary>
    public static class ThreadManager
    {
        /// <summary>
        /// Declared as a private variable, because this one is lazily initialized on an access to the property
        /// </summary>
        private static Dispatcher mainThread;

        /// <summary>
        /// The current UI main thread.
        /// </summary>
        /// <remarks>If application Exit signalled Dispatcher might be null!</remarks>
        public static Dispatcher MainThread
        {
            get
            {
                // Caches the dispatcher of the first call that finds a running Application; while
                // Application.Current is null this returns null and is retried on the next call.
                if (mainThread == null 
                    && Application.Current != null)
                {
                    mainThread = Application.Current.Dispatcher;
                    // Names the UI thread after the AppDomain so it can be told apart in debuggers
                    // and thread dumps; this runs once, when the cache is first filled.
                    mainThread.Thread.Name = System.AppDomain.CurrentDomain.FriendlyName;
                }
                return mainThread;
            }
        }
    }
}
