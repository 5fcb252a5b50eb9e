/*
 * Makes sure a hearing instrument object exists for every side that has a network node, running
 * both sides in parallel.
 */
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class BleCreateAndPairWorkFlowItem : Fittingt.Workflows.BleConnectWorkFlowItemBase
    {
        public BleCreateAndPairWorkFlowItem(FittingSession session) : base(session)
        {
            ExecutionType = WorkFlowExecutionTypes.Parallel | WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            ExecuteActions(GetActions(CanCreateAndPairInstrument, CreateAndPairInstrument), false);
        }

        private bool CanCreateAndPairInstrument(Side side)
        {
            var node = FittingSession.GetFittingNetworkNode(side);

            return node != null;
        }

        private void CreateAndPairInstrument(Side side)
        {
            var node = FittingSession.GetFittingNetworkNode(side);
            // The branch is chosen by the node's own Side, not the requested side. An instrument
            // already in the session is kept, not replaced. The progress event below is raised
            // even when nothing was created, and also when the node's side is neither Left nor
            // Right.
            if (node.Side == Side.Left && FittingSession.LeftInstrument == null)
                FittingSession.LeftInstrument = CreateInstrument(node);
            else if (node.Side == Side.Right && FittingSession.RightInstrument == null)
                FittingSession.RightInstrument = CreateInstrument(node);

            RaiseProgressEvent("Created {0} hearing instrument", node.Side);
        }
    }
}
