/*
 * Hands out a fixed pool of connection tokens in two priority classes and takes them back. The
 * constructor fills both pools, and every token shares one AsyncLock. AcquireToken blocks until
 * either pool has a token, and ReleaseToken returns a token to the pool matching its priority. The
 * pools are unbounded, so each acquired token must be released exactly once for the available
 * counts to return to the total.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Mjolnir.Async;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;

namespace CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations
{
    class ConnectionTokenProviderCpd : IConnectionTokenProvider
    {
        /// <summary>
        /// The sum of the constructor's low and high counts, fixed for the instance, whereas the
        /// Available counts drop while tokens are out.
        /// </summary>
        private readonly int _totalNumberOfConnections;
        private readonly BlockingCollection<IConnectionToken> _highConnectionTokens;
        private readonly BlockingCollection<IConnectionToken> _lowConnectionTokens;
        /// <summary>
        /// High pool first, low pool second; AcquireToken waits on this array.
        /// </summary>
        private readonly BlockingCollection<IConnectionToken>[] _connectionTokens;

        internal int AvailableHighConnectionTokensCount => _highConnectionTokens.Count;
        internal int AvailableLowConnectionTokensCount => _lowConnectionTokens.Count;
        internal int AvailableConnectionTokensCount => _lowConnectionTokens.Count + _highConnectionTokens.Count;
        internal int TotalConnectionTokens => _totalNumberOfConnections;

        public ConnectionTokenProviderCpd() : this(3, 2)
        {
        }

        /// <summary>
        /// Accepts 0–3 low and 0–2 high tokens, with at least one in total. The default (3, 2)
        /// gives 5, while (0, 0) passes the range checks and then fails with
        /// InvalidOperationException.
        /// </summary>
        public ConnectionTokenProviderCpd(int noOfLowConnections, int noOfHighConnections)
        {
            if (noOfLowConnections > 3)
                throw new ArgumentOutOfRangeException(nameof(noOfLowConnections), noOfLowConnections, "Maximum is 3");

            if (noOfHighConnections > 2)
                throw new ArgumentOutOfRangeException(nameof(noOfHighConnections), noOfHighConnections, "Maximum is 2");

            if (noOfLowConnections < 0)
                throw new ArgumentOutOfRangeException(nameof(noOfLowConnections), noOfLowConnections, "Number of low priority connections must be non negative");

            if (noOfHighConnections < 0)
                throw new ArgumentOutOfRangeException(nameof(noOfHighConnections), noOfHighConnections, "Number of high priority connections must be non negative");

            _totalNumberOfConnections = noOfLowConnections + noOfHighConnections;
            if (_totalNumberOfConnections == 0)
            {
                throw new InvalidOperationException("There must be at least one Low or High connection");
            }

            // One lock for all tokens of this provider, so their connect attempts run one at a
            // time even when several tokens are held.
            var asyncLock = new AsyncLock();

            _highConnectionTokens = new BlockingCollection<IConnectionToken>(new ConcurrentBag<IConnectionToken>(Enumerable.Repeat(new ConnectionTokenCpd(true, asyncLock), noOfHighConnections)));
            _lowConnectionTokens = new BlockingCollection<IConnectionToken>(new ConcurrentBag<IConnectionToken>(Enumerable.Repeat(new ConnectionTokenCpd(false, asyncLock), noOfLowConnections)));

            _connectionTokens = new[] { _highConnectionTokens, _lowConnectionTokens };
        }

        public Task<IConnectionToken> AcquireToken(CancellationToken cancellationToken)
        {
            // Blocks the calling thread until a token is available, and the returned task is
            // already complete. Cancellation makes TakeFromAny throw OperationCanceledException
            // synchronously instead of faulting a task.
            BlockingCollection<IConnectionToken>.TakeFromAny(_connectionTokens, out IConnectionToken token, cancellationToken);
            return Task.FromResult(token);
        }

        public Task ReleaseToken(IConnectionToken connectionToken)
        {
            // Only ConnectionTokenCpd instances can be released, since any other IConnectionToken
            // fails the cast. IsHighPriorityConnection alone decides which pool receives the
            // token.
            if (((ConnectionTokenCpd)connectionToken).IsHighPriorityConnection)
            {
                _highConnectionTokens.Add(connectionToken);
            }
            else
            {
                _lowConnectionTokens.Add(connectionToken);
            }

            return Task.CompletedTask;
        }

        public int GetTotalNumberOfConnections() => _totalNumberOfConnections;
    }
}
