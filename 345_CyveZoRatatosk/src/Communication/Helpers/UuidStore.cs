/*
 * Caches parsed Uuid values by their string form in a static thread-safe dictionary, so repeated
 * lookups reuse the stored value instead of parsing again.
 */
using System.Collections.Concurrent;

namespace CyveZo.Ratatosk.Communication.Helpers
{
    using CyveZo.XPlatform.Ble.Contracts;

    internal class UuidStore
    {
        private static readonly ConcurrentDictionary<string, Uuid> UuidMapper = new ConcurrentDictionary<string, Uuid>();

        public static Uuid Resolve(string uuid)
        {
            return UuidMapper.GetOrAdd(uuid, c => Uuid.Parse(c));
        }
    }
}
