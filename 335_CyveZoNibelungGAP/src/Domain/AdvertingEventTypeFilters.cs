namespace CyveZo.Nibelung.GAP.Domain
{
  using System;

  /// <summary>
  /// Control which type of advertising events will be received by <see cref="IGapLayer.Discover"/> or <see cref="IGapLayer.DiscoverAsync"/>
  /// Maps <see cref="CyveZo.Nibelung.Communication.Base.HCI.Advertising.AdvertisingEventType"/> with exception of <see cref="CyveZo.Nibelung.Communication.Base.HCI.Advertising.AdvertisingEventType.ScanRequest"/>, which is not implemented.
  /// </summary>
  /// <remarks>This filter does not influence the list of reports returned by <see cref="IGapLayer.Discover"/> or <see cref="DiscoverResult"/>. Instead it controls when discovery exits when using the <see cref="DiscoverConfig.OnDeviceFoundCallback"/>.
  /// 
  /// Filtering when using the <see cref="DiscoverConfig.OnDeviceFoundCallback"/> is important to make <see cref="DiscoverConfig.OnDeviceFoundCallback"/> exit when it finds a matching advertising report.</remarks>
  [Flags]
  public enum AdvertingEventTypeFilters
  {
    /// <summary>
    /// With None set, OnDeviceFoundCallback is never called.
    /// </summary>
    None = 0,
    /// <summary>
    /// Single-bit values so filters can be combined with bitwise OR and tested with HasFlag.
    /// </summary>
    ConnectableUndirectedAdvertising = (1 << 0),
    ConnectableDirectedAdvertising = (1 << 1),
    ScannableUndirectedAdvertising = (1 << 2),
    NonConnectableUndirectedAdvertising = (1 << 3),
    ScanResponse = (1 << 4),
    /// <summary>
    /// Covers every mapped event type; scan requests have no flag and never match.
    /// </summary>
    All = ConnectableUndirectedAdvertising | ConnectableDirectedAdvertising | ScannableUndirectedAdvertising | NonConnectableUndirectedAdvertising | ScanResponse
  }
}
