/*
 * Synchronizes the hearing instruments over BLE, first with a side-to-side step and then each side
 * in parallel. The constructor rejects any session whose communication device is not an
 * IBluetoothLowEnergyDevice and throws SynchronizeException for both sides. A failure in the
 * side-to-side step is wrapped with its own error code, and the per-side step does not run.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Fittingt.Workflows;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// The BleSynchronizationWorkFlowItem triggers SideToSide synchronization
    /// and synchronizes each hearing-instrument.
    /// </summary>
    internal class BleSynchronizationWorkFlowItem : SynchronizationWorkFlowItem
    {
        public BleSynchronizationWorkFlowItem(FittingSession session) : base(session)
        {
            if (!(session.CommunicationDevice is IBluetoothLowEnergyDevice))
            {
                throw new SynchronizeException("Communication device must support BLE.", Side.Both, SynchronizeErrorCode.ValidateException);
            }
            Protocols = Protocols.Ble;
            ExecutionType =
                WorkFlowExecutionTypes.Sequential | WorkFlowExecutionTypes.Synchronous | WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            try
            {
                SideToSideSynchronization();
            }
            catch (Exception e)
            {
                throw new SynchronizeException(e.Message, Side.Both, SynchronizeErrorCode.SideToSideSynchronizationException, e);
            }
            // The left side gets no delay. The right side waits 50 ms only when a left instrument
            // exists, so a right-only session is not delayed.
            Task.WaitAll(new[]
            {
                Task.Run(() =>
                {
                    SynchronizeSide(FittingSession.LeftInstrument, Side.Left, 0);
                }),
                Task.Run(() =>
                {
                    // Apply 50 msec delay for second hi in binaural
                    SynchronizeSide(FittingSession.RightInstrument, Side.Right, FittingSession.LeftInstrument == null ? 0 : 50);
                })
            });
        }
    }
}
