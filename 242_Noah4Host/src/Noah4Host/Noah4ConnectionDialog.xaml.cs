/*
 * Shows a draggable connection window that waits one second after loading, then runs the
 * caller-supplied Connect action on a background worker and closes with a result telling whether
 * that action threw. The Loaded handler starts the timer and the first tick stops it, so the
 * action runs at most once per showing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CyveZo.Fuse.UI.Support;

namespace Noah4Host
{
    /// <summary>
    ///   Interaction logic for Noah4ConnectionDialog.
    /// </summary>
    public partial class Noah4ConnectionDialog : Window
    {
        #region fields

        private readonly DispatcherTimer _Timer = new DispatcherTimer();

        #endregion

        public Noah4ConnectionDialog()
        {
            UIStringHelper.Instance.AddStrings("Noah4Connect",
                typeof(LocalStrings));

            InitializeComponent();

            _Timer = new DispatcherTimer();
            _Timer.Tick += _Timer_Tick;

            Loaded += Noah4ConnectionDialog_Loaded;
            MouseLeftButtonDown += DragWindow;

        }

        public Action Connect { get; set; }

        private void Noah4ConnectionDialog_Loaded(object sender, RoutedEventArgs e)
        {
            _Timer.Interval = TimeSpan.FromSeconds(1);
            _Timer.Start();
        }

        /// <summary>
        ///   After timer delay, run the connect action in the background.
        /// </summary>
        private void _Timer_Tick(object sender, EventArgs e)
        {
            _Timer.Stop();
            
            // With no action to run, the dialog closes at once with false.
            if (Connect == null)
            {
                DialogResult = false;
                return;
            }

            var worker = new BackgroundWorker();
            worker.DoWork += ThreadProc;
            worker.RunWorkerCompleted += ThreadCompleted;
            // DoWork runs off the UI thread, while RunWorkerCompleted is raised back on the
            // dispatcher thread that started the worker, so ThreadCompleted may set DialogResult.
            worker.RunWorkerAsync();
        }

        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ThreadProc(object sender, DoWorkEventArgs e)
        {
            Connect?.Invoke();
        }

        private void ThreadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An exception thrown by Connect is captured into e.Error instead of propagating, so
            // it yields false.
            if (e.Error != null)
            {

                DialogResult = false;
            }
            else
            {
                DialogResult = true;
            }
        }

        private static class LocalStrings
        {
            public const String Connecting = "3383";
            public const String ConnectingMessage = "6183";
        }
    }
}
