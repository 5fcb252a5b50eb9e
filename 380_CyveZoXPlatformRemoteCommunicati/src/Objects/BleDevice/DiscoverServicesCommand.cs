namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.Names;
    using XPlatform.Ble.Contracts;

    public class DiscoverServicesCommand : DeviceCommandBase
    {
        public DiscoverServicesCommand()
            : base(CommandName.DiscoverServices)
        {
            Parameters = new Parms();
        }

        public Parms Parameters { get; set; }

        public class Parms
        {
            public Uuid[] ServiceIds { get; set; }
        }
    }
}
