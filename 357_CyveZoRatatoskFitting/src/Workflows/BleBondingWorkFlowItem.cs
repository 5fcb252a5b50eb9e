/*
 * Bonds each side's BLE node, with the sides handled sequentially. CanDoBleBonding skips a side
 * when the device name starts with "weblink" in any letter case. It also skips a side whose node
 * is missing, lacks bonding support, is not ready for bonding, is offline or is already connected.
 * BleBond then tries bonding up to BondingRetries plus one times. The last failure ends the
 * fitting only when the session options require bonding.
 */
using System;
using System.Diagnostics;
using NLog;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class BleBondingWorkFlowItem : Fittingt.Workflows.BleConnectWorkFlowItemBase
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.WorkFlow");

        public BleBondingWorkFlowItem(FittingSession session) : base(session)
        {
            Logger.Debug("BleBondingWorkFlowItem ctor");
            ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            ExecuteActions(GetActions(CanDoBleBonding, BleBond), true);
        }

        private bool CanDoBleBonding(Side side)
        {
            // ToLowerInvariant makes the prefix test case-insensitive, so "WebLink 2" matches.
            if (FittingSession.CommunicationDevice.Name.ToLowerInvariant().StartsWith("weblink"))
            {
                Logger.Debug("I WebLink: Ble Bonding is not supported");
                return false;
            }

            var node = FittingSession.GetFittingNetworkNode(side);
            if (node == null)
                return false;

            if (!node.IsBleBondingSupported)
            {
                Logger.Debug("I Side {0}: Ble Bonding is not supported", node.Side);
                return false;
            }

            if (!node.BondingStatus.IsReadyForBonding())
            {
                Logger.Debug("I Side {0}: Nodes Bonding stage is not ready (is {1}). Skipping BLE bonding", node.Side, node.BondingStatus);
                return false;
            }

            if (node.IsOffline)
            {
                Logger.Debug("I Side {0}: Node is offline. Skipping BLE bonding", node.Side);
                return false;
            }

            if (node.IsConnected)
            {
                Logger.Debug("I Side {0}: Node is already connected. Skipping BLE bonding", node.Side);
                return false;
            }

            return true;
        }

        private void BleBond(Side side)
        {
            if (logger.IsDebugEnabled)
                logger.Debug($"[WorkFlow] BleBondingWorkFlowItem.BleBond: Side={side}");

            var node = FittingSession.GetFittingNetworkNode(side);
            // Defaults to 2 when the setting is absent. With 2, the loop makes at most three
            // attempts, i = 0, 1, 2.
            var retries = RatatoskConfiguration.TryGetSetting<int>("CyveZo.Ratatosk.Product", "BondingRetries", 2);

            for (var i = 0; i < retries + 1; i++)
            {
                try
                {
                    BleDevice.BleBondDevice(node);
                    // A call that returns but leaves the status at None counts as a failure and
                    // takes the same catch path as a thrown error.
                    if (node.BondingStatus == BleBondingStatus.None)
                        throw new ConnectionFailedException(node.Side, ConnectFailedReason.FailedToBond, "BLE bonding failed");
                }
                catch (Exception ex)
                {
                    // With retries = 2, only a failure at i == 2 can throw, and only if
                    // RequireBonding is set. Otherwise every failure is logged as a warning and
                    // the step ends without error.
                    if (i == retries && FittingSession.Options.RequireBonding)
                    {
                        Logger.Error("I Side {0}: BLE bonding failed: {1} after {2} tries", node.Side, ex.Message, i + 1);
                        // The tripled braces print literal braces around the node's text.
                        throw new Fitting.FittingSessionExceptions.ConnectionException($"Failed to bond node: {{{node}}}",
                            side, Fitting.FittingSessionExceptions.ConnectErrorCode.FailedToBleBond, ex);
                    }

                    Logger.Warn("I Side {0}: BLE bonding failed: {1}", node.Side, ex.Message);
                    continue;
                }

                // Leaves the loop after the first attempt that succeeded.
                break;
            }
        }
    }
}
