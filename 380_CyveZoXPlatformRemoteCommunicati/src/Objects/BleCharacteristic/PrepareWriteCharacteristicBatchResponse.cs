namespace CyveZo.XPlatform.RemoteCommunication.Domain
{
    using Domain.BaseClasses;
    using Domain.Names;

    /// <summary>
    /// Response sent after attempting to queue a batch of packets for a Ble Characteristic.
    /// </summary>
    public class PrepareWriteCharacteristicBatchResponse : ResponseBase
    {
        public PrepareWriteCharacteristicBatchResponse()
            : base(ResponseName.PrepareWriteCharacteristicBatch)
        {
        }

        public PrepareWriteCharacteristicBatchResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.PrepareWriteCharacteristicBatch, errorCode, errorMessage)
        {
        }
    }
}
