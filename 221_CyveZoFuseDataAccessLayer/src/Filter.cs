using System.Collections.Generic;
using System.Numerics;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DataAccessLayer
{
    /// <summary>
    /// The power platform, form factor and BR masks the loader selects a product's data by;
    /// -1 sets every bit (every value).
    /// </summary>
    public class Filter : IFilters
    {
        public Filter(BigInteger pp, BigInteger ff, BigInteger br)
        {
            lPP = pp;
            lFF = ff;
            lBR = br;
        }

        public BigInteger lPP { get; set; }
        public BigInteger lFF { get; set; }
        public long lEV { get; set; }
        public BigInteger lBR { get; set; }
    }

    internal static class FilterChannels
    {
        extension(IFilters filter)
        {
            /// <summary>
            /// This version's products carry no channel count, so every filter takes every
            /// channel, as -1 does for the masks.
            /// </summary>
            public IEnumerable<BigInteger> Channels => new BigInteger[] { BigInteger.MinusOne };
        }
    }
}
