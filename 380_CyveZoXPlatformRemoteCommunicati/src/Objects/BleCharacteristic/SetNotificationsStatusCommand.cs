namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Command to request the device to change the Notification status of a Ble Characteristic
    /// </summary>
    public class SetNotificationsStatusCommand : CharacteristicCommandBase
    {
        public SetNotificationsStatusCommand()
            : base(CommandName.SetNotificationsStatus)
        {
            Parameters = new Parms();
        }

        public Parms Parameters { get; set; }

        /// <summary>
        /// Defines the parameters for this command
        /// </summary>
        public class Parms
        {
            /// <summary>
            /// Enable defaults to false, so a new command asks to turn notifications off unless
            /// Enable is set to true.
            /// </summary>
            public bool Enable { get; set; }
        }
    }
}
