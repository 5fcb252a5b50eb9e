/*
 * Runs final programming over BLE. The left and right instruments are programmed concurrently on
 * two tasks, and the step waits for both. The constructor throws a FinalProgrammingException for
 * both sides when the communication device lacks BLE support.
 */
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// This workflow item handles final programming with Ble protocol.
    /// </summary>
    internal class BleFinalProgrammingWorkFlowItem : FinalProgrammingWorkFlowItem
    {
        private readonly IBluetoothLowEnergyDevice ble;

        public BleFinalProgrammingWorkFlowItem(FittingSession session) : base(session)
        {
            ble = session.CommunicationDevice as IBluetoothLowEnergyDevice;

            if (ble == null)
                throw new Product.FittingSessionExceptions.FinalProgrammingException("Communication device must support BLE.",
                    Side.Both, Product.FittingSessionExceptions.FinalProgrammingErrorCode.ProgrammingFailed);

            Protocols = Protocols.Ble;
            ExecutionType = WorkFlowExecutionTypes.Sequential |
                WorkFlowExecutionTypes.Synchronous | 
                WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            // WaitAll blocks until both tasks end. If either throws, it raises an
            // AggregateException once both have finished.
            Task.WaitAll(
                Task.Run(() => {
                    // A side without an instrument is skipped, and its task completes at once.
                    if (FittingSession.LeftInstrument != null)
                        FinalProgrammingSide(FittingSession.LeftInstrument, Side.Left, 0);
                }),
                Task.Run(() => {
                    if (FittingSession.RightInstrument != null)
                        FinalProgrammingSide(FittingSession.RightInstrument, Side.Right, FittingSession.LeftNode == null ? 0 : 50);
                })
            );
        }
    }
}
