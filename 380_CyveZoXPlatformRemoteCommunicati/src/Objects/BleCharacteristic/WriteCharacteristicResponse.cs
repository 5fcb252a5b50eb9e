namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using Domain.BaseClasses;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Response sent after attempting to find write a Ble Characteristic Value.
    /// </summary>
    public class WriteCharacteristicResponse : ResponseBase
    {
        public WriteCharacteristicResponse()
            : base(ResponseName.WriteCharacteristic)
        {
        }

        /// <summary>
        /// Like WriteDescriptorResponse, this carries no value back, and only the error code and
        /// message describe the outcome.
        /// </summary>
        public WriteCharacteristicResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.WriteCharacteristic, errorCode, errorMessage)
        {
        }
    }
}
