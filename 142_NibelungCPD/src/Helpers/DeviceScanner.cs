using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.GAP;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.Internal;

namespace Nibelung.CPD.Helpers
{
    /// <summary>
    /// Wraps the extender's discovery. It supports timed, synchronous scans and indefinite
    /// asynchronous ones, and can pause and resume while keeping the remaining timeout.
    /// </summary>
    internal sealed class DeviceScanner : IDisposable
    {
        /// <summary>
        /// This is the lower bound on how long to wait for a timed scan to report it is running.
        /// The actual wait is the larger of this and the scan timeout.
        /// </summary>
        private readonly TimeSpan MinWaitForScanToStart = TimeSpan.FromSeconds(2);
        private readonly ICPDeviceEx _cpDeviceEx;
        private readonly ICPDExenderHost _extenderHost;
        private readonly ICPDExtender _extender;
        private TimeSpan _waitForScanToStart;
        private ManualResetEvent _scanStopped;

        private bool _isActiveScan;
        private bool _wasScanning;
        private bool _disposed;

        /// <summary>
        /// Completed with a stop reason when the scan ends, then cleared so it is signalled at most
        /// once through this field.
        /// </summary>
        private ScanStatus _currentScanStatus;

        /// <summary>
        /// The status of the scan StopScanningInternal last stopped, so a timed scan's pool thread
        /// can tell that its scan was already finished there.
        /// </summary>
        private ScanStatus _stoppedScanStatus;


        // Saving original parameters to support Suspend/Resume
        private bool _scanParmOnce;
        private TimeSpan _scanTimeout;
        private DateTime _scanStartTime;
        private DateTime _scanStopTime;
        private ushort _scanInterval;
        private ushort _scanWindow;


        public ScanStopReason LastScanStopReason { get; private set; }

        public bool IsScanning { get; private set; }
        public bool UsingWhitelist { get; set; }


        public DiscoverCallback OnScanDeviceFound { get; set; }

        public Action OnScanTimeout { get; set; }

        public DeviceScanner(ICPDeviceEx cpDeviceEx, ICPDExenderHost extenderHost, ICPDExtender extender)
        {
            _cpDeviceEx = cpDeviceEx;
            _extenderHost = extenderHost;
            _extender = extender;
            _isActiveScan = true;
        }

        public ScanStatus StartScanning(StartScanParameters scanParameters)
        {
            // The timeout is checked before BeforeScan, so an invalid timeout never reaches the
            // host.
            ValidateScanTimeout(scanParameters.Timeout);
            _extenderHost.BeforeScan();
            // A zero timeout returns at once with Timeout, after BeforeScan but without AfterScan
            // or any scan.
            if (scanParameters.Timeout.Ticks == 0)
                return new ScanStatus(ScanStopReason.Timeout);
            
            // Save parameters for potential SuspendScan/ResumeScan calls
            _isActiveScan = scanParameters.Active;
            _scanParmOnce = scanParameters.Once;
            _scanTimeout = scanParameters.Timeout;
            // Interval and window are validated before conversion, so invalid timing throws before
            // any saved field is used.
            scanParameters.ValidateScanParameters(scanParameters.ScanTiming);
            _scanInterval = scanParameters.ScanInterval.ToMu();
            _scanWindow = scanParameters.ScanWindow.ToMu();

            // For example, a 500 ms timeout waits up to 2 s for the start, and a 10 s timeout
            // waits up to 10 s.
            _waitForScanToStart = Max(scanParameters.Timeout, MinWaitForScanToStart);

            return StartScanningInternal();
        }

        public Task<ScanStatus> StartScanningAsync(StartScanParameters scanParameters)
        {
            ValidateScanTimeout(scanParameters.Timeout);
            // Validating here as well makes a bad timeout throw on the caller's thread rather than
            // inside the returned task.
            return Task.Run(() => StartScanning(scanParameters));
        }

        public void StopScanning(ScanStopReason reason)
        {
            StopScanningInternal(true, reason);
        }

        public async Task StopScanningAsync(ScanStopReason reason)
        {
            // Does nothing when no scan is running, so no thread-pool task is started.
            if (IsScanning)
                await Task.Run(() => StopScanningInternal(true, reason)).ConfigureAwait(false);
        }

        /// <summary>
        /// This method and the next one must be used in tandem. Scanning is stopped the same way as StopScanning(),
        /// including various event handlers. But unlike StopScanning(), parameters like scanRemainingTime are remembered
        /// </summary>
        public bool PauseScanning()
        {
            // The flag is stored before stopping, because StopScanningInternal clears IsScanning
            // and ResumeScanning depends on this flag.
            _wasScanning = IsScanning;
            if (_wasScanning)
            {
                _cpDeviceEx.NeedFirmwareVersion(CpdInternalConsts.FirmwareVersions.VersionNeededForAutoPauseScan, "in order to auto-pause scanning on connect. You have to manually stop and start scanning");
                // Calling StopScanningInternal() as non-final: scanning has been suspended, only later to resume
                StopScanningInternal(false, LastScanStopReason);
                _scanStopTime = DateTime.Now;
            }
            return _wasScanning;
        }

