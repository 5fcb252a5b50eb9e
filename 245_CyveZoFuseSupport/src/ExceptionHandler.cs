using System;
using System.Linq;

namespace CyveZo.Fuse.Support
{
    /// <summary>
    /// Class handles the exception display based on the properties set. Most be common for UI based applications
    /// </summary>
    public static class ExceptionHandler
    {
        public static event LogHandler LogHandle;
        private static bool showUI;
        private static IFormatHandler formatter;
        private static ExceptionView excView;
        private static bool initialized;

        /// <summary>
        /// Sets up exception handling on the current process.  
        /// </summary>
        public static void Initialize()
        {
            // Repeated calls do nothing, so the log handler and UI hooks are attached only once.
            if (initialized)
            {
                return;
            }

            formatter = new ExceptionFormat();

            // Every handled exception goes to Logger.LogData; further handlers can subscribe to
            // LogHandle.
            LogHandle += Logger.LogData;

            try
            {
                // Application.Current is null outside a WPF application, so this can throw; the
                // catch lets Windows Forms hosts still initialize. The hooks sit in their own
                // methods so that a machine without WPF or Windows Forms throws inside the try.
                HookWpf();
            }
            catch
            {
            }

            try
            {
                HookWindowsForms();
            }
            catch
            {
            }

            initialized = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void HookWpf()
        {
            System.Windows.Application.Current.DispatcherUnhandledException += HandleException;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void HookWindowsForms()
        {
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            HandleException(e.Exception);
        }

        private static void HandleException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            HandleException(e.Exception);
            // Marking it handled keeps WPF from terminating the process after the report.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the exception and performs the registered exceptionHandlers.
        /// </summary>
        public static void HandleException(Exception exception)
        {
            if (!initialized)
            {
                // Lets callers report exceptions without calling Initialize first.
                Initialize();
            }

            DFuseException dfuseException;

            if (exception is DFuseException)
            {
                dfuseException = (DFuseException)exception;
            }
            else
            {
                // Non-DFuse exceptions are wrapped so logging and the severity check see one type.
                dfuseException = DFuseException.Cast(exception);
            }

            OnLog(dfuseException);

            // Only exceptions of Unhandled severity show the dialog, and only when ShowUI was set.
            if (showUI && dfuseException.Severity==ExceptionSeverity.Unhandled)
            {
                ShowException(dfuseException, new EventArgs());
            }
        }

        private static void ShowException(object source, EventArgs args)
        {
            excView = new ExceptionView();
            excView.Exception = (DFuseException)source;
            // ShowDialog blocks the calling thread until the user closes the view.
            excView.ShowDialog();
        }

        /// <summary>
        /// File will be logged as Logger the primary method of logging  if this is null then the custom log handle will need to be registered
        /// </summary>
        private static void OnLog(DFuseException exception)
        {
            if (LogHandle != null)
            {
                LogHandle(formatter, exception);
            }
            else
            {
                // Throws when every handler has been removed, so reporting fails rather than
                // silently dropping the exception.
                throw new ApplicationException("There is no defined report logging method.");
            }
        }
        public static bool ShowUI
        {
            get { return showUI; }
            set { showUI = value; }
        }
    }
}
