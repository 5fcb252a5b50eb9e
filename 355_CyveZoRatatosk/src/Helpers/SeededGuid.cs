/*
 * Produces reproducible Guids from a seeded Random: the same seed yields the same sequence, and
 * each Guid is built from 16 random bytes.
 */
using System;

namespace CyveZo.Ratatosk.Helpers
{
    internal class SeededGuid
    {
        private readonly Random _rnd;

        public SeededGuid(int seed)
        {
            _rnd = new Random(seed);
        }

        public Guid NewGuid()
        {
            var guidData = new byte[16];
            _rnd.NextBytes(guidData);
            return new Guid(guidData);
        }

        public static Guid NewGuidFromSeed(int seed)
        {
            // Returns only the first Guid of the seed's sequence, so equal seeds give equal
            // results.
            return new SeededGuid(seed).NewGuid();
        }
    }
}
