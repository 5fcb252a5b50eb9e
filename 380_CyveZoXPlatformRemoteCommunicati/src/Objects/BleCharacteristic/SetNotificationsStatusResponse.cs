namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using Domain.BaseClasses;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Response sent after attempting to change the Notification status of a Ble Characteristic.
    /// </summary>
    public class SetNotificationsStatusResponse : ResponseBase
    {
        public SetNotificationsStatusResponse()
            : base(ResponseName.SetNotificationsStatus)
        {
        }

        /// <summary>
        /// Reports only the outcome of the notification status change through the error code and
        /// message, and the new status is not echoed.
        /// </summary>
        public SetNotificationsStatusResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.SetNotificationsStatus, errorCode, errorMessage)
        {
        }
    }
}