        public void ResumeScanning()
        {
            if (_wasScanning)
            {
                // Only the unused part of a finite timeout is carried over. For example, 10 s of
                // timeout minus 3 s already run resumes with 7 s.
                if (_scanTimeout != CpdConsts.WaitIndefinitely)
                {
                    var scanRunTime = _scanStopTime - _scanStartTime;
                    var scanTimeoutLeft = _scanTimeout - scanRunTime;
                    if (scanTimeoutLeft.TotalMilliseconds < 0)
                    {
                        // Negative values are clamped to zero, so resuming past the deadline
                        // starts a scan with zero timeout.
                        scanTimeoutLeft = TimeSpan.FromMilliseconds(0);
                    }
                    _scanTimeout = scanTimeoutLeft;
                }
                // Cleared before restarting so the synchronous scan thread calls AfterScan with
                // final=true once this resumed scan ends.
                _wasScanning = false;
                StartScanningInternal();
            }
        }

        /// <summary>
        /// If a variant of StartScan() has been called with NoWait timeout then
        /// WaitForScan() can be called later to wait for the scan to stop (either by timeout or explicitly)
        /// </summary>
        /// <returns>the reason for scan being stopped: Explicit, Timeout, NewDeviceFound etc.</returns>
        public ScanStopReason WaitForScan()
        {
            if (_scanStopped != null)
            {
                // Blocks until the event is set. That happens only in FreeScanStopEvent, so
                // without it this waits forever.
                _scanStopped.WaitOne();
                return LastScanStopReason;
            }
            return ScanStopReason.None;
        }

        public void FreeScanStopEvent()
        {
            // Exceptions are swallowed, including the null reference raised when no event exists,
            // so repeated calls and calls from Dispose cannot throw.
            try
            {
                var evt = _scanStopped;
                evt.SafeSet();
                evt.Dispose();
                _scanStopped = null;
            }
            catch (Exception){ }
        }


        private ScanStatus StartScanningInternal()
        {
            if (_disposed) // All implementation eventually calls StartScanningInternal, which calls Discover listener, which returns to application: can't continue, must bail out to avoid null refs
                return new ScanStatus(ScanStopReason.Error);

            // The stop event is created once and reused across pause and resume until
            // FreeScanStopEvent releases it.
            if (_scanStopped == null)
            {
                _scanStopped = new ManualResetEvent(false);
            }

            CyveZo.Nibelung.HCI.Domain.FilterPolicy filterPolicy = UsingWhitelist ? CpdConsts.Scan.FilterPolicyWithWhiteList : CpdConsts.Scan.FilterPolicy;
            // Reset to None for each start, so a previous reason is not reported for a new scan.
            LastScanStopReason = ScanStopReason.None;

            var discoverConfig = new DiscoverConfig
            {
                LeScanInterval = _scanInterval,
                LeScanWindow = _scanWindow,
                Active = _isActiveScan,
                DuplicateFiltering = _scanParmOnce,
                Filter = filterPolicy,
                AddressType = _extenderHost.OwnAddressType,
                Timeout = _scanTimeout,
                EventFilter = CpdConsts.Scan.AdvertingEventTypeFilters,
                OnDeviceFoundCallback = FireOnScanDeviceFound,
                OnDiscoverStop = () =>
                {
                    // Both the asynchronous and the synchronous stop paths report the reason set by
                    // an explicit stop here, or Timeout when no reason was set.
                    _currentScanStatus?.ScanStopped(LastScanStopReason != ScanStopReason.None ? LastScanStopReason : ScanStopReason.Timeout);
                    _currentScanStatus = null;
                }
            };

            // The start time and state are recorded before the scan starts, so a scan that ends at
            // once still clears them. ResumeScanning measures elapsed time from here.
            _scanStartTime = DateTime.Now;
            IsScanning = true;
            var scanStatus = _currentScanStatus = new ScanStatus(_cpDeviceEx);

            // An indefinite timeout uses the non-blocking DiscoverAsync. Any finite timeout runs
            // Discover on a pool thread and waits for it to start.
            if (_scanTimeout == CpdConsts.WaitIndefinitely)
            {
                // Scanning asyncronously - caller must manually call StopScanningAsync
                try
                {
                    _extender.DiscoverAsync(discoverConfig);
                }
                catch (Exception e)
                {
                    IsScanning = false;
                    _currentScanStatus = null;
                    throw new CPDException(e, "Scan error: {0}", e.Message);
                }
            }
            else
            {
                // Scanning synchronously - i.e. Dicover.
                Exception discoverException = null;
                // The event is disposed when this block exits, yet the pool thread can still be
                // inside Discover.
                using (var scanIsRunningEvent = new ManualResetEvent(false))
                {
                    // Create a thread that calls Discover (synchronously - therefore not on-thread) and setting the handler.
                    Task.Run(() =>
                    {
                        try
                        {
                            // The extender signals this event once scanning is running, which
                            // releases the wait below.
                            discoverConfig.ScanRunningEvent = scanIsRunningEvent;
                            DiscoverResult discoverResult = _extender.Discover(discoverConfig);

                            //
                            // DISCOVER IS DONE --------------------------------------------------------------------------------
                            //
                            // A scan stopped or paused by StopScanningInternal had its AfterScan there,
                            // and a resumed scan may be running by now, so it is not finished again here.
                            if (scanStatus == _stoppedScanStatus)
                                return;
                            _extenderHost.AfterScan(!_wasScanning);
                            IsScanning = false; 
                            if (discoverResult.ScanTimeout)
                            {
                                LastScanStopReason = ScanStopReason.Timeout;
                                _currentScanStatus?.ScanStopped(ScanStopReason.Timeout);
                                _currentScanStatus = null;
                                FireOnScanTimeout();
                            }
                        }
                        catch (Exception e)
                        {
                            LastScanStopReason = ScanStopReason.Error;
                            discoverException = e;
                            _currentScanStatus?.ScanStopped(ScanStopReason.Error);
                            _currentScanStatus = null;
                        }
                        finally
                        {
                            // Runs on every outcome, so IsScanning is false even when Discover
                            // throws, unless the scan was already stopped and may have resumed.
                            if (scanStatus != _stoppedScanStatus)
                                IsScanning = false;
                        }
                    });

                    //
                    // Wait until Scanning starts (or maximum <_waitForScanToStart> ms.
                    //
                    if (!scanIsRunningEvent.WaitOne(_waitForScanToStart))  // Wait for the thread above to be running (This should be stoppped by the OnStopScan)
                    {
                        if (discoverException != null)
                        {
                            throw new CPDException(discoverException.Message, discoverException);
                        }
                        else
                        {
                            throw new CPDTimeoutException(Device.ConnectFailPhase.NotFailed, "Scan did not start in a timely fashion");
                        }
                    }
                    if (discoverException != null)
                    {
                        throw new CPDException(discoverException, "Scan error: {0}", discoverException.Message);
                    }
                }
            }
            return scanStatus;
        }

