namespace CyveZo.Nibelung.GAP
{
  using System;
  using Communication.Base.HCI;
  using Communication.Base.HCI.Advertising;
  using Domain;

  /// <summary>
  /// Implements GAP Discovery Process methods (device discovery that are not connection specific)
  /// </summary>
  /// <remarks>These helpers do not interact with Bonded devices</remarks>
  public interface IGapLayer
  {
    /// <summary>
    /// Source of the advertising report events this layer listens to.
    /// </summary>
    IHciEvents HciEvents { get; }

    /// <summary>
    /// Gets or sets <see cref="AdvertingEventTypeFilters"/> used when passing current <see cref="DiscoverConfig"/>
    /// </summary>
    AdvertingEventTypeFilters EventFilter { get; set; }

    /// <summary>
    /// Starts GAP discovery process with provided config. Returns when <see cref="DiscoverConfig.Timeout"/> expires, or a device was found that matches <see cref="DiscoverConfig.Advertisers"/> address or <see cref="DiscoverCallback"/> callback.
    /// </summary>
    /// <param name="discoverConfig"><see cref="DiscoverConfig"/></param>
    /// <returns><see cref="DiscoverResult"/></returns>
    /// <exception cref="ArgumentNullException"><paramref name="discoverConfig"/> NULL</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="discoverConfig"/> Timeout</exception>
    /// <exception cref="InvalidOperationException">Internal state is invalid (should never happen)</exception>
    /// <exception cref="GapException"><list type="bullet">
    /// <item>Discover() is already running.</item>
    /// <item>Set scan parameters fails.</item>
    /// </list></exception>
    DiscoverResult Discover(DiscoverConfig discoverConfig);

    /// <summary>
    /// Starts GAP discovery process with provided config. Returns immediately.
    /// </summary>
    /// <param name="discoverConfig"><see cref="DiscoverConfig"/></param>
    /// <exception cref="ArgumentNullException"><paramref name="discoverConfig"/> NULL</exception>
    /// <exception cref="InvalidOperationException">Internal state is invalid (should never happen)</exception>
    /// <exception cref="GapException"><list type="bullet">
    /// <item>DiscoverAsync() is already running.</item>
    /// <item>Set scan parameters fails.</item>
    /// </list></exception>
    void DiscoverAsync(DiscoverConfig discoverConfig);

    /// <summary>
    /// Signals GAP Discovery must stop as soon as possible. Results for the initial call to <see cref="Discover"/> or <see cref="DiscoverAsync"/>.
    /// </summary>
    /// <returns></returns>
    DiscoverResult StopDiscover();

    /// <summary>
    ///  Returns true when filter mask contains the <paramref name="eventType"/> value.
    /// </summary>
    /// <param name="eventType"></param>
    /// <returns></returns>
    bool MatchFilterEvent(AdvertisingEventType eventType);
  }
}
