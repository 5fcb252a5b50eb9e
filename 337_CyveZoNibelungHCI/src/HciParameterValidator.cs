/*
 * Checks LE scan and connection parameters against fixed bounds before they are used, throwing
 * ArgumentOutOfRangeException that names the first parameter to fail. A call that returns without
 * throwing means every check passed. The checks run in a set order, so when several values are
 * bad, only the earliest failing check is reported.
 */
using System;

namespace CyveZo.Nibelung.HCI
{
  using HCI;

  internal static class HciParameterValidator
  {
    /// <summary>
    /// Both values must lie in 4 to 16384 inclusive, and the window may not exceed the interval;
    /// equal values pass. For example, interval 16 with window 16 passes, while interval 16 with
    /// window 20 fails on the last check.
    /// </summary>
    public static void ValidateScanParameters( ushort leScanInterval, ushort leScanWindow )
    {
      if (leScanInterval < 4 || leScanInterval > 16384 ) {
        throw new ArgumentOutOfRangeException( nameof(leScanInterval),
                                               string.Format( "leScanInterval: Valid range is {0} - {1}",
                                                              4, 16384 ) );
      }

      if (leScanWindow < 4 || leScanWindow > 16384 ) {
        throw new ArgumentOutOfRangeException( nameof(leScanWindow),
                                               string.Format( "leScanWindow: Valid range is {0} - {1}",
                                                              4, 16384 ) );
      }

      if (leScanWindow > leScanInterval) {
        throw new ArgumentOutOfRangeException( nameof(leScanWindow),
                                               "leScanWindow cannot be greater than leScanInterval" );
      }
    }

    /// <summary>
    /// The order of checks decides which error is reported: min 4000 with max 3500 fails the
    /// min-not-above-max check before either range check, even though both are above 3200.
    /// minCeLength and maxCeLength are only compared with each other and get no range check.
    /// </summary>
    public static void ValidateConnectionParameters( ushort connIntervalMin, ushort connIntervalMax, ushort connLatency,
                                                     ushort supervisionTimeout,
                                                     ushort minCeLength, ushort maxCeLength )
    {
      ushort signedSupEventTimeout = supervisionTimeout;
      if (connIntervalMin > connIntervalMax) {
        throw new ArgumentOutOfRangeException( nameof(connIntervalMin),
                                               "connIntervalMin must be less or equal to connIntervalMax" );
      }
            
      if (connIntervalMin < 6 || connIntervalMin > 3200 ) {
        throw new ArgumentOutOfRangeException( nameof(connIntervalMin),
                                               string.Format( "connIntervalMin: Valid range is {0} ms - {1} ms",
                                                              6, 3200 ) );
      }
            
      if (connIntervalMax < 6 || connIntervalMax > 3200) {
        throw new ArgumentOutOfRangeException( nameof(connIntervalMax),
                                               string.Format( "connIntervalMax: Valid range is {0} ms - {1} ms",
                                                              6, 3200 ) );
      }
            
      if (minCeLength > maxCeLength) {
        throw new ArgumentOutOfRangeException( nameof(minCeLength),
                                               "minCeLength cannot be greater than maxCeLength" );
      }

      // Bit 15 of connLatency is cleared before the comparison, so that bit never causes a
      // failure: 0x8005 is compared as 5 and passes, while 0x0200 is 512 and fails.
      if ( ( connLatency & ~0x8000 ) > 499 ) {
        throw new ArgumentOutOfRangeException( nameof(connLatency),
                                               string.Format( "connLatency: Maximum value is {0} ms",
                                                              499 ) );
      }
            
      if (signedSupEventTimeout < 10 || signedSupEventTimeout > 3200) {
        throw new ArgumentOutOfRangeException( nameof(supervisionTimeout),
                                               string.Format( "supervisionTimeout: Valid range is {0}x10 ms to {1}x10 ms (value: {2}x10 ms)",
                                                              10, 3200, signedSupEventTimeout ) );
      }
    }
  }
}
