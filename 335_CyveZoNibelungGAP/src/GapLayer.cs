/*
 * Runs BLE discovery by driving scan commands on the HCI layer and collecting the advertising
 * reports raised by HciEvents. Discover and DiscoverAsync both call SetScanParametersAndStartScan,
 * which resets the shared state: the per-address report dictionary, the callbacks, the target
 * addresses and the event to signal. Reports arrive through the HciEvents handler, which stores
 * them and sets that event when the callback or an address matches. Discover blocks on the event
 * until it is signalled or times out, then stops scanning and calls ScanHasFinished. After
 * DiscoverAsync, the caller ends the scan with StopDiscover.
 */
namespace CyveZo.Nibelung.GAP
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.ExceptionServices;
  using System.Threading;
  using Communication.Base.HCI;
  using Communication.Base.HCI.Advertising;
  using Communication.Base.HCI.Events;
  using Core;
  using Domain;
  using HCI;
  using HCI.Domain;
  using NLog;
  using global::Nibelung.Domain;

  public class GapLayer : IGapLayer, IDisposable
  {
    private readonly IHciLayer _hciLayer;
    private bool _disposed;

    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// SignalScanTimeout sets this to wake a blocked Discover. It is null during DiscoverAsync.
    /// </summary>
    private ManualResetEvent _discoverTimeoutEvent;
    private ConcurrentDictionary<Address, LeAdvertisingReportBase> _reportsFound;
    private List<Address> _advertisersToFind;
    private DiscoverCallback _userDiscoverCallback;
    private Action _userDiscoverStopCallback;

    /// <summary>
    /// _discoverRunning rejects a second start. _scanWasStopped is false only between a successful
    /// scan enable and DoStopScan, and a start is refused while it is false.
    /// </summary>
    private bool _discoverRunning;

    private readonly object _discoverLock = new object();
    private readonly object _stopScanLock = new object();
    private bool _scanWasStopped = true;

    public IHciEvents HciEvents { get; }

    public AdvertingEventTypeFilters EventFilter { get; set; }

    /// <summary>
    /// Mapping <see cref="AdvertisingEventType"/> to <see cref="AdvertingEventTypeFilters"/>
    /// </summary>
    private static readonly Dictionary<AdvertisingEventType, AdvertingEventTypeFilters>
      AdvertisingEventToTypeFilterMap
        = new Dictionary<AdvertisingEventType, AdvertingEventTypeFilters>
        {
          {AdvertisingEventType.ADV_DIRECT_IND, AdvertingEventTypeFilters.ConnectableDirectedAdvertising},
          {AdvertisingEventType.ADV_IND, AdvertingEventTypeFilters.ConnectableUndirectedAdvertising},
          {AdvertisingEventType.ADV_NONCONN_IND, AdvertingEventTypeFilters.NonConnectableUndirectedAdvertising},
          {AdvertisingEventType.ADV_SCAN_IND, AdvertingEventTypeFilters.ScannableUndirectedAdvertising},
          {AdvertisingEventType.SCAN_RSP, AdvertingEventTypeFilters.ScanResponse},
        };

    public GapLayer(IHciLayer hciLayer, IHciEvents hciEvents)
    {
      _hciLayer = hciLayer ?? throw new ArgumentNullException(nameof(hciLayer));
      HciEvents = hciEvents ?? throw new ArgumentNullException(nameof(hciEvents));

      HciEvents.OnReceivingAdvertisingReports += HciEventsOnReceivingAdvertisingReports;
      Logger.Debug("Instantiating GapLayer()");
    }

    public virtual DiscoverResult Discover(DiscoverConfig discoverConfig)
    {
      if (discoverConfig == null) throw new ArgumentNullException(nameof(discoverConfig));
      // -1 ms (WaitIndefinitely) is the lowest allowed timeout; -2 ms or less throws.
      if ((long)discoverConfig.Timeout.TotalMilliseconds < -1) throw new ArgumentOutOfRangeException(nameof(discoverConfig), "Timeout");
      if (_discoverRunning) throw new GapException("GAP Discover is already running");
      if (!_scanWasStopped) throw new InvalidOperationException("Discover: ScanWasStopped invalid state");

      lock (_discoverLock)
      {
        DumpDiscoverConfig(discoverConfig, false);

        bool timeout = false;

        // Created per call and handed to SetScanParametersAndStartScan, which stores it in
        // _discoverTimeoutEvent so the report handler can set it.
        var discoverTimeoutEvent = new ManualResetEvent(false);

        try
        {
          SetScanParametersAndStartScan(discoverConfig, discoverTimeoutEvent);

          discoverConfig.ScanRunningEvent.SafeSet();

          Logger.Debug("GAP: Starting Discover with a timeout of {0}", discoverConfig.Timeout == GapConsts.WaitIndefinitely ? "'Indefinitely'" : discoverConfig.Timeout.ToString());

          // True when the event was set by a matching report, StopDiscover or Dispose. False when
          // Timeout elapsed first.
          bool userDiscoverFinished = discoverTimeoutEvent.WaitOne(discoverConfig.Timeout);
          if (!userDiscoverFinished)
            timeout = true;

          Logger.Debug(userDiscoverFinished ? "GAP: Discover early termination (user aborted)" : "GAP: Discover timed out");
        }
        finally
        {
          // Runs even when starting the scan threw. DoStopScan sends scan disable only if enabling
          // had succeeded.
          DoStopScan();
          try
          {
            discoverTimeoutEvent.Dispose();
          }
          catch (Exception)
          {
          }

          // Invokes OnDiscoverStop and clears the running state. _reportsFound is kept, so
          // StopDiscover can still return it.
          ScanHasFinished();
        }

        // Holds the latest report per address, so a device heard many times appears once.
        return new DiscoverResult(_reportsFound.Values, timeout);
      }
    }

    public virtual void DiscoverAsync(DiscoverConfig discoverConfig)
    {
      // Null check must be OUT OF LOG, so that stack trace understands which method were called
      if (discoverConfig == null) throw new ArgumentNullException(nameof(discoverConfig));

      if (_discoverRunning) throw new GapException("Discover is already running");
      if (!_scanWasStopped) throw new InvalidOperationException("DiscoverAsync: ScanWasStopped invalid state");

      DumpDiscoverConfig(discoverConfig, true);

      lock (_discoverLock)
      {
        try
        {
          // No event is passed because nothing waits here. Matching reports therefore do not end
          // scanning; StopDiscover has to.
          SetScanParametersAndStartScan(discoverConfig, null);
        }
        catch (Exception e)
        {
          // Resets _discoverRunning so a retry is allowed, then rethrows with the original stack
          // trace.
          ScanHasFinished();
          ExceptionDispatchInfo.Capture(e).Throw();
        }
      }
    }

    // Only used for DiscoverAsync(). Discover() Is controlled by the Discover config parameters passed when it was called
    public virtual DiscoverResult StopDiscover()
    {
      if (_discoverRunning)
      {
        // Cleared first, so the report handler stops invoking the user callback while the stop
        // proceeds.
        _userDiscoverCallback = null;
        try
        {
          // Discover() method waiting for discoverTimeoutEvent will now exit, and will call DoStopScan() & ScanHasFinished()
          // otherwise if this came from a DiscoverAsync() request, it will call DoStopScan together with ScanHasFinished().
          SignalScanTimeout();

          // Need to stop scan here, since during DiscoverAsync, there is no thread waiting for the discover event
          DoStopScan();
        }
        finally
        {
          ScanHasFinished();
        }
      }

      // When no discovery runs, this returns the last run's reports, or an empty result if none
      // ever started. ScanTimeout is always false here.
      return new DiscoverResult(_reportsFound?.Values ?? Enumerable.Empty<LeAdvertisingReportBase>(), false);
    }

    public virtual bool MatchFilterEvent(AdvertisingEventType eventType)
    {
      // Event types missing from the map never match, and None matches nothing. For example,
      // ADV_IND with EventFilter set to ConnectableUndirectedAdvertising | ScanResponse gives
      // true.
      return AdvertisingEventToTypeFilterMap.TryGetValue(eventType, out var filterType) && EventFilter.HasFlag(filterType);
    }

    private void SetScanParametersAndStartScan(DiscoverConfig discoverConfig, ManualResetEvent timeoutEvent)
    {
      // Each run starts with an empty report set. _discoverRunning is set before the HCI calls, so
      // a failure leaves it true until the caller runs ScanHasFinished.
      _reportsFound = new ConcurrentDictionary<Address, LeAdvertisingReportBase>();

      _discoverRunning = true;
      _discoverTimeoutEvent = timeoutEvent;
      _advertisersToFind = discoverConfig.Advertisers?.ToList();
      _userDiscoverCallback = discoverConfig.OnDeviceFoundCallback;
      _userDiscoverStopCallback = discoverConfig.OnDiscoverStop;
      EventFilter = discoverConfig.EventFilter;

      var scanParamsResult = _hciLayer.LeSetScanParameters(discoverConfig.Active ? ScanType.Active : ScanType.Passive, discoverConfig.LeScanInterval, discoverConfig.LeScanWindow, discoverConfig.AddressType, discoverConfig.Filter);

      if (scanParamsResult.IsSuccess == false) throw new GapException("LeSetScanParameters fail: {0}", scanParamsResult);

      var scanEnableResult = _hciLayer.LeSetScanEnable(true, discoverConfig.DuplicateFiltering);
      if (scanEnableResult.IsSuccess == false) throw new GapException("LeSetScanEnable fail: {0}", scanEnableResult);

      // Set only after both HCI commands succeed, so a failed start leaves DoStopScan with nothing
      // to disable.
      _scanWasStopped = false;
    }

    private void ScanHasFinished()
    {
      // The stop callback runs before the fields are cleared. Once the targets and callback are
      // cleared, late reports are only recorded.
      _userDiscoverStopCallback?.Invoke();

      _userDiscoverStopCallback = null;
      _userDiscoverCallback = null;
      _advertisersToFind = null;
      _discoverRunning = false;
    }

    private static void DumpDiscoverConfig(DiscoverConfig discoverConfig, bool isAsync)
    {
      if (Logger.IsApiLogEnabled())
      {
        var header = "GAP Discover (async: " + (isAsync ? "yes" : "no") + "):";
        Logger.LogApiCall(header + Environment.NewLine + discoverConfig.ToString(null));
      }
    }

    private void HciEventsOnReceivingAdvertisingReports(object sender, AdvertisingReportEventArgs e)
    {
      // Reports are stored before any matching, so the report that ends discovery is in the
      // result.
      AddReports(e.Reports);

      // Copied to a local because StopDiscover may null the field on another thread.
      var callback = _userDiscoverCallback;
      if (callback != null)
      {
        foreach (var report in e.Reports)
        {
          // callback may be nullified from another thread while processing
          if (MatchFilterEvent(report.EventType) && callback(report))
          {
            // The first matching report signals and returns, skipping the callback for the rest of
            // the batch and the address check.
            SignalScanTimeout();
            return;
          }
        }
      }

      var advertiserAddresses = _advertisersToFind;
      if (advertiserAddresses != null)
      {
        foreach (var report in e.Reports)
        {
          // Each report from a listed address sets the event; setting it again is harmless.
          if (advertiserAddresses.Contains(report.Address))
          {
            SignalScanTimeout();
          }
        }
      }
    }

    private void AddReports(IEnumerable<LeAdvertisingReportBase> reports)
    {
      var reportsFound = _reportsFound;
      if (reportsFound == null) return;
      foreach (var report in reports)
      {
        // Keyed by address, so a newer report from the same device replaces the older one.
        reportsFound[report.Address] = report;
      }
    }

    private void DoStopScan()
    {
      // May be called from the HCI thread and the Discover thread.
      lock (_stopScanLock)
      {
        if (_scanWasStopped == false)
        {
          // The finally marks the scan stopped even if disabling throws, so the next Discover is
          // not refused by the _scanWasStopped check.
          try
          {
            _hciLayer.LeSetScanEnable(false, true);
          }
          finally
          {
            _scanWasStopped = true;
          }
        }
      }
    }

    private void SignalScanTimeout()
    {
      _discoverTimeoutEvent.SafeSet();
    }

    #region IDisposable
    protected virtual void Dispose(bool disposing)
    {
      if (disposing && !_disposed)
      {
        // Unsubscribes first so no new reports arrive, then signals so a blocked Discover returns
        // and stops the scan.
        HciEvents.OnReceivingAdvertisingReports -= HciEventsOnReceivingAdvertisingReports;
        SignalScanTimeout();
        _disposed = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

  }
}
