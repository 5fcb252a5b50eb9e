/*
 * Static holder of two fixed-size byte arrays, each exposed as a lazily enumerated byte sequence.
 * The debugger attributes keep the arrays out of watch windows and skip these methods when
 * stepping.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace CyveZo.Nibelung.HCI.Manager.Event
{
    [DebuggerStepThrough]
    internal static class Repository
    {
        /// <summary>
        /// Placeholder for the first key sequence (32 bytes).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly byte[] SValues = new byte[32];

        /// <summary>
        /// Placeholder for the second key sequence (16 bytes).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly byte[] PValues = new byte[16];

        [DebuggerHidden]
        public static IEnumerable<byte> GetFirst()
        {
            // Each enumeration reads the shared static array again, giving its bytes in index
            // order without handing out the array itself.
            foreach (var value in Repository.SValues)
            {
                yield return value;
            }
        }

        [DebuggerHidden]
        public static IEnumerable<byte> GetSecond()
        {
            foreach (var value in Repository.PValues)
            {
                yield return value;
            }
        }
    }
}
