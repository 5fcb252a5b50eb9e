/*
 * Keeps a set of node monitors for each side (Left and Right) of a fitting session and turns their
 * results into change notifications on that session. Start looks up the session's node for a side
 * and builds monitors from the Ratatosk factory, plus the external factory when one is given. It
 * then starts them, folds each start result into MonitorResult and raises one notification
 * comparing the old and new values. Later results passed to ReportNodeMonitorResult follow the
 * same path: read the old value, update, read the new value, report, all under
 * _reportMonitorResultLock, while _monitorLock guards monitor replacement and MonitorResult
 * writes. Pause saves each side's value and stops its monitors, so Resume can report the change
 * against the value from before the pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting
{
    /// <summary>
    /// Both public dictionaries are exposed as readonly fields, so outside code can read them but
    /// cannot swap the instances; their contents are changed only through the methods below.
    /// </summary>
    internal sealed class BackgroundMonitor : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Monitor");
        private readonly INodeMonitorFactory _externalNodeMonitorFactory;
        /// <summary>
        /// Guards monitor creation and replacement and every write to MonitorResult. Code holding
        /// it never takes _reportMonitorResultLock, so the two locks are always taken in the same
        /// order: report lock first, then monitor lock.
        /// </summary>
        private readonly object _monitorLock;

        /// <summary>
        /// Makes the read-old, update, read-new, raise sequence atomic, so two results for the same
        /// node cannot interleave and raise a mismatched old/new pair.
        /// </summary>
        private readonly object _reportMonitorResultLock;
        private readonly INodeMonitorFactory _ratatoskNodeMonitorFactory;
        private readonly FittingSession _session;
        /// <summary>
        /// Current value per node; it is read and written both by node and by side.
        /// </summary>
        public readonly FittingSessionMonitorResult MonitorResult;
        /// <summary>
        /// Values saved by Pause, keyed by node. Resume uses them through InnerStart, while Start
        /// and Stop throw them away.
        /// </summary>
        private readonly FittingSessionMonitorResult _pausedMonitorResult;
        /// <summary>
        /// GetActiveSide goes by whether a side has an entry here, not by whether its monitors are
        /// running.
        /// </summary>
        public readonly Dictionary<Side, IEnumerable<NodeMonitor>> Monitors;
        /// <summary>
        /// Lets ReportNodeMonitorResult find the side for a node. AddMonitorsForNode also uses it
        /// to tell whether a node already has monitors.
        /// </summary>
        public readonly Dictionary<FittingNetworkNode, Side> NodeToSideMap;
        private bool _isDisposed;

        /// <summary>
        /// externalMonitorFactory may be null because AddMonitorsForNode checks it;
        /// ratatoskMonitorFactory is used without a check.
        /// </summary>
        public BackgroundMonitor(
            FittingSession session,
            INodeMonitorFactory ratatoskMonitorFactory,
            INodeMonitorFactory externalMonitorFactory)
        {
            _session = session;
            _ratatoskNodeMonitorFactory = ratatoskMonitorFactory;
            _externalNodeMonitorFactory = externalMonitorFactory;
            MonitorResult = new FittingSessionMonitorResult();
            _pausedMonitorResult = new FittingSessionMonitorResult();
            Monitors = new Dictionary<Side, IEnumerable<NodeMonitor>>();
            NodeToSideMap = new Dictionary<FittingNetworkNode, Side>();

            _monitorLock = new object();
            _reportMonitorResultLock = new object();
        }

        /// <summary>Returns true if any monitors are currently active</summary>
        public bool IsActive => Monitors.Any(n => n.Value.Any(monitor => monitor.IsActive));

        /// <summary>Starts receiving monitor data for the specified side</summary>
        /// <param name="side">The side to start monitoring. Argument exception if invalid side.</param>
        public void Start(Side side)
        {
            // Both is split into Left then Right, and each side clears its own saved value.
            if (side == Side.Both)
            {
                Start(Side.Left);
                Start(Side.Right);
                return;
            }

            // Remove pausedResult for side, as we are now resuming
            if (_pausedMonitorResult.FindBySide(side) != null)
            {
                // Clearing the saved value before InnerStart means a Start after Pause reports
                // against the current MonitorResult value, whereas Resume reports against the
                // saved one.
                _pausedMonitorResult.Remove(side);
            }

            InnerStart(side);
        }

        /// <summary>
        /// Takes one side only. It creates monitors if needed, records the old value, starts the
        /// inactive monitors and raises a single notification for the side.
        /// </summary>
        private void InnerStart(Side side)
        {
            if (side == Side.Both)
            {
                throw new ArgumentException("Side.Both is invalid argument", nameof(side));
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"[BackgroundMonitor] Starting Monitors for Side : {side}");
            }

            // With no connected node the call returns quietly: no monitors are created and no
            // notification is raised.
            var networkNode = _session.GetFittingNetworkNode(side);
            if (networkNode == null)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"[BackgroundMonitor] Ignoring Start for Side={side} as node is not connected");
                }

                return;
            }

            // Runs before the lock. If the node already has monitors, they and the node's current
            // value are kept unchanged.
            AddMonitorsForNode(side, networkNode);

            lock (_reportMonitorResultLock)
            {
                FittingSessionMonitorResultValue
                    originalValue; // Initialise this as soon as we add monitors, in case node is already connected

                // The old value is taken before any monitor starts, so the notification compares
                // the value from before the start with the value after it.
                try
                {
                    if (_pausedMonitorResult.ContainsNode(networkNode))
                        originalValue = _pausedMonitorResult[networkNode];
                    else
                        originalValue = MonitorResult[networkNode];
                }
                catch (Exception ex)
                {
                    // Any failure to read the value is wrapped with the side and the current
                    // MonitorResult state, using error code InvalidOperationException.
                    throw new MonitoringException(
                        $"Unable to retrieve originalValue as MonitorResult does not contain value for Node={networkNode}.\nMonitorResult state is: {MonitorResult}",
                        MonitorErrorCode.InvalidOperationException, side, ex);
                }

                // Start monitors and notify session of their results
                foreach (var monitor in Monitors[side])
                {
                    // Skipping monitors that are already running means calling Start twice neither
                    // restarts them nor merges their start results again.
                    if (monitor.IsActive)
                    {
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace(
                                $"[BackgroundMonitor] Node monitor already active, ignore Start(). Type={monitor.GetType()}");
                        }

                        continue;
                    }

                    var nodeMonitorResult = monitor.Start();
                    // Each start result is merged in turn. With two external monitors, the node's
                    // MonitorResults ends up holding both results before the report.
                    UpdateMonitorResultValueFromNodeMonitorResult(side, nodeMonitorResult);
                }

                FittingSessionMonitorResultValue newNodeResultValue;
                try
                {
                    newNodeResultValue = MonitorResult[networkNode];
                }
                catch (Exception ex)
                {
                    throw new MonitoringException(
                        $"Unable to retrieve newNodeResultValue as MonitorResult does not contain value for Node={networkNode}. MonitorResult state is: {MonitorResult}",
                        MonitorErrorCode.InvalidOperationException, side, ex);
                }

                // One notification covers all the monitors. It is still skipped if every monitor
                // is inactive after starting.
                InnerReportNodeMonitorResult(side, newNodeResultValue, originalValue);
            }
        }

        /// <summary>Stops sending results for the specified side</summary>
        /// <param name="side">The side to stop monitoring. Argument exception if invalid side.</param>
        public void Stop(Side side)
        {
            // Both goes through Stop(), which stops Left and then Right.
            if (side == Side.Both)
            {
                Stop();
                return;
            }

            // Remove pausedResult for side, and stop monitors. Only stops monitor! Session will keep monitorResult value
            if (_pausedMonitorResult.FindBySide(side) != null)
            {
                _pausedMonitorResult.Remove(side);
            }

            // Monitors stay in Monitors and values stay in MonitorResult; only data delivery
            // stops.
            InnerStop(side);
        }

        public void Stop()
        {
            Stop(Side.Left);
            Stop(Side.Right);
        }

        /// <summary>
        /// A side with no monitors is a no-op apart from logging.
        /// </summary>
        private void InnerStop(Side side)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"[BackgroundMonitor] Stopping monitor for side={side}");
            }

            if (side == Side.Both)
            {
                throw new ArgumentException("Method does not support Side.Both", nameof(side));
            }

            if (Monitors.ContainsKey(side))
                foreach (var monitor in Monitors[side])
                {
                    monitor.Stop();
                }
        }

        /// <summary>
        ///     To be called by detaching state for Generic Control Points. Saves the current monitor result in a temporary dict
        ///     to support Generic Control Points
        ///     when attaching again.
        /// </summary>
        public void Pause()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("[BackgroundMonitor] Pausing monitor");
            }

            // Holding the report lock means no result can change a side's value between saving it
            // and stopping the monitors.
            lock (_reportMonitorResultLock)
            {
                if (MonitorResult.FindBySide(Side.Left) != null)
                {
                    var originalValue = MonitorResult[Side.Left];
                    // Keyed by node, so a later InnerStart for the same node finds this value and
                    // uses it as the old value.
                    _pausedMonitorResult[originalValue.Node] = originalValue;
                    InnerStop(Side.Left);
                }

                if (MonitorResult.FindBySide(Side.Right) != null)
                {
                    var originalValue = MonitorResult[Side.Right];
                    _pausedMonitorResult[originalValue.Node] = originalValue;
                    InnerStop(Side.Right);
                }
            }
        }

        /// <summary>
        /// Example: Pause saves Left's value V, and new data later makes it W. Resume(Left) then
        /// reports W against V rather than against the value from just before the restart.
        /// </summary>
        public void Resume(Side side)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"[BackgroundMonitor] Resuming monitor side={side}");
            }

            if (side == Side.Both)
            {
                Resume(Side.Left);
                Resume(Side.Right);
                return;
            }

            // InnerStart takes this same lock again; C# locks can be re-entered on one thread, so
            // this does not block.
            lock (_reportMonitorResultLock)
            {
                InnerStart(side);

                // Remove pausedResult for side, as we are now resuming
                _pausedMonitorResult.Remove(side);
            }
        }

        /// <summary>Removes the monitor(s) and result value for the side.</summary>
        /// <param name="side"><see cref="Side" />. Only supports Left or Right</param>
        public void RemoveSide(Side side)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"[BackgroundMonitor] RemoveSide Side={side}");
            }

            // Side.Both raises NotSupportedException here, whereas the inner methods raise
            // ArgumentException.
            if (side == Side.Both)
            {
                throw new NotSupportedException("Method does not support Side.Both");
            }

            // Stopping first makes sure the monitors are no longer running when they are disposed,
            // and clears any saved value for the side.
            Stop(side);

            if (Monitors.ContainsKey(side))
            {
                foreach (var monitor in Monitors[side])
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug($"[BackgroundMonitor] Disposing monitor={monitor}");
                    }

                    monitor.Dispose();
                }

                // This enumeration uses ToList, so removing entries does not modify the collection being enumerated
                foreach (var node in NodeToSideMap.Where(entry => entry.Value == side).Select(entry => entry.Key)
                    .ToList())
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"[BackgroundMonitor] Removing {node} from NodeToSideMap");
                    }

                    NodeToSideMap.Remove(node);
                }

                // With the entry gone, IsActive and GetActiveSide ignore this side. A later Start
                // builds new monitors, because the node was also removed from NodeToSideMap.
                Monitors.Remove(side);
            }
        }

        /// <summary>
        /// Based on which sides have monitors, active or not. Left and Right give Both, Left only
        /// gives Left, and no monitors gives null.
        /// </summary>
        public Side? GetActiveSide()
        {
            if (Monitors.ContainsKey(Side.Left))
                return Monitors.ContainsKey(Side.Right) ? Side.Both : Side.Left;
            if (Monitors.ContainsKey(Side.Right))
                return Side.Right;
            return null;
        }

        public void ReportNodeMonitorResult(INodeMonitorResult nodeMonitorResult)
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"[BackgroundMonitor] Reporting NodeMonitorResult for Node={nodeMonitorResult.Node}");
            }

            lock (_reportMonitorResultLock)
            {
                // The dictionary indexer throws KeyNotFoundException for a node that has no
                // mapping, for example after RemoveSide.
                var side = NodeToSideMap[nodeMonitorResult.Node];
                var originalValue = MonitorResult[nodeMonitorResult.Node];

                UpdateMonitorResultValueFromNodeMonitorResult(side, nodeMonitorResult);

                var newNodeResultValue = MonitorResult[nodeMonitorResult.Node];

                InnerReportNodeMonitorResult(nodeMonitorResult.Node.Side, newNodeResultValue, originalValue);
            }
        }

        private void InnerReportNodeMonitorResult(
            Side side,
            FittingSessionMonitorResultValue newNodeResultValue,
            FittingSessionMonitorResultValue oldNodeResultValue)
        {
            // The dictionary indexer throws if the side has no monitors.
            var monitors = Monitors[side];
            var areAllMonitorsInactive = monitors.All(monitor => !monitor.IsActive);
            // After Stop, a late result still updates MonitorResult through the caller, but no
            // notification is raised.
            if (areAllMonitorsInactive)
            {
                Logger.Debug($"[BackgroundMonitor] All monitors inactive for side={side}. Ignoring Report");
                return;
            }

            Logger.Debug($"[BackgroundMonitor] Reporting monitor result for side : {side}");
            _session.RaiseMonitorResultValueChanged(side, newNodeResultValue, oldNodeResultValue);
        }

        private void UpdateMonitorResultValueFromNodeMonitorResult(Side side, INodeMonitorResult nodeMonitorResult)
        {
            Logger.Debug($"[BackgroundMonitor] Updating monitor result for Node : {nodeMonitorResult}");
            // A clone is stored, not the instance the monitor passed in.
            var clonedMonitorResult = nodeMonitorResult.Clone();
            lock (_monitorLock)
            {
                // Reading and writing under _monitorLock stops two updates for the same side from
                // both starting from the same old value, which would lose one of them.
                var newValue = GenerateNewResultValueFromMonitorResult(MonitorResult[side], clonedMonitorResult);
                MonitorResult[side] = newValue;
            }
        }

        /// <summary>
        /// Ratatosk results replace the whole value; other results are merged into the list by Id.
        /// </summary>
        private static FittingSessionMonitorResultValue GenerateNewResultValueFromMonitorResult(
            FittingSessionMonitorResultValue original,
            INodeMonitorResult monitorResult)
        {
            // RatatoskNodeMonitorResult needs to override MonitorResult value as it contains all monitor results
            if (monitorResult is RatatoskNodeMonitorResult ratatoskResult)
            {
                // Cloned again so the value stored is a separate instance from the one passed in.
                var newRatatoskResult = ratatoskResult.Clone() as RatatoskNodeMonitorResult;
                return new FittingSessionMonitorResultValue(original, newRatatoskResult);
            }

            // We need to do this if we get a result before the MonitorResultEntry has been initialised
            if (original.MonitorResults == null)
            {
                // Note: Ideally we only want to do this if we ARE NOT waiting for RatatoskResult. 
                return new FittingSessionMonitorResultValue(original,
                    new[] {monitorResult});
            }

            // We are not using RatatoskMonitor, but instead using some external NodeMonitor
            var existingValue =
                original.MonitorResults?.FirstOrDefault(value => value.Id == monitorResult.Id);
            // If there is no list yet, a one-element list is created. Otherwise the entry with the
            // same Id is swapped out. Example: [A, B] plus a new B gives [A, B'], while plus C
            // gives [A, B, C].
            var newMonitorResults = existingValue != null
                ? original.MonitorResults.Except(new[] {existingValue}).Concat(new[] {monitorResult}).ToList()
                : original.MonitorResults?.Concat(new[] {monitorResult}).ToList();
            return new FittingSessionMonitorResultValue(original, newMonitorResults);
        }

        /// <summary>
        ///     Creates instances of a NodeMonitor for the specified side and Node. Note that for ControlPointClient, generic
        ///     nodes are used as the monitor changes between detaching/attaching states
        /// </summary>
        private void AddMonitorsForNode(Side side, FittingNetworkNode node)
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"[BackgroundMonitor] Creating monitors for Node : {node}");
            }

            // Once a node has monitors, later starts reuse them and keep its value.
            if (NodeToSideMap.Keys.Any(n => n == node))
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"[BackgroundMonitor] Ignore AddMonitor, as NodeMonitor already exists for Node : {node}");
                }

                return;
            }

            lock (_monitorLock)
            {
                // Ratatosk monitors come first, then external ones; this order is the start order
                // in InnerStart.
                var newMonitors = _ratatoskNodeMonitorFactory.Create(_session, node).ToList();
                if (_externalNodeMonitorFactory != null)
                    newMonitors.AddRange(_externalNodeMonitorFactory.Create(_session, node));

                // Disposes the old instances, in case of ControlPointClient generic Control points not supporting Ratatosk, etc.
                foreach (var monitor in Monitors.ContainsKey(side)
                    ? Monitors[side]
                    : Array.Empty<NodeMonitor>())
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(
                            $"[BackgroundMonitor] Disposing NodeMonitor, Type={monitor.GetType()}, Node={monitor.Node}");
                    }

                    // Old monitors for the side are disposed and their node mappings removed,
                    // which handles a different node taking over the same side.
                    NodeToSideMap.Remove(monitor.Node);
                    monitor.Dispose();
                }

                // Removes the old monitors and value.
                Monitors.Remove(side);
                MonitorResult.Remove(node.Side);

                // Adds new monitors to cache
                Monitors[side] = newMonitors;
                NodeToSideMap[node] = side;
                // A fresh value for the side and node, into which the start results are then
                // merged.
                MonitorResult[node] = new FittingSessionMonitorResultValue(side, node);
            }
        }

        /// <summary>Disposes all monitors</summary>
        public void Dispose()
        {
            // Disposes monitors only; the dictionaries and values stay as they are.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing, so no monitor is disposed twice.
            if (!disposing || _isDisposed)
                return;

            foreach (var monitor in Monitors.SelectMany(monitor => monitor.Value))
            {
                monitor.Dispose();
            }

            _isDisposed = true;
        }

        /// <summary>
        /// Nodes are shown by serial number, and each side's monitor collection by its own
        /// ToString.
        /// </summary>
        public override string ToString() =>
            $"[BackgroundMonitor] MonitorResult=[{MonitorResult}], Monitors={string.Join(",", Monitors.Select(m => $"({m.Key},{m.Value})"))}, NodeToSideMap={string.Join(",", NodeToSideMap.Select(n => $"({n.Key.SerialNumber},{n.Value})"))}";
    }
}
