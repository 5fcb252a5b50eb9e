/*
 * Wraps BlockingCollection calls so that a null, disposed or completed collection becomes a silent
 * no-op instead of an exception. Producers can then call these during shutdown without
 * coordinating with whoever completes or disposes the collection.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace CyveZo.Nibelung.Core
{
    internal static class BlockingCollectionExtensions
    {
        public static void SafeCompleteAdding<T>(this BlockingCollection<T> blockingCollection)
        {
            if (blockingCollection == null)
            {
                return;
            }

            // Swallowing ObjectDisposedException lets shutdown code complete adding even after the
            // collection has been disposed.
            try
            {
                blockingCollection.CompleteAdding();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public static void SafeAdd<T>(this BlockingCollection<T> blockingCollection, T obj)
        {
            if (blockingCollection == null)
            {
                return;
            }

            blockingCollection.SafeAdd(obj, CancellationToken.None);
        }

        public static void SafeAdd<T>(this BlockingCollection<T> blockingCollection, T obj, CancellationToken token)
        {
            if (blockingCollection == null)
            {
                return;
            }

            // The item is silently dropped when the token is cancelled, the collection is disposed
            // or adding is complete, so the caller cannot tell whether it was queued. On a
            // bounded, full collection Add blocks until space frees or the token fires.
            try
            {
                blockingCollection.Add(obj, token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
                // Throws if CompleteAdding was called
            }
        }
    }
}
