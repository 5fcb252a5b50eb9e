/*
 * Writes the whole array at the stream's current position and advances it; this appends only when
 * the position is at the end, and otherwise overwrites. A null stream or array throws
 * ArgumentNullException.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace CyveZo.Nibelung.Core
{
    internal static class MemoryStreamExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Append(this MemoryStream stream, byte[] values)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if(values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            stream.Write(values, 0, values.Length);
        }
    }
}
