/*
 * Runs final programming on each side whose instrument exists and is Online, left first and then
 * right, via the base-class FinalProgrammingSide.
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class LegacyFinalProgrammingWorkFlowItem : FinalProgrammingWorkFlowItem
    {
        public LegacyFinalProgrammingWorkFlowItem(FittingSession session) : base(session)
        {
           Protocols = Protocols.Legacy;
        }

        protected override void InnerExecute()
        {
            if (FittingSession.LeftInstrument != null &&
                FittingSession.LeftInstrument.Mode == HearingInstrumentMode.Online)
            {
                FinalProgrammingSide(FittingSession.LeftInstrument, Side.Left);
            }

            if (FittingSession.RightInstrument != null &&
                FittingSession.RightInstrument.Mode == HearingInstrumentMode.Online)
            {
                // The right side gets 50 as its extra argument when the left instrument was also
                // programmed, and 0 otherwise.
                FinalProgrammingSide(FittingSession.RightInstrument, Side.Right,
                    FittingSession.LeftInstrument == null || FittingSession.LeftInstrument.Mode != HearingInstrumentMode.Online ? 0 : 50);
            }
        }
    }
}
