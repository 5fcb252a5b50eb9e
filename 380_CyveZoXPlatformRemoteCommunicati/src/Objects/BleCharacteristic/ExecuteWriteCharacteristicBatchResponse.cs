namespace CyveZo.XPlatform.RemoteCommunication.Domain
{
    using Domain.BaseClasses;
    using Domain.Names;

    /// <summary>
    /// Response sent after attempting to write the packets queued for a Ble Characteristic.
    /// </summary>
    public class ExecuteWriteCharacteristicBatchResponse : ResponseBase
    {
        public ExecuteWriteCharacteristicBatchResponse()
            : base(ResponseName.ExecuteWriteCharacteristicBatch)
        {
        }

        public ExecuteWriteCharacteristicBatchResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.ExecuteWriteCharacteristicBatch, errorCode, errorMessage)
        {
        }
    }
}
