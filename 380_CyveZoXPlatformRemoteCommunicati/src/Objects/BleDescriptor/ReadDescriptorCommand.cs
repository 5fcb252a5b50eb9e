namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDescriptor
{
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Command to request the device to read a Ble Descriptor
    /// </summary>
    public class ReadDescriptorCommand : DescriptorCommandBase
    {
        public ReadDescriptorCommand()
            : base(CommandName.ReadDescriptor)
        {
            // Parms has no members, but it is still created so Parameters is never null on a new
            // command.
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
