namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Command to request that the device to change its packet length
    /// </summary>
    public class UpdatePacketLengthCommand : DeviceCommandBase
    {
        /// <summary>
        /// Parameters is created here so a new command never has a null Parms, and RequestedLength
        /// is 0 until set.
        /// </summary>
        public UpdatePacketLengthCommand()
            : base(CommandName.UpdatePacketLength)
        {
            Parameters = new Parms();
        }

        public Parms Parameters { get; set; }

        /// <summary>
        /// Defines the parameters for this command
        /// </summary>
        public class Parms
        {
            public int RequestedLength { get; set; }
        }
    }
}
