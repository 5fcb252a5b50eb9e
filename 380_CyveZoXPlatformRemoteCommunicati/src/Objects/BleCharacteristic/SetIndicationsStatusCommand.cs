namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Command to request the device to change the Indication status of a Ble Characteristic
    /// </summary>
    public class SetIndicationsStatusCommand : CharacteristicCommandBase
    {
        public SetIndicationsStatusCommand()
            : base(CommandName.SetIndicationsStatus)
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
            /// Enable defaults to false, so a new command asks to turn indications off unless
            /// Enable is set to true.
            /// </summary>
            public bool Enable { get; set; }
        }
    }
}
