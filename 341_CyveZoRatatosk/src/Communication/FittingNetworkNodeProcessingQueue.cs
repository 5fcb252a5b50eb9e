/*
 * Runs one background consumer that passes queued network nodes, one at a time, to a callback
 * given at construction. A node is skipped while its serial number is already waiting or being
 * processed. StartQueue creates a fresh token source, collection and dedupe map and launches the
 * loop. AddProcessingQueue enqueues only after a start and before cancellation, and StopQueue
 * cancels the token, which ends the loop. If the callback returns false the loop also ends, and
 * nodes added after that are queued but not consumed until StartQueue runs again.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;
using NLog;
using CyveZo.Ratatosk.Extensions;

namespace CyveZo.Ratatosk.Communication
{
    internal sealed class FittingNetworkNodeProcessingQueue : IDisposable
    {
        public delegate bool ProcessNodeFunc(FittingNetworkNode node);

        private readonly ProcessNodeFunc _processNodeFunc;
        /// <summary>
        /// Entries are keyed by serial number; the bool value is never read. An entry is removed
        /// once the callback returns for that node, whatever it returned. If the callback throws,
        /// the entry stays, and that serial number is skipped until the next StartQueue clears the
        /// map.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _nodesAlreadyInQueue;
        private BlockingCollection<FittingNetworkNode> _processingQueue;
        private CancellationTokenSource _cancellationTokenSource;
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Communication");
        private readonly string _name;

        /// <summary>
        /// Before the first StartQueue there is no source, so this yields CancellationToken.None.
        /// </summary>
        private CancellationToken CancellationToken => _cancellationTokenSource?.Token ?? CancellationToken.None;

        public FittingNetworkNodeProcessingQueue(ProcessNodeFunc processNodeFunc, string name)
        {
            _processNodeFunc = processNodeFunc ?? throw new ArgumentNullException(nameof(processNodeFunc));
            _name = name ?? "";
            _nodesAlreadyInQueue = new ConcurrentDictionary<string, bool>();
        }

        public void StartQueue()
        {
            Logger.Trace("I Starting '" + _name + "' Processing Queue");

            // A restart disposes the previous token source and collection before it creates new
            // ones. The dedupe map is cleared so that nodes left over from the earlier run can be
            // added again.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            _processingQueue?.Dispose();
            _processingQueue = new BlockingCollection<FittingNetworkNode>();
            _nodesAlreadyInQueue.Clear();

            Task.Run(ProcessNodeLoop, CancellationToken);
        }


        public void StopQueue()
        {
            Logger.Trace("I Stopping '" + _name + "' Processing Queue");

            try
            {
                // Any exception from cancelling is logged and not rethrown, so StopQueue does not
                // fail its caller.
                _cancellationTokenSource?.SafeCancel(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "E Error cancelling '" + _name + "' Queue Token: " + ex.Message);
            }
        }

        public void AddProcessingQueue(FittingNetworkNode node)
        {
            // Nodes are dropped without queuing when the queue was never started or has been
            // stopped.
            if (_cancellationTokenSource == null || CancellationToken.IsCancellationRequested)
            {
                return;
            }

            // A node whose serial number is already present is only logged. Once its callback
            // finishes, the same node can be queued again.
            if (!_nodesAlreadyInQueue.TryGetValue(node.SerialNumber, out bool value))
            {
                _nodesAlreadyInQueue.TryAdd(node.SerialNumber, true);
                Logger.Trace("I Adding " + node.SerialNumber + " to '" + _name + "' Processing Queue");
                _processingQueue.Add(node, CancellationToken);
            }
            else
            {
                Logger.Trace("I AddProcessingQueue: Skipping device " + node.SerialNumber + " already in queue");
            }
        }

        private void ProcessNodeLoop()
        {
            // The outer loop restarts consumption after most exceptions. After cancellation the
            // check here fails, so the loop ends.
            while (!CancellationToken.IsCancellationRequested)
            {
                Logger.Trace("I ProcessNodeLoop starting up ('" + _name + "')");
                try
                {
                    foreach (var networkNode in _processingQueue.GetConsumingEnumerable(CancellationToken))
                    {
                        Logger.Trace("I ProcessNodeLoop: Processing " + networkNode.SerialNumber + " ('" + _name + "')");
                        // The dedupe entry is removed only after the callback returns, so
                        // re-adding the same node while it is in the callback is skipped.
                        var shallContinue = _processNodeFunc(networkNode);
                        _nodesAlreadyInQueue.TryRemove(networkNode.SerialNumber, out _);
                        if (!shallContinue)
                        {
                            return;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Logger.Trace("I ProcessNodeLoop: Cancellation token signaled ('" + _name + "')");
                    continue;
                }
                catch (ObjectDisposedException e)
                {
                    // A disposed collection ends the loop for good instead of retrying.
                    Logger.Warn(e, "W ProcessNodeLoop: Processing '" + _name + "' queue was accessed after it was disposed");
                    return;
                }
                catch (ArgumentNullException e)
                {
                    Logger.Debug(e, "I ProcessNodeLoop: Processing '" + _name + "' queue threw a null argument exception");
                    continue;
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "W ProcessNodeLoop: Unexpected error when processing '" + _name + "' queue: " + ex.Message);
                    continue;
                }
                finally
                {
                    Logger.Trace("I ProcessNodeLoop '" + _name + "' closing down");
                }
            }
        }
        public void Dispose()
        {
            // Cancelling before disposing lets the consuming loop wake up and leave before its
            // collection is disposed.
            _cancellationTokenSource?.SafeCancel(true);
            _cancellationTokenSource?.Dispose();
            _processingQueue?.Dispose();
        }
    }
}
