namespace CyveZo.XPlatform.RemoteCommunication.Domain
{
    using Domain.Names;
    using Domain.Objects.BleCharacteristic;

    /// <summary>
    /// Command to request the device to write the packets queued for a Ble Characteristic.
    /// </summary>
    public class ExecuteWriteCharacteristicBatchCommand : CharacteristicCommandBase
    {
        public ExecuteWriteCharacteristicBatchCommand()
            : base(CommandName.ExecuteWriteCharacteristicBatch)
        {
            Parameters = new BatchParms();
        }

        public BatchParms Parameters { get; set; }

        /// <summary>
        /// Defines the parameters for this command
        /// </summary>
        public class BatchParms
        {
            public bool WriteWithOutResponse { get; set; }
        }
    }
}
