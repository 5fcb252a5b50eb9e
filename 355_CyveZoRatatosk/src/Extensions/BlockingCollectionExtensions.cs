/*
 * Lets a caller mark a blocking collection complete for adding without checking it first: a null
 * collection is ignored, and an ObjectDisposedException from a disposed one is swallowed.
 */
using System.Collections.Concurrent;

namespace CyveZo.Ratatosk.Extensions
{
    internal static class BlockingCollectionExtensions
    {
        public static void SafeCompleteAdding<T>(this BlockingCollection<T> blockingCollection)
        {
            if (blockingCollection == null)
            {
                return;
            }
            try
            {
                blockingCollection.CompleteAdding();
            }
            catch (System.ObjectDisposedException)
            {
            }
        }
    }
}
