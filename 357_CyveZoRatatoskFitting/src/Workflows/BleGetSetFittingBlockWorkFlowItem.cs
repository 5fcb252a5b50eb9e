/*
 * A workflow item tied to a fitting session that holds a doRead flag fixed at construction.
 */
namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class BleGetSetFittingBlockWorkFlowItem : WorkFlowItem
    {
        private readonly bool DoRead;

        public BleGetSetFittingBlockWorkFlowItem(FittingSession session, bool doRead) : base(session)
        {
            this.DoRead = doRead;
        }

        protected override void InnerExecute()
        {
        }
    }
}
