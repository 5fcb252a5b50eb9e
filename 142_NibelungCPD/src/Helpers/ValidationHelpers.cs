/*
 * Rejects an IRK unless it is a non-null 16-byte array with at least one non-zero byte, throwing
 * ArgumentNullException or ArgumentException.
 */
using System;
using System.Linq;

namespace Nibelung.CPD.Helpers
{
    internal static class ValidationHelpers
    {
        public static void CheckValidIrk(byte[] irk)
        {
            if (irk == null)
                throw new ArgumentNullException(nameof(irk));

            if (irk.Length != 16)
                throw new ArgumentException("Must be 16 bytes", nameof(irk));

            if (irk.All(c => c == 0))
                throw new ArgumentException("IRK cannot be all-zero's", nameof(irk));
        }
    }
}
