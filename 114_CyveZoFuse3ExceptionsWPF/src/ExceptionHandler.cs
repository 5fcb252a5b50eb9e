using CyveZo.Fuse3.Logging.Interfaces;
using System.Threading;
using System;
using System.Windows;
using System.Windows.Threading;

namespace CyveZo.Fuse3.Exceptions.WPF
{
    /// <summary>
    /// Helper work class to deal with unhandled exception events in
    /// common .NET functionality.
    /// Currently handles exceptions raised on secondary threads in AppDomains (like background workers),
    /// WPF Dispatcher unhandled exceptions (e.g. event handlers), and Windows Forms unhandled exceptions.
    /// </summary>
    public static class ExceptionHandler
    {
        private static ICyveZoLogger? _Logger;
        private static bool _Initialized = false;

        /// <summary>
        /// Initializes this <see cref="ExceptionHandler"/> class and
        /// installs its event handlers based on the concrete implementation of the specified <paramref name="logger"/> interface.
        /// </summary>
        /// <param name="logger">Provide an instance of the logger interface (use fuse services logger to obtain a logging interface)</param>
        public static void Initialize(ICyveZoLogger logger)
        {
            // The logger is replaced on every call, even when the handlers are already installed,
            // so a repeated Initialize only swaps the logging target.
            _Logger = logger;
            // The flag keeps handlers from being attached twice, which would log each exception
            // twice.
            if (!_Initialized)
            {
                // Each subscription is guarded separately so a failure in one UI stack does not
                // prevent the others from being installed.
                try
                {
                    if (AppDomain.CurrentDomain != null)
                    {
                        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                    }
                }
                catch { }
                try
                {
                    // Without a running WPF Application, dispatcher errors are not hooked, and a
                    // later call will not retry because the flag is still set.
                    if (Application.Current != null)
                    {
                        Application.Current.DispatcherUnhandledException += HandleException;
                    }
                }
                catch { }
                try
                {
                    System.Windows.Forms.Application.ThreadException += Application_ThreadException;
                }
                catch { }
                _Initialized = true;
            }

        }

        /// <summary>
        /// Deinitializes the handler.
        /// </summary>
        public static void Dispose()
        {
            if (_Initialized)
            {
                try
                {
                    if (AppDomain.CurrentDomain != null)
                    {
                        AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                    }
                }
                catch { }
                try
                {
                    if (Application.Current != null)
                    {
                        Application.Current.DispatcherUnhandledException -= HandleException;
                    }
                }
                catch { }
                try
                {
                    System.Windows.Forms.Application.ThreadException -= Application_ThreadException;
                }
                catch { }
                // Clearing the flag allows Initialize to install the handlers again.
                _Initialized = false;
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may not be an Exception, in which case null is passed to the logger.
            _Logger?.LogException(e.ExceptionObject as Exception);
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            _Logger?.LogException(e.Exception);
        }

        private static void HandleException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            _Logger?.LogException(e.Exception);
            // Marking the exception handled stops WPF from shutting the application down, so
            // dispatcher errors are logged and execution continues.
            e.Handled = true;
        }
    }
}
