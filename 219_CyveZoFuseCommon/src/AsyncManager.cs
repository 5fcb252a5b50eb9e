namespace CyveZo.Fuse.Common
{
    using System;
    using System.ComponentModel;
    using System.Windows.Threading;

    /// <summary>
    /// Implements all necessary methods for Asynchrnous tasks
    /// </summary>
    public static class AsyncManager
    {
        /// <summary>
        /// Raised when Can cancel changes
        /// </summary>
        public static event EventHandler OnCanCancelChanged;

        /// <summary>
        /// Backgrond thread to handle processing tasks
        /// </summary>
        private static DomainWorker _AsyncProcessor;

        /// <summary>
        /// Gets the current progress value in percent
        /// </summary>
        public static int CurrentProgress { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the asynchrnous processor is running
        /// </summary>
        public static bool IsRunning
        {
            // IsBusy is already false when RunWorkerCompleted is raised, so this can read false
            // before the field is cleared.
            get { return _AsyncProcessor != null && _AsyncProcessor.IsBusy; }
        }

        /// <summary>
        /// Gets a value indicating whether the processor can be cancelled
        /// </summary>
        public static bool CanCancel
        {
            // Reflects WorkerSupportsCancellation, which UpdateCanCancel changes during a run and
            // sets false when the run ends.
            get { return _AsyncProcessor != null && _AsyncProcessor.WorkerSupportsCancellation; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether intermediate update progress should be ignored
        /// </summary>
        public static bool IgnoreIntermediateProgressUpdate { get; set; }

        /// <summary>
        /// Gets a value indicating whether cancelattion is pending
        /// </summary>
        public static bool IsCancelPending
        {
            get { return _AsyncProcessor != null && _AsyncProcessor.CancellationPending; }
        }

        /// <summary>
        /// Runs the Domain Application
        /// </summary>
        /// <param name="workMethod">The event to trigger to execute the Domain Application</param>
        /// <param name="progressEventHandler">The event to trigger to handle progress updates</param>
        /// <param name="workCompletedEventHandler">The event to trigger when the process is complete</param>
        /// <param name="canCancel">Flag Indicating if this event can be cancelled</param>
        public static void Run(DoWorkEventHandler workMethod, ProgressChangedEventHandler progressEventHandler, FuseWorkerCompletedEventHandler workCompletedEventHandler, bool canCancel)
        {
            AsyncManager.Run(workMethod, progressEventHandler, workCompletedEventHandler, null, canCancel);
        }

        /// <summary>
        /// Runs the Domain Application
        /// </summary>
        /// <param name="workMethod">The event to trigger to execute the Domain Application</param>
        /// <param name="progressEventHandler">The event to trigger to handle progress updates</param>
        /// <param name="workCompletedEventHandler">The event to trigger when the process is complete</param>
        /// <param name="workMethodArgument">Argument passed to the worker method</param>
        /// <param name="canCancel">Flag Indicating if this event can be cancelled</param>
        public static void Run(DoWorkEventHandler workMethod, ProgressChangedEventHandler progressEventHandler, FuseWorkerCompletedEventHandler workCompletedEventHandler, object workMethodArgument, bool canCancel)
        {
            // Only one worker exists at a time. A second Run while one is busy throws, and the
            // message names the running method.
            if (IsRunning)
            {
                throw new Exception(string.Format("A current background process is already running {0}", _AsyncProcessor.Name));
            }

            // A new worker is built for every run. OnRunWorkerCompleted disposes the previous one
            // and clears the field.
            _AsyncProcessor = new DomainWorker();
            _AsyncProcessor.DoWork += workMethod;
            _AsyncProcessor.RunWorkerCompleted += OnRunWorkerCompleted;
            _AsyncProcessor.FuseWorkerCompleted = workCompletedEventHandler;

            // Progress Reporting
            _AsyncProcessor.ProgressChanged += progressEventHandler;

            // workMethod must not be null, since its method name is read here. The name is later
            // used for the thread name and the busy message.
            _AsyncProcessor.Name = workMethod.Method.Name;

            _AsyncProcessor.WorkerSupportsCancellation = canCancel;
            // Always on, because UpdateProgress reports through this worker, and ReportProgress
            // throws InvalidOperationException when reporting is off.
            _AsyncProcessor.WorkerReportsProgress = true;

            // Run Async
            _AsyncProcessor.RunWorkerAsync(workMethodArgument);

            // Set to default
            IgnoreIntermediateProgressUpdate = false;
        }

        /// <summary>
        /// Updates the progress values; the percent is calculated from the current step and the total steps
        /// </summary>
        /// <param name="currentStep">The current step</param>
        /// <param name="totalSteps">The total number of steps</param>
        /// <param name="message">The current progress message</param>
        public static void UpdateProgress(int currentStep, int totalSteps, object message)
        {
            // totalSteps must be nonzero. Zero gives a non-finite value that ConvertToInt cannot
            // parse. Example: step 3 of 8 is 37.5, which rounds to 38.
            if (_AsyncProcessor != null && IgnoreIntermediateProgressUpdate == false)
            {
                AsyncManager.UpdateProgress(ConvertToInt(100d * currentStep / totalSteps), message);
            }
        }

        /// <summary>
        /// Updates the current progress with the given percent and message
        /// </summary>
        /// <param name="percent">The percent complete</param>
        /// <param name="message">The current progress message</param>
        public static void UpdateProgress(int percent, object message)
        {
            // Stored even when the report below is suppressed, so CurrentProgress always holds the
            // last value passed in.
            CurrentProgress = percent;
            // No reports are sent once cancellation is pending or while intermediate updates are
            // ignored.
            if (_AsyncProcessor != null && _AsyncProcessor.CancellationPending == false && IgnoreIntermediateProgressUpdate == false)
            {
                _AsyncProcessor.ReportProgress(percent, message);
            }
        }

        /// <summary>
        /// Sends the Cancel Command
        /// </summary>
        public static void Cancel()
        {
            // CancelAsync only sets CancellationPending. The work method has to poll
            // IsCancelPending and stop by itself.
            if (IsRunning && _AsyncProcessor.WorkerSupportsCancellation)
            {
                _AsyncProcessor.CancelAsync();
            }

            // Runs whether or not anything was cancelled. It does nothing when no worker exists.
            UpdateCanCancel(false);
        }

        /// <summary>
        /// Runs when the worker process is complete and handles shut down
        /// </summary>
        /// <param name="sender">The object that sent the method</param>
        /// <param name="e">Process complete event args</param>
        private static void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the thread whose synchronization context was captured by RunWorkerAsync.
            AsyncManager.UpdateCanCancel(false);

            // The handler and args are read before the worker is disposed and cleared. The
            // callback then sees IsRunning and CanCancel as false and may call Run again.
            var workCompleted = _AsyncProcessor.FuseWorkerCompleted;
            var handler = _AsyncProcessor.FuseWorkerCompletedArgs;

            // dispose
            _AsyncProcessor.Dispose();
            _AsyncProcessor = null;

            if (workCompleted != null)
            {
                // Sender is always null. DomainWorker always sets the args before this handler
                // runs.
                workCompleted(null, handler);
            }
        }

        /// <summary>
        /// Convert the given value to an int
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <returns>Converted value</returns>
        private static int ConvertToInt(double value)
        {
            // Math.Round rounds halves to even by default, so 12.5 gives 12 and 13.5 gives 14.
            // NaN, infinity or values outside the int range make int.Parse throw.
            return int.Parse(Math.Round(value, 0).ToString());
        }

        /// <summary>
        /// Updates whether the running processor can be cancelled
        /// </summary>
        /// <param name="canCancel">True if can cancel</param>
        public static void UpdateCanCancel(bool canCancel)
        {
            if (_AsyncProcessor != null)
            {
                // Besides notifying listeners, this changes whether Cancel will call CancelAsync
                // at all.
                _AsyncProcessor.WorkerSupportsCancellation = canCancel;
                if (OnCanCancelChanged != null)
                {
                    // Listeners are always called on MainThread. The sender is the boxed bool and
                    // the EventArgs are null.
                    if (!ThreadManager.MainThread.CheckAccess())
                    {
                        // Invoke blocks the calling thread until the listeners finish.
                        ThreadManager.MainThread.Invoke(OnCanCancelChanged, new object[] { canCancel, null });
                        return;
                    }

                    OnCanCancelChanged(canCancel, null);
                }
            }
        }
    }
}
