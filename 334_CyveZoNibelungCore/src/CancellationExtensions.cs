/*
 * Cancels the source but swallows ObjectDisposedException, so cancelling after disposal is a
 * no-op; exceptions thrown by registered callbacks still propagate.
 */
using System;
using System.Threading;

namespace CyveZo.Nibelung.Core
{
    internal static class CancellationExtensions
    {
        public static void SafeCancel(this CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                cancellationTokenSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
