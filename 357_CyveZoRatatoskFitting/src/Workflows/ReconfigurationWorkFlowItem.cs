/*
 * Abstract step that applies ReconfigurationValues to the instruments selected by Side, left first
 * and then right. Each subclass supplies ReconfigureSide for a single side.
 */
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    public abstract class ReconfigurationWorkFlowItem : WorkFlowItem
    {
        public ReconfigurationValues ReconfigurationValues { get; internal set; }
        public Side Side { get; internal set; }

        public ReconfigurationWorkFlowItem(FittingSession session) : base(session)
        {
            // Both JSON and binary protocols are supported, and execution may be monaural or
            // binaural.
            base.Protocols = Protocols.JSONProtocol | Protocols.BinaryProtocol;
            this.ExecutionType = WorkFlowExecutionTypes.Monaural | WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            // A side is reconfigured only if Side selects it and the session has an instrument on
            // it, so a missing instrument is skipped silently.
            if (Side == Side.Both || Side == Side.Left)
            {
                if (this.FittingSession.LeftInstrument != null)
                    ReconfigureSide(Side.Left);
            }

            if (Side == Side.Both || Side == Side.Right)
            {
                if (this.FittingSession.RightInstrument != null)
                    ReconfigureSide(Side.Right);
            }
        }

        protected abstract void ReconfigureSide(Side side);
    }
}
