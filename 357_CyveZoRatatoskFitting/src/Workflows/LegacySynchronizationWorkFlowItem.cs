/*
 * Runs side-to-side synchronization and then synchronizes each instrument, left before right,
 * using the base-class helpers.
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class LegacySynchronizationWorkFlowItem : SynchronizationWorkFlowItem
    {
        internal LegacySynchronizationWorkFlowItem(FittingSession session) : base(session)
        {
            ExecutionType = WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Synchronous | WorkFlowExecutionTypes.Monaural;
            Protocols = Protocols.Legacy;
        }

        protected override void InnerExecute()
        {
            SideToSideSynchronization();

            SynchronizeSide(FittingSession.LeftInstrument, Side.Left);

            // The right side gets 50 as its extra argument when the left instrument is Online, and
            // 0 when it is null or not Online.
            SynchronizeSide(FittingSession.RightInstrument, Side.Right,
                FittingSession.LeftInstrument == null || FittingSession.LeftInstrument.Mode != HearingInstrumentMode.Online ? 0 : 50);
        }
    }
}