        private bool FireOnScanDeviceFound(LeAdvertisingReportBase report)
        {
            // Reports are ignored once the stop event has been freed, and a handler returning
            // anything but true counts as false.
            if (_scanStopped != null)
                return OnScanDeviceFound?.Invoke(report) == true;
            else
                return false;
        }

        private void FireOnScanTimeout()
        {
            OnScanTimeout?.Invoke();
        }


        private void StopScanningInternal(bool scanStopFinal, ScanStopReason stopReason)
        {
            // A no-op when not scanning or after Dispose, so stopping twice is harmless.
            if (!IsScanning || _disposed)
                return;
            LastScanStopReason = stopReason;
            _stoppedScanStatus = _currentScanStatus;
            // When the link is disconnected, StopDiscover is skipped, since it presumably has no
            // link to reach.
            if (stopReason != ScanStopReason.NoahLinkDisconnected)
            {
                try
                {
                    //Note: When we are calling StopDiscover, Discover might throw a not-running-exeception. This must be
                    //      handled within Discover/StopDiscover method.
                    _extender.StopDiscover();
                }
                catch { }
            }

            try
            {
                // AfterScan and StopDiscover are each wrapped separately, so a failure in one does
                // not skip the rest of the stop. The status is still completed afterwards.
                _extenderHost.AfterScan(scanStopFinal);
                IsScanning = false;
            }
            catch { }

            _currentScanStatus?.ScanStopped(stopReason);
            _currentScanStatus = null;
        }
        
        private static void ValidateScanTimeout(TimeSpan timeout)
        {
            // The WaitIndefinitely value is allowed even if it is negative. Any other negative
            // timeout is rejected, and zero is allowed.
            if (timeout != CpdConsts.WaitIndefinitely && timeout.TotalMilliseconds < 0)
                throw new ArgumentOutOfRangeException(nameof(timeout), timeout, "timeout must be positive");
        }

        private static TimeSpan Max(TimeSpan val1, TimeSpan val2)
        {
            return val1 > val2 ? val1 : val2;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // The flag is set first, so callbacks still running see the disposed state and
                // bail out.
                _disposed = true;
                _currentScanStatus = null;
                FreeScanStopEvent();
                OnScanDeviceFound = null;
                OnScanTimeout = null;
            }
        }
    }
}
