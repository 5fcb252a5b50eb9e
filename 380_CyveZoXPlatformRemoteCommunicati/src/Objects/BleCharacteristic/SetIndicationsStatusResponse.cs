namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using Domain.BaseClasses;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Response sent after attempting to change the Indication status of a Ble Characteristic.
    /// </summary>
    public class SetIndicationsStatusResponse : ResponseBase
    {
        public SetIndicationsStatusResponse()
            : base(ResponseName.SetIndicationsStatus)
        {
        }

        /// <summary>
        /// Reports only the outcome of the indication status change through the error code and
        /// message, and the new status is not echoed.
        /// </summary>
        public SetIndicationsStatusResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.SetIndicationsStatus, errorCode, errorMessage)
        {
        }
    }
}
