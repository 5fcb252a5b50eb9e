using System;
using System.Windows;
using System.Windows.Threading;

namespace CyveZo.Fuse2.UICommon;

/// <summary>
/// Encapsulates the UI thread-specific logic for an application
/// </summary>
public static class ThreadManager
{
    private static Dispatcher? _MainThread;

    /// <summary>
    /// Gets the dispatcher of the current application, i.e. the Main UI thread for the application
    /// </summary>
    public static Dispatcher? MainThread
    {
        // Caches the first non-null dispatcher; stays null until an Application exists.
        get
        {
            if (_MainThread == null && Application.Current != null)
            {
                _MainThread = Application.Current.Dispatcher;
                // Names the UI thread after the application domain, which helps tell it apart in
                // debuggers and logs.
                _MainThread.Thread.Name = AppDomain.CurrentDomain.FriendlyName;
            }

            return _MainThread;
        }
    }
}
