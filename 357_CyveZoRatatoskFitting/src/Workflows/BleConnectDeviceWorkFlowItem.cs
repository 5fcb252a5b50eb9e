/*
 * Opens a BLE connection for each side whose node exists, is not offline and is not yet connected,
 * one side after the other. Any failure from the device call is wrapped in a ConnectionException
 * that carries the side.
 */
using System;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class BleConnectDeviceWorkFlowItem : Fittingt.Workflows.BleConnectWorkFlowItemBase
    {
        public BleConnectDeviceWorkFlowItem(FittingSession session) : base(session)
        {
            ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            ExecuteActions(GetActions(ShouldConnectToSide, ConnectSide), false);
        }

        private bool ShouldConnectToSide(Side side)
        {
            var node = FittingSession.GetFittingNetworkNode(side);

            // A null node yields false before its properties are read.
            return node != null && !node.IsOffline && !node.IsConnected;
        }

        private void ConnectSide(Side side)
        {
            if (logger.IsDebugEnabled) logger.Debug($"[WorkFlow] BleConnectDeviceWorkFlowItem.ConnectSide: Side={side}");

            var node = FittingSession.GetFittingNetworkNode(side);

            // Need to set this, because some devices may be incorrectly marked, but still work over BLE.
            node.Side = side;

            try
            {
                // The side assigned above is the one the progress message below reports.
                BleDevice.BleConnectNode(node);
            }
            catch (Exception ex)
            {
                // Every exception type is wrapped the same way, with the requested side attached.
                throw new ConnectionException(ex, side);
            }

            // Reported only after the connect call returned without error.
            RaiseProgressEvent("Established BLE connection on {0} side.", node.Side);
        }
    }
}
