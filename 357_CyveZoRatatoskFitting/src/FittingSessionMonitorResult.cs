/*
 * Keeps one monitoring result value per fitting network node in a concurrent dictionary, readable
 * by node or by side. Initialize brings the stored set in line with a given node list by matching
 * Address, dropping absent nodes and adding fresh values for new ones. Side lookups scan the
 * stored values' Side and map back to that value's Node, then read through the node indexer.
 * Remove clears either every entry or those whose node matches a side.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Extensions;

namespace CyveZo.Ratatosk.Fitting
{
    public class FittingSessionMonitorResult
    {
        private readonly ConcurrentDictionary<FittingNetworkNode, FittingSessionMonitorResultValue> _monitorResultValues = new ConcurrentDictionary<FittingNetworkNode, FittingSessionMonitorResultValue>();

        internal static Logger Logger = LogManager.GetLogger("Ratatosk.Monitor");

        public FittingSessionMonitorResultValue this[FittingNetworkNode node]
        {
            // Throws ArgumentOutOfRangeException instead of returning null when the node has no
            // entry.
            get
            {
                if (_monitorResultValues.ContainsKey(node))
                {
                    return _monitorResultValues[node];
                }

                throw new ArgumentOutOfRangeException(nameof(node), $"No monitoring result could be found for the specified node: {node}");
            }

            internal set
            {
                // Adds the node or replaces its value, so the setter never fails on a missing key.
                _monitorResultValues.AddOrUpdate(node, value, (networkNode,
                        resultValue) => value);
            }
        }

        public FittingSessionMonitorResultValue this[Side side]
        {
            get
            {
                side.MustBeLeftOrRight();

                var node = FindBySide(side);
                if (node != null)
                {
                    return this[node];
                }

                throw new ArgumentOutOfRangeException(nameof(side), $"No monitoring result could be found for the specified side: {side}");
            }

            // Only replaces an existing entry: if no stored value has this side, the assignment is
            // silently ignored.
            internal set
            {
                side.MustBeLeftOrRight();

                var node = FindBySide(side);
                if (node != null)
                {
                    _monitorResultValues[node] = value;
                }
            }
        }

        internal bool ContainsNode(FittingNetworkNode node)
        {
            return _monitorResultValues.ContainsKey(node);
        }

        internal void Remove(Side side)
        {
            try
            {
                // Paired clears every entry, including nodes of any side.
                if (side == Side.Paired)
                {
                    _monitorResultValues.Clear();
                    return;
                }

                // Takes a snapshot with ToList, so entries are not removed while the keys are
                // still being enumerated.
                var nodesToRemove = _monitorResultValues.Keys.Where(n => n.Side == side).ToList();
                foreach (var node in nodesToRemove)
                {
                    _monitorResultValues.TryRemove(node, out var _);
                }
            }
            catch (Exception e)
            {
                // Failures are logged as warnings and not rethrown.
                Logger.Warn(e, $"Error occurs in {nameof(Remove)} {e}");
            }
        }

        internal void Initialize(params FittingNetworkNode[] nodes)
        {
            // Null nodes are ignored.
            var valueNodes = nodes.Where(n => n != null).ToList();
            // Matching is by Address, not node identity, so an entry for an equal address keeps
            // its stored value. Example: entries A and B, call with B' and C: A is removed, B
            // stays, C is added.
            var nodesToRemove = _monitorResultValues.Keys.Where(n => valueNodes.Any(y => y.Address.Equals(n.Address)) == false).ToList();

            if (Logger.IsTraceEnabled)
            {
                foreach (var key in _monitorResultValues.Keys)
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"I The current list has the node {key.Address}");
                    }
                }
            }

            foreach (var node in nodesToRemove)
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"I Removing the node {node.Address}");
                }

                _monitorResultValues.TryRemove(node, out var _);
            }

            // Computed after removals, so only addresses still missing get a new value.
            var uniqueNodes = (from n in valueNodes where _monitorResultValues.Keys.Any(y => y.Address.Equals(n.Address)) == false select n).ToList();
            foreach (var node in uniqueNodes)
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"I Initializing the node {node.Address}");
                }

                _monitorResultValues.TryAdd(node, new FittingSessionMonitorResultValue(node));
            }
        }

        internal FittingNetworkNode FindBySide(Side side)
        {
            // With several values on one side, returns the first in dictionary enumeration order.
            var value = _monitorResultValues.Values.FirstOrDefault(val => val.Side == side);
            if (value != null)
            {
                return value.Node;
            }

            return null;
        }

        public override string ToString()
        {
            return string.Join("|", _monitorResultValues.Values);
        }
    }
}
