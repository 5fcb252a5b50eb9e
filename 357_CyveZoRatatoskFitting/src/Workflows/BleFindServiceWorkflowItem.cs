/*
 * Discovers BLE services for each side whose node exists, is online and is not yet connected. It
 * passes CanFindService and FindService to the base class's GetActions and ExecuteActions. Unlike
 * the other steps, its execution type carries only the Binaural flag.
 */
using System.Diagnostics;
using NLog;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class BleFindServiceWorkflowItem : Fittingt.Workflows.BleConnectWorkFlowItemBase
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.WorkFlow");

        public BleFindServiceWorkflowItem(FittingSession session) : base(session)
        {
            ExecutionType = WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            ExecuteActions(GetActions(CanFindService, FindService), true);
        }

        /// <summary>
        /// Returns false for a missing, offline or already connected node; the last two cases are
        /// logged.
        /// </summary>
        private bool CanFindService(Side side)
        {
            var node = FittingSession.GetFittingNetworkNode(side);
            if (node == null)
                return false;

            if (node.IsOffline)
            {
                Logger.Debug("I Side {0}: Node is offline.", node.Side);
                return false;
            }

            if (node.IsConnected)
            {
                Logger.Debug("I Side {0}: Node is already connected.", node.Side);
                return false;
            }

            return true;
        }

        private void FindService(Side side)
        {
            if (logger.IsDebugEnabled)
                logger.Debug($"[WorkFlow] BleFindServiceWorkflowItem.FindService: Side={side}");

            var node = FittingSession.GetFittingNetworkNode(side);

            // Exceptions from the device propagate unwrapped, unlike in the authenticate and
            // connect steps.
            BleDevice.BleFindServices(node);

            // Raised only after discovery returned without error.
            RaiseProgressEvent("Discovered services for {0} side.", node.Side);
        }
    }
}
