/*
 * Stops the current program on the right and left instruments in two parallel tasks and waits for
 * both. Each call receives the session's instrument even when it is null.
 */
using System.Threading.Tasks;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fittingt.Workflows;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// The BLEStopProgramWorkFlowItem stops the current programs in hearing-instruments.
    /// </summary>
    internal class BleStopProgramWorkFlowItem : StopProgramWorkFlowItem
    {
        public BleStopProgramWorkFlowItem(FittingSession session) : base(session)
        {
            Protocols = Protocols.Ble;
        }

        protected override void InnerExecute()
        {
            // If either side throws, WaitAll raises an AggregateException only after both tasks
            // have completed.
            Task.WaitAll(new[]
            {
                Task.Run(() =>
                {
                    StopProgramOnSide(FittingSession.RightInstrument, Side.Right);
                }),
                Task.Run(() =>
                {
                    StopProgramOnSide(FittingSession.LeftInstrument, Side.Left);
                })
            });
        }

    }
}
