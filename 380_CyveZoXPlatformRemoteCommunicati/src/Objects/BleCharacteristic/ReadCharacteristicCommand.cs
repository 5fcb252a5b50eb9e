namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Command to request the device to read a Ble Characteristic
    /// </summary>
    public class ReadCharacteristicCommand : CharacteristicCommandBase
    {
        public ReadCharacteristicCommand()
            : base(CommandName.ReadCharacteristic)
        {
            // Parms is empty but always created, so Parameters is non-null and has the same shape
            // as on other commands.
            Parameters = new Parms();
        }

        public Parms Parameters { get; set; }

        /// <summary>
        /// Defines the parameters for this command
        /// </summary>
        public class Parms
        {
        }
    }
}
