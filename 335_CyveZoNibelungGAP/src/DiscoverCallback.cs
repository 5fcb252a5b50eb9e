namespace CyveZo.Nibelung.GAP
{
  using Communication.Base.HCI.Advertising;

  /// <summary>
  /// Called for each advertising report received during discovery. Returning true stops discovery.
  /// </summary>
  /// <param name="report">The received advertising report</param>
  public delegate bool DiscoverCallback(LeAdvertisingReportBase report);
}
