/*
 * Marks each side that has a node as connected. It sets the connected flag on the node and, if
 * present, on its instrument, then raises the node's connection-finalized event. The left side is
 * handled before the right.
 */
namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class BleFinalizeConnectWorkFlowItem : Fittingt.Workflows.BleConnectWorkFlowItemBase
    {
        public BleFinalizeConnectWorkFlowItem(FittingSession session) : base(session)
        {
            ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            if (logger.IsTraceEnabled)
                logger.Trace("[BleFinalizeConnectWorkFlowItem] InnerExecute called");

            if (FittingSession.LeftNode != null)
            {
                // The flags are set before the event below, so handlers already see the node as
                // connected.
                FittingSession.LeftNode.IsConnected = true;
                if (logger.IsDebugEnabled) logger.Debug("FittingSession.LeftNode.IsConnected = true");

                // The instrument is optional. A node without one is still flagged and finalized.
                if (FittingSession.LeftInstrument != null)
                {
                    FittingSession.LeftInstrument.IsConnected = true;
                    if (logger.IsTraceEnabled) logger.Debug("FittingSession.LeftInstrument.IsConnected = true");
                }

                // Raised once per side, after all of that side's flags are set.
                FittingSession.LeftNode.RaiseNodeConnectionFinalized();
            }

            // The right side goes through the same steps, independent of whether a left node
            // exists.
            if (FittingSession.RightNode != null)
            {
                FittingSession.RightNode.IsConnected = true;
                if (logger.IsDebugEnabled) logger.Debug("FittingSession.RightNode.IsConnected = true");

                if (FittingSession.RightInstrument != null)
                {
                    FittingSession.RightInstrument.IsConnected = true;
                    if (logger.IsTraceEnabled) logger.Debug("FittingSession.RightInstrument.IsConnected = true");
                }

                FittingSession.RightNode.RaiseNodeConnectionFinalized();
            }
        }
    }
}
