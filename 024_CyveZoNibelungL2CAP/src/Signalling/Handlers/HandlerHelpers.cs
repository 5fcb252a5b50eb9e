/*
 * Hands out signalling identifiers from a caller-owned counter under a caller-supplied lock,
 * cycling from 1 to 255 and never returning 0.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    internal static class HandlerHelpers
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte GetNextIdentifier(object identifierLock, ref byte identifier)
        {
            lock (identifierLock)
            {
                identifier++;
                // The byte wraps from 255 to 0, and 0 is then replaced by 1.
                if (identifier == 0x00)
                    identifier = 0x01; // 0 is not allowed
                return identifier;
            }
        }
    }
}
