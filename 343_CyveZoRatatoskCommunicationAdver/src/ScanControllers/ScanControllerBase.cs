/*
 * Reference-counts suspend and resume requests against one scan, leaving the real stop and start
 * to subclasses through StopScanning and StartScanning. Both requests run under one async lock, so
 * a counter change and its stop or start happen as a unit. A one-shot timer, armed on the first
 * real start, suspends the scan after ScanTimeout and blocks any later restart. Each real stop or
 * start is reported to a ScanScheduler.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Mjolnir.Async;

namespace CyveZo.Ratatosk.Communication.Advertisement.ScanControllers
{
    internal abstract class ScanControllerBase : IScanController
    {
        protected static readonly ILogger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");
        
        private readonly ScanParameters _scanParameters;
        private readonly Timer _timer;
        /// <summary>
        /// Measures how long the current scan has run, for the log: restarted only after a start
        /// succeeds, and stopped on each real suspend.
        /// </summary>
        private readonly Stopwatch _startScanTimer;
        /// <summary>
        /// -1 means scanning, and 0 or more counts open suspends. From -1, two SuspendScan calls
        /// give 0 (scan stopped) then 1 (no-op). Two RequestResumeScan calls then give 0 (no-op)
        /// then -1 (scan started).
        /// </summary>
        private int _suspendCount;
        private bool _timerExpired;
        private bool _timerStarted;
        private readonly ScanScheduler _scanScheduler;
        /// <summary>
        /// Serializes SuspendScan and RequestResumeScan, so a counter change and its StopScanning
        /// or StartScanning call never interleave with the opposite request.
        /// </summary>
        private readonly AsyncLock _startStopScanLock;

        protected ScanControllerBase(ScanParameters scanParameters)
            : this(scanParameters, false)
        { }
        
        protected ScanControllerBase(ScanParameters scanParameters, bool isAlreadyScanning)
        {
            _scanParameters = scanParameters ?? throw new ArgumentNullException(nameof(scanParameters));
            _startScanTimer = new Stopwatch();
            _startStopScanLock = new AsyncLock();
            // Starting at -1 records that the scan already runs, so the first SuspendScan stops it
            // rather than the first resume starting it.
            _suspendCount = isAlreadyScanning ? -1 : 0;
            _timer = new Timer(_ => { StopScanTimerCallback(); }, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            _scanScheduler = new ScanScheduler(scanParameters.MinimumScanTime, scanParameters.MaxTimeBetweenScanSchedules, CancellationToken.None);
        }

        public async Task SuspendScan()
        {
            Logger.Info($"ScanController: SuspendScan(count = {_suspendCount})");

            using (await _startStopScanLock.LockAsync().ConfigureAwait(false))
            {
                // Increment the suspend counter, and make sure it has moved from -1 to 0
                if (Interlocked.Increment(ref _suspendCount) > 0)
                {
                    Logger.Info($"ScanController: SuspendScan. Count is now > 0 ({_suspendCount}). Scan is already stopped. Bailing out");
                    return;
                }

                // Reached only when the count moved from -1 to 0, the switch from scanning to
                // suspended.
                _scanScheduler.OnSuspend();

                // Stop the scan run time timer
                _startScanTimer.Stop();

                Logger.Info($"ScanController: Suspending Scan (Scan run time: {_startScanTimer.Elapsed})");

                // The counter is already incremented, so a failed stop still leaves the controller
                // counted as suspended.
                try
                {
                    await StopScanning().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "ScanController SuspendScan: Error stopping scan: " + ex.Message);
                    throw new ScanControllerException("ScanController SuspendScan: Error stopping scan: " + ex.Message, ex);
                }

                Logger.Info("ScanController: Scan has been Suspended");
            }
        }

        public async Task RequestResumeScan()
        {
            Logger.Info($"ScanController: RequestResumeScan(count = {_suspendCount})");

            using (await _startStopScanLock.LockAsync().ConfigureAwait(false))
            {
                // Only actually resume scan if this is the last request
                if (Interlocked.Decrement(ref _suspendCount) >= 0)
                {
                    Logger.Info($"ScanController: RequestResumeScan. Count is still > 0 ({_suspendCount}). Bailing out");
                    return;
                }

                // Only do this once
                if (_timerExpired)
                {
                    // The count was still decremented, but once the stop-timer has fired no resume
                    // restarts the scan.
                    Logger.Info("ScanController: RequestResumeScan. Time expired. Bailing out");
                    return;
                }

                // Start the timer only once, on the first start request
                if (!_timerStarted)
                {
                    Logger.Info($"ScanController: Starting Scan Stop-timer (timeout {_scanParameters.ScanTimeout})");
                    // The infinite period makes the callback run once, ScanTimeout after the first
                    // real start.
                    _timer.Change(_scanParameters.ScanTimeout, Timeout.InfiniteTimeSpan);
                    _timerStarted = true;
                }

                Logger.Info("ScanController: Starting Scan");
                
                try
                {
                    await StartScanning().ConfigureAwait(false);
                    // On failure the exception propagates with the count already at -1, and
                    // OnResume is not called.
                    _startScanTimer.Restart();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "ScanController RequestResumeScan: Error starting scan: " + ex.Message);
                    throw new ScanControllerException("ScanController RequestResumeScan: Error starting scan: " + ex.Message, ex);
                }
                Logger.Info("ScanController: Scan has been started");

                _scanScheduler.OnResume();
            }
        }

        private Task StartScanning()
        {
            return StartScanning(_scanParameters.DuplicateFiltering, _scanParameters.Active, _scanParameters.ScanTimeout, _scanParameters.ScanInterval, _scanParameters.ScanWindow);
        }

        protected abstract Task StopScanning();
        protected abstract Task StartScanning(bool duplicateFiltering, bool active, TimeSpan scanTimeout);
        protected abstract Task StartScanning(bool duplicateFiltering, bool active, TimeSpan scanTimeout, TimeSpan scanInterval, TimeSpan scanWindow);

        /// <summary>
        /// Sets the expiry flag before suspending, so RequestResumeScan refuses every later
        /// restart.
        /// </summary>
        private Task StopScanTimerCallback()
        {
            Logger.Info($"ScanController: Scan Stop-timer invoked");
            _timerExpired = true;
            return SuspendScan();
        }

        public override string ToString()
        {
            return $"ScanController: Suspect-Count: {_suspendCount}";
        }

        /// <summary>
        /// Only the timer is released; the scan is not stopped here.
        /// </summary>
        public void Dispose()
        {
            Logger.Info($"Disposing ScanController (Suspend count: {_suspendCount})");
            _timer.Dispose();
        }
    }
}
