namespace CyveZo.Nibelung.GAP
{
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Threading;
  using HCI.Domain;
  using Core;
  using Domain;
  using global::Nibelung.Domain;

  /// <summary>
  /// Controls GAP Discovery behaviour.
  /// This is the basis for which GAP Observers and GAP Discovery Procedures are implemented.
  /// </summary>
  [ExcludeFromCodeCoverage]
  public class DiscoverConfig
  {
    /// <summary>
    /// Gets or sets scan interval in 0.625 ms units (range: 4 - 16384)
    /// </summary>
    public ushort LeScanInterval { get; set; }

    /// <summary>
    ///  Gets or sets scan window in 0.625 ms units (range: 4 - 16384)
    /// </summary>
    public ushort LeScanWindow { get; set; }

    /// <summary>
    /// Controls Active/Passive scan. 
    /// Passive : No scan requests are sent(so no additional information from other nodes)
    /// Active : for each received advertising event a scan request is sent
    /// </summary>
    public bool Active { get; set; }

    /// <summary>
    /// If true, repeated advertising events will be filtered out
    /// </summary>
    public bool DuplicateFiltering { get; set; }

    /// <summary>
    /// Which random address to use
    /// </summary>
    public OwnAddressType AddressType { get; set; }

    /// <summary>
    /// Filter in/out advertising events
    /// </summary>
    public FilterPolicy Filter { get; set; }

    /// <summary>
    /// Optional timeout for the discovery process. Supports infinite time (<see cref="GapConsts.WaitIndefinitely"/>)
    /// </summary>
    public TimeSpan Timeout { get; set; }

    /// <summary>
    /// Optional filter for specific Advertising events (i.e. ConnectableDirectedAdvertising in the paring scenario).
    /// </summary>
    public AdvertingEventTypeFilters EventFilter { get; set; }

    /// <summary>
    /// Optional array of addresses. When set, Discovery will exit after an advertising event was received from one of the addresses in this array. Only relevant when <see cref="Filter"/> is set to a non-white-list value.
    /// </summary>
    public Address[] Advertisers { get; set; }

    /// <summary>
    ///  When provided, this event is SET after scanning has started.
    /// </summary>
    public ManualResetEvent ScanRunningEvent { get; set; }

    /// <summary>
    /// Callback that is called for each advertising event received during discovery. As long as no advertising event arrives from that device, the GAP layer will continue to discover.
    /// If the delegated method returns true, discovery will be stopped.
    /// </summary>
    public DiscoverCallback OnDeviceFoundCallback { get; set; }

    /// <summary>
    /// Called after scanning has stopped
    /// </summary>
    public Action OnDiscoverStop { get; set; }

    /// <summary>
    /// Summary line used when the config is logged or shown in a debugger; the full parameter dump
    /// comes from the overload below.
    /// </summary>
    public override string ToString()
    {
      return ToString("DiscoverConfig");
    }

    /// <summary>
    /// Formats every setting as name/value pairs under the given header. Interval and window are
    /// shown both in raw units and in milliseconds, e.g. 16 units is 10.00 ms at 0.625 ms per unit.
    /// </summary>
    public string ToString(string header)
    {
      // An indefinite timeout is printed as text rather than as a negative TimeSpan, and the reset
      // event and callback are reported only as present or absent.
      return ApiLoggingHelpers.DumpParms(header,
        "ScanInterval", $"{LeScanInterval} mu ({MsMuConverter.ToMs(LeScanInterval):0.00} ms)",
        "ScanWindow", $"{LeScanWindow} mu ({MsMuConverter.ToMs(LeScanWindow):0.00} ms)",
        "Active", Active,
        "DuplicateFiltering", DuplicateFiltering,
        "AddressType", AddressType,
        "Filter", Filter,
        "Timeout", Timeout == GapConsts.WaitIndefinitely ? "Indefinitely" : Timeout.ToString(),
        "EventFilter", EventFilter,
        "Advertisers", Advertisers == null ? "<none>" : string.Join(", ",Advertisers.ToList().ConvertAll(a=>a.AddressBytesAsString())),
        "ScanRunningEvent", ScanRunningEvent == null ? "<none>" : "yes",
        "Callback", OnDeviceFoundCallback == null ? "<none>" : "yes"
      );
    }
  }
}
