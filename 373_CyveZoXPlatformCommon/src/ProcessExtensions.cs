namespace CyveZo.XPlatform.Common
{
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Keeps the named mutex in a static field so it stays held for the whole life of the process.
    /// </summary>
    public static class ProcessExtensions
    {
        private static Mutex _Mutex;

        /// <summary>
        /// Checks to see if the app is already running.
        /// </summary>
        /// <returns>True if it's the first running instance</returns>
        public static bool IsOnlyProcess()
        {
            bool AppStarted = false;
            // Only the first call creates and tries the mutex, so every later call returns false,
            // even in the instance that owns it.
            if (_Mutex == null)
            {
                // The mutex name is the entry assembly's full name, so two copies of the same
                // build share one lock.
                _Mutex = new Mutex(false, Assembly.GetEntryAssembly().GetName().FullName);
                // A zero timeout returns at once; an abandoned mutex from a crashed copy raises an
                // exception here rather than returning false.
                AppStarted = _Mutex.WaitOne(0, true);
            }
            return AppStarted;
        }
    }
}
