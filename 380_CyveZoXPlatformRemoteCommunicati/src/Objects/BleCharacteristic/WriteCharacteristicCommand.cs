namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using System;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Command to request the device to write a Ble Characteristic
    /// </summary>
    public class WriteCharacteristicCommand : CharacteristicCommandBase
    {
        public WriteCharacteristicCommand()
            : base(CommandName.WriteCharacteristic)
        {
            Parameters = new Parms();
        }

        public Parms Parameters { get; set; }

        /// <summary>
        /// Defines the parameters for this command
        /// </summary>
        public class Parms
        {
            public bool WriteWithoutResponse { get; set; }

            /// <summary>
            /// Starts as an empty array, so an unset command carries zero bytes rather than null.
            /// </summary>
            public byte[] Value { get; set; } = Array.Empty<byte>();
        }

        /// <summary>
        /// Reads Parameters directly, so Parameters must not be null when this is called. The value
        /// bytes are left out, and only the flag is shown.
        /// </summary>
        public override string ToString()
        {
            return $"{GetType().Name} (CharacteristicId: {CharacteristicId}, (ServiceId: {ServiceId}), " +
                   $"(DeviceId: {DeviceId}), Id: {Id}, WriteWithoutResponse={Parameters.WriteWithoutResponse}";
        }
    }
}
