/*
 * Runs side-to-side synchronization, then starts the current program on the right and left
 * instruments in parallel tasks and blocks until both end. No side is selected or checked for null
 * here, so each call receives the session's instrument as it is.
 */
using System.Threading.Tasks;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fittingt.Workflows;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// The BLEStartProgramWorkFlowItem starts the current programs in hearing-instruments to transmit OS Running block to AID.
    /// </summary>
    internal class BleStartProgramWorkItem : StartProgramWorkItem
    {
        public BleStartProgramWorkItem(FittingSession session) : base(session)
        {
            Protocols = Protocols.Ble;
        }

        protected override void InnerExecute()
        {
            // Synchronization completes before either start task is created.
            SideToSideSynchronization();

            Task.WaitAll(new[]
            {
                Task.Run(() =>
                {
                    StartProgramOnSide(FittingSession.RightInstrument, Side.Right);
                }),
                Task.Run(() =>
                {
                    StartProgramOnSide(FittingSession.LeftInstrument, Side.Left);
                })
            });
        }

    }
}
