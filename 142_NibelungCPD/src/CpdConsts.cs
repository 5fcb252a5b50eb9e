/*
 * Collects fixed defaults for waiting, LE scanning, connection-oriented channel setup and SMP
 * bonding. Scan timings are converted once, at type initialisation, from milliseconds into 0.625
 * ms controller units.
 */
using System;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.GAP.Domain;
using CyveZo.Nibelung.HCI.Domain;

namespace Nibelung.CPD
{
    public static class CpdConsts
    {
        /// <summary>
        /// A span of -1 ms is the .NET convention for an infinite wait, the same value as
        /// Timeout.InfiniteTimeSpan.
        /// </summary>
        public static readonly TimeSpan WaitIndefinitely = TimeSpan.FromMilliseconds(-1);
        
        public static class Scan
        {
            // All intervals and windows are specified in 0.625 ms units.
            public static readonly ushort ScanInterval = MsMuConverter.ToMu((ushort)60);
            /// <summary>
            /// With 0.625 ms units, the 60 ms interval becomes 96 units and the 30 ms window
            /// becomes 48, so the controller listens half of each interval.
            /// </summary>
            public static readonly ushort ScanWindow = MsMuConverter.ToMu((ushort)30);

            /// <summary>
            /// 18.75 ms becomes 30 units. The window equals the interval, so fast scanning listens
            /// continuously.
            /// </summary>
            public static readonly ushort ScanFastInterval = (ushort)MsMuConverter.ToMu(18.75);
            public static readonly ushort ScanFastWindow = (ushort)MsMuConverter.ToMu(18.75);

            public static readonly FilterPolicy FilterPolicy = FilterPolicy.AcceptAll;
            public static readonly FilterPolicy FilterPolicyWithWhiteList = FilterPolicy.AcceptOnlyWhiteList;

            public static readonly AdvertingEventTypeFilters AdvertingEventTypeFilters = AdvertingEventTypeFilters.All;
        }

        public static class ConnectionOrientedChannels
        {
            public static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(60);
        }

        internal static class BondingDefaults
        {
            /// <summary>
            /// Min and max are both 16, so pairing accepts only the full 16-byte key size.
            /// </summary>
            public const int MinKeySize = 16;
            public const int MaxKeySize = 16;
            public const IoCapabilities DefaultCapabilities = IoCapabilities.NoInputNoOutput;
            /// <summary>
            /// This is the alternative to NoInputNoOutput when a passcode is to be shown.
            /// </summary>
            public const IoCapabilities WithPasscodeCapabilities = IoCapabilities.DisplayOnly;
            public const bool RequestBonding = true;
            public const OobDataFlags OobDataFlags = CyveZo.Nibelung.Communication.Base.SMP.OobDataFlags.OobAuthNotPresent;
            public const bool UseSecureConnections = true;
        }
    }
}
