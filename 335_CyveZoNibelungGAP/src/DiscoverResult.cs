namespace CyveZo.Nibelung.GAP
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using Communication.Base.HCI.Advertising;
  using global::Nibelung.Domain;

  /// <summary>
  /// Snapshot of the reports collected by one discovery run, keyed by advertiser so each address
  /// appears once with its latest report.
  /// </summary>
  public class DiscoverResult
  {
    /// <summary>
    /// When true, discovery was terminated due to timeout
    /// </summary>
    public bool ScanTimeout { get; }

    /// <summary>
    ///  Collection of advertising reports (may be empty)
    /// </summary>
    public IReadOnlyCollection<LeAdvertisingReportBase> BleReports { get; }

    /// <summary>
    /// True when <see cref="BleReports"/> is NOT empty
    /// </summary>
    public bool Any => BleReports.Any();

    /// <summary>
    /// Creates an instance
    /// </summary>
    /// <param name="reports">Collection of reports (may be empty)</param>
    /// <param name="scanTimeout">When true, discovery was terminated due to timeout</param>
    /// <exception cref="ArgumentNullException"></exception>
    public DiscoverResult(IEnumerable<LeAdvertisingReportBase> reports, bool scanTimeout)
    {
      // Null is rejected so that BleReports and Any can never throw; an empty sequence is valid
      // and yields Any == false.
      if (reports == null) throw new ArgumentNullException(nameof(reports));
      // Copied into a list so later changes to the live report dictionary do not alter this
      // result.
      BleReports = reports.ToList();
      ScanTimeout = scanTimeout;
    }

    /// <summary>
    /// Report text comes from each report's own ToString; an empty collection leaves the reports
    /// part blank.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public override string ToString()
    {
      var reports = string.Join(", ", BleReports);
      return $"Timeout: {ScanTimeout}, reports: {reports}";
    }
  }
}
