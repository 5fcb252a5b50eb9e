/*
 * Caps how many device connections run at once with a fixed pool of tokens: a reader takes a token
 * before connecting and hands it back afterwards, and takers wait while none are left.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    /// <summary>
    /// Represent a token that grants access - also known as Token Bucket.
    /// </summary>
    internal class ConnectionTokenProvider : IConnectionTokenProvider
    {
        internal BlockingCollection<IConnectionToken> ConnectionTokens { get; }

        public ConnectionTokenProvider(uint noOfConnections)
        {
            if (noOfConnections == 0)
            {
                throw new System.InvalidOperationException("There must be at least one connection");
            }

            // The pool starts full with noOfConnections references to one shared ConnectionToken
            // and is bounded to that count, so with 2 connections a third Take waits until a token
            // is released.
            this.ConnectionTokens = new BlockingCollection<IConnectionToken>(new ConcurrentBag<IConnectionToken>(Enumerable.Repeat(new ConnectionToken(), (int)noOfConnections)), (int)noOfConnections);
        }

        public Task<IConnectionToken> AcquireToken(CancellationToken cancellationToken)
        {
            // Take blocks the calling thread until a token is free, so the returned task is
            // already complete; cancellation throws OperationCanceledException from this call
            // itself.
            return Task.FromResult(ConnectionTokens.Take(cancellationToken));
        }

        public Task ReleaseToken(IConnectionToken connectionToken)
        {
            ConnectionTokens.Add(connectionToken);
            return Task.CompletedTask;
        }

        public int GetTotalNumberOfConnections()
        {
            return ConnectionTokens.BoundedCapacity;
        }
    }
}
