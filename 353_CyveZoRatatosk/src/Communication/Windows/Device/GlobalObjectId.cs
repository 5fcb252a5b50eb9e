/*
 * Hands out process-wide numeric ids from one shared counter; Interlocked.Increment stops
 * concurrent calls from getting the same value, the first id is 1, and the object is only
 * null-checked, so each call yields a new id.
 */
using System;
using JetBrains.Annotations;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    internal static class GlobalObjectId
    {
        private static long _lastObjectId;

        /// <exception cref="ArgumentNullException"><paramref name="obj"/> is <see langword="null"/>.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("obj:null => halt")]
        public static long GetObjectId(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            return Interlocked.Increment(ref _lastObjectId);
        }
    }
}
