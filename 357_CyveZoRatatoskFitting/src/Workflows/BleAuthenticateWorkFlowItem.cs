/*
 * Authenticates each side's BLE node as one connect step, with both sides run in parallel.
 * CanAuthenticateNode and AuthenticateNode are handed to the base class's GetActions and
 * ExecuteActions. Any failure leaves AuthenticateNode as an AuthenticationFailedException.
 */
using System;
using System.Diagnostics;
using NLog;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class BleAuthenticateWorkFlowItem : Fittingt.Workflows.BleConnectWorkFlowItemBase
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.WorkFlow");

        public BleAuthenticateWorkFlowItem(FittingSession session) : base(session)
        {
            ExecutionType = WorkFlowExecutionTypes.Parallel | WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            ExecuteActions(GetActions(CanAuthenticateNode, AuthenticateNode), true);
        }

        /// <summary>
        /// Returns false for a missing, offline or already connected node. Offline and connected
        /// cases are logged.
        /// </summary>
        private bool CanAuthenticateNode(Side side)
        {
            var node = FittingSession.GetFittingNetworkNode(side);
            if (node == null)
                return false;

            if (node.IsOffline)
            {
                Logger.Debug("I Side {0}: Node is offline. Skipping authentication", node.Side);
                return false;
            }

            if (node.IsConnected)
            {
                Logger.Debug("I Side {0}: Node is already connected. Skipping authentication", node.Side);
                return false;
            }

            return true;
        }

        private void AuthenticateNode(Side side)
        {
            if (logger.IsDebugEnabled)
                logger.Debug($"[WorkFlow] BleAuthenticateWorkFlowItem.AuthenticateNode: Side={side}");

            var node = FittingSession.GetFittingNetworkNode(side);

            try
            {
                BleDevice.BleAuthenticate(node);
            }
            catch (AuthenticationFailedException)
            {
                // An AuthenticationFailedException is rethrown unchanged so it is not wrapped
                // twice.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped, keeping its message, with the side and the
                // original exception passed as arguments.
                throw new AuthenticationFailedException(ex.Message, new object[] { side, ex });
            }

            // Raised only after authentication returned without error.
            RaiseProgressEvent("{0} is authenticated.", node.Side);
        }
    }
}
