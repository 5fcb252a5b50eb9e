/*
 * Combines advertising reports with the scan responses from the same address when merging is
 * enabled. Scan responses and other reports are cached per address in two tables, keyed by the
 * hash code of the address bytes string. A merged report is produced only when a scan response
 * arrives and advertising data for that address is already cached. Directed and non-connectable
 * reports pass straight through, and with merging disabled every report is returned unchanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using NLog;
using Nibelung.Domain; 
using Nibelung.Domain.DataTypes;

namespace CyveZo.Nibelung.HCI
{
  using Communication.Base.HCI.Advertising;

  public class ScanReportMerger
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
    /// <summary>
    /// Keeps the latest data types per address; entries stay after a merge and are only overwritten
    /// or emptied by Clear.
    /// </summary>
    private readonly ConcurrentDictionary< int, DecodedDataTypes > _cachedAdvReports;
    private readonly ConcurrentDictionary< int, DecodedDataTypes > _cachedScanReports;

    public ScanReportMerger()
    {
      _cachedScanReports = new ConcurrentDictionary< int, DecodedDataTypes >();
      _cachedAdvReports = new ConcurrentDictionary< int, DecodedDataTypes >();
    }

    public void Clear()
    {
      Logger.Debug( "Clearing merged scan reports" );

      _cachedScanReports.Clear();
      _cachedAdvReports.Clear();
    }

    public List< LeAdvertisingReportBase > MergeLeAdvertisingReports(
      IEnumerable< LeAdvertisingReport > reports, bool scanMergeEnabled )
    {
      if (reports == null) {
        throw new ArgumentNullException( nameof(reports) );
      }
            
      var mergedReports = new List< LeAdvertisingReportBase >();

      if (scanMergeEnabled) {

        foreach (LeAdvertisingReport report in reports) {
            
          if ( Logger.IsDebugEnabled ) {
            Logger.Debug( "Advertising report received:\r\n{0}", report );
          }
                
          LeAdvertisingReport mergedReport = MergeReports( report );
                
          if (mergedReport != null) {
            mergedReports.Add( mergedReport );
          }
        }
      } else {
        mergedReports.AddRange( reports );
      }

      return mergedReports;
    }

    /// <summary>
    /// Returns null for every report that does not complete a merge. For example, ADV_IND then
    /// SCAN_RSP from one address: the first call returns null and the second returns a report
    /// combining both. If the SCAN_RSP comes first, both calls return null, since only a scan
    /// response can trigger a merge.
    /// </summary>
    internal LeAdvertisingReport MergeReports( LeAdvertisingReport report )
    {
      if (report == null) {
        throw new ArgumentNullException( nameof(report) );
      }

      switch (report.EventType) {
        case AdvertisingEventType.ADV_DIRECT_IND:
        case AdvertisingEventType.ADV_NONCONN_IND:
          return report;

        case AdvertisingEventType.SCAN_RSP:
          var scanReportKey = report.Address.AddressBytesAsString().GetHashCode();
          _cachedScanReports[ scanReportKey ] = new DecodedDataTypes( report.DataTypes.Items );
          break;
                
        default:
          var advReportKey = report.Address.AddressBytesAsString().GetHashCode();
          _cachedAdvReports[ advReportKey ] = new DecodedDataTypes( report.DataTypes.Items );
          break;
      }

      int key = report.Address.AddressBytesAsString().GetHashCode();

      if ( _cachedAdvReports.TryGetValue( key, out var advReport ) && 
           _cachedScanReports.TryGetValue( key, out var scanReport ) &&
           report.EventType == AdvertisingEventType.SCAN_RSP ) {

        Dictionary< string, BaseDataType[] > items = DecodedDataTypes.MergeDataTypes( advReport.Items, scanReport.Items );

        // The merged report takes its event type, address, RSSI, raw data and packet info from the
        // scan response; only the data types are combined.
        return new LeAdvertisingReport( report.EventType, report.Address, report.RSSI, new DecodedDataTypes( items ),
                                        report.GetRawData(), report.PacketInfo );
      }

      return null;
    }
  }
}
