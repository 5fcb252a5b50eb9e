/*
 * Records the handles of removed connections so that IsKnown can recognise them later; Clear
 * empties the cache.
 */
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI
{
    public interface IRemovedConnectionCache
    {
        int Count { get; }

        bool IsKnown(ConnectionHandle connectionHandle);
        void AddConnection(ConnectionHandle connectionHandle);

        void Clear();
    }
}
