namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDescriptor
{
    using Domain.Names;

    public class WriteDescriptorCommand : DescriptorCommandBase
    {
        public WriteDescriptorCommand()
            : base(CommandName.WriteDescriptor)
        {
            Parameters = new Parms();
        }

        public Parms Parameters { get; set; }

        public class Parms
        {
            public byte[] Value { get; set; }

            public bool WriteWithoutResponse { get; set; }
        }
    }
}
