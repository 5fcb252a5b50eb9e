namespace CyveZo.Fuse.DeviceAccessLayer
{
    using System;
    using CyveZo.Ratatosk;
    using CyveZo.Ratatosk.Product;

    /// <summary>
    /// The cookie the fitting software writes into a connected instrument (its storage identifier's host
    /// bonding cookie): an instrument still holding the cookie written last has not changed since.
    /// </summary>
    internal class RatatoskInstrumentCookie
    {
        private static readonly Random _Random = new Random();

        public short Value { get; set; }

        /// <summary>
        /// A new cookie, never 0 (the value of an instrument no cookie was written to).
        /// </summary>
        public static short GenerateNewCookie()
        {
            lock (_Random)
            {
                return (short)_Random.Next(1, short.MaxValue);
            }
        }
    }

    internal static class HearingInstrumentCookieExtensions
    {
        public static short ReadCookie(this HearingInstrument hearingInstrument, Channel channel)
        {
            var storageIdentifier = hearingInstrument.StorageLayout.StorageIdentifier;
            storageIdentifier.Read(channel);
            return storageIdentifier.HostBondingCookie;
        }

        public static void WriteCookie(this HearingInstrument hearingInstrument, Channel channel, short cookie)
        {
            var storageIdentifier = hearingInstrument.StorageLayout.StorageIdentifier;
            storageIdentifier.HostBondingCookie = cookie;
            storageIdentifier.Write(channel);
        }
    }
}
