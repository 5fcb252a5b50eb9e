/*
 * Cancels a token source, or reads its token, while tolerating null and disposed sources, so
 * shutdown code can call these in any order.
 */
using System;
using System.Threading;

namespace CyveZo.Ratatosk.Extensions
{
    internal static class CancellationTokenSourceExtensions
    {
        public static void SafeCancel(this CancellationTokenSource cts, bool eatAggregateException = false)
        {
            if (cts == null)
            {
                return;
            }
            // Reads the source's private disposed flag through ReflectionHelper and returns early
            // when it is set; the ObjectDisposedException catch below remains as a second guard.
            var disposed = ReflectionHelper.GetPrivateField<bool>(cts, "m_disposed", true);
            if (disposed)
            {
                return;
            }
            try
            {
                // Cancel runs registered callbacks and can throw AggregateException from them;
                // that exception is swallowed only when eatAggregateException is true, otherwise
                // it propagates.
                cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (AggregateException) when (eatAggregateException)
            {
            }
        }

        public static CancellationToken SafeGetToken(this CancellationTokenSource cancellationTokenSource)
        {
            if (cancellationTokenSource == null)
            {
                // An already-cancelled token lets callers treat a missing or disposed source as
                // cancelled.
                return new CancellationToken(true);
            }
            try
            {
                return cancellationTokenSource.Token;
            }
            catch (ObjectDisposedException)
            {
                return new CancellationToken(true);
            }
        }
    }
}
