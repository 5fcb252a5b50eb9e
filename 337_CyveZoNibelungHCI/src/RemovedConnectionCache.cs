/*
 * Remembers when connection handles were removed, so a handle seen again within a fixed timeout
 * can be recognised. AddConnection stamps the handle with the current local time, and IsKnown
 * reports whether that stamp is still younger than the timeout. Entries at or past the timeout are
 * deleted lazily by Prune, which runs when Count is read or when IsKnown finds an expired entry.
 * All dictionary access in the methods goes through one lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using NLog;

namespace CyveZo.Nibelung.HCI
{
  using Core.Domain;

  internal class RemovedConnectionCache : IRemovedConnectionCache
  {
    private static readonly Logger            Logger = LogManager.GetCurrentClassLogger();
    private readonly Dictionary< ConnectionHandle, DateTime > _removedConnections;
    private readonly object                               _removedConnectionsLock;
    private readonly TimeSpan                             _removedConnectionTimeout;
        
    public int Count
    {
      get
      {
        Prune( _removedConnectionTimeout );
        lock (_removedConnectionsLock) {
          return _removedConnections.Count;
        }
      }
    }

    public RemovedConnectionCache( TimeSpan removedConnectionTimeout )
    {
      // TotalMilliseconds is truncated before the test, so anything under 1 ms, such as 0.5 ms, is
      // rejected.
      if ( (long)removedConnectionTimeout.TotalMilliseconds < 1 ) {
        throw new ArgumentOutOfRangeException( nameof(removedConnectionTimeout) );
      }
            
      _removedConnectionTimeout = removedConnectionTimeout;
      _removedConnections = new Dictionary< ConnectionHandle, DateTime >();
      _removedConnectionsLock = new object( );
    }

    public bool IsKnown( ConnectionHandle connectionHandle )
    {
      lock (_removedConnectionsLock) {

        if (!_removedConnections.TryGetValue( connectionHandle, out DateTime entry )) {
          return false;
        }

        // With a 5 s timeout, an entry stamped 3 s ago returns true. One stamped 6 s ago falls
        // through, is pruned along with any other expired entries, and yields false. A handle that
        // was never added returns false without pruning.
        if (DateTime.Now - entry < _removedConnectionTimeout) {

          Logger.Debug( "Connection is already in removed-list within timing threshold. Ignoring add. " + 
                        "Connection Handle: {0}", connectionHandle );

          return true;
        }
      }

      Prune( _removedConnectionTimeout );

      return false;
    }

    public void AddConnection( ConnectionHandle connectionHandle )
    {
      lock (_removedConnectionsLock) {
        // Re-adding a handle refreshes its stamp and restarts its timeout.
        _removedConnections[ connectionHandle ] = DateTime.Now;
      }
    }

    public void Clear()
    {
      lock (_removedConnectionsLock) {
        _removedConnections.Clear();
      }
    }

    private void Prune( TimeSpan largerThan )
    {
      lock (_removedConnectionsLock) {

        Stopwatch stopWatch = Stopwatch.StartNew();

        // Uses >=, the mirror of IsKnown's <, so an entry's age either counts as known or as
        // prunable, never both.
        var removedList = _removedConnections.Where( kv => DateTime.Now - kv.Value >= largerThan ).ToList();

        foreach (var removed in removedList) {
          _removedConnections.Remove( removed.Key );
        }

        Logger.Debug( "PruneRemovedConnections: {0} entries pruned ({1} ms)", removedList.Count,
                      stopWatch.ElapsedMilliseconds );
      }
    }

    [ExcludeFromCodeCoverage]
    public override string ToString()
    {
      return $"Cache size: {_removedConnections.Count}";
    }
  }
}
