/*
 * Creates instrument objects from the session's left and right nodes one after the other, and
 * replaces any instrument already set. The constructor rejects a communication device that does
 * not implement IBluetoothLowEnergyDevice.
 */
using System;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    /// <summary>
    /// This workflow item handles adding BLE hearing instruments to the fitting session.
    /// </summary>
    internal class BleCreateHearingInstrumentWorkFlowItem : ConnectWorkFlowItem
    {
        /// <summary>
        /// Set from the session's communication device; a failed cast makes construction throw
        /// ArgumentException.
        /// </summary>
        private readonly IBluetoothLowEnergyDevice ble;

        public BleCreateHearingInstrumentWorkFlowItem(FittingSession session) : base(session)
        {
            this.ble = session.CommunicationDevice as IBluetoothLowEnergyDevice;

            if (this.ble == null)
                throw new ArgumentException("Communication device must support BLE");

            Protocols = Protocols.Ble;
            ExecutionType = WorkFlowExecutionTypes.Sequential|
                WorkFlowExecutionTypes.Synchronous|
                WorkFlowExecutionTypes.Binaural;
        }

        protected override void InnerExecute()
        {
            // Each side is created only when its node exists, and an existing instrument on that
            // side is overwritten.
            if (FittingSession.LeftNode != null)
            {
                FittingSession.LeftInstrument = CreateInstrument(FittingSession.LeftNode);
                RaiseProgressEvent("Created left hearing instrument");
            }
            if (FittingSession.RightNode != null)
            {
                FittingSession.RightInstrument = CreateInstrument(FittingSession.RightNode);
                RaiseProgressEvent("Created right hearing instrument");
            }
        }
    }
}
