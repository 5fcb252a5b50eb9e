using System.Collections.Generic;

namespace CyveZo.XPlatform.RemoteCommunication.Domain
{
    using Domain.Names;
    using Domain.Objects.BleCharacteristic;

    /// <summary>
    /// Command to request the device to queue packets for a Ble Characteristic; they are written when the batch is executed.
    /// </summary>
    public class PrepareWriteCharacteristicBatchCommand : CharacteristicCommandBase
    {
        public PrepareWriteCharacteristicBatchCommand()
            : base(CommandName.PrepareWriteCharacteristicBatch)
        {
            Parameters = new BatchParms();
        }

        public BatchParms Parameters { get; set; }

        /// <summary>
        /// Defines the parameters for this command
        /// </summary>
        public class BatchParms
        {
            public List<byte[]> Value { get; set; } = new List<byte[]>();
        }
    }
}
