namespace CyveZo.XPlatform.Common
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Runtime.InteropServices;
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
                // A zero timeout returns at once; an abandoned mutex from a crashed copy is still
                // acquired by this thread, so it counts as the first instance.
                try
                {
                    AppStarted = _Mutex.WaitOne(0, true);
                }
                catch (AbandonedMutexException)
                {
                    AppStarted = true;
                }
            }
            return AppStarted;
        }

        /// <summary>
        /// Brings the main window of each running process of that name (without ".exe") to the
        /// front; does nothing when none runs.
        /// </summary>
        public static void BringToFront(string processName)
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                using (process)
                {
                    if (process.MainWindowHandle != IntPtr.Zero)
                    {
                        SetForegroundWindow(process.MainWindowHandle);
                    }
                }
            }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
