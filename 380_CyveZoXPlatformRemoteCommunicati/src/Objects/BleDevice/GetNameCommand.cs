namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.Names;

    public class GetNameCommand : DeviceCommandBase
    {
        public GetNameCommand()
            : base(CommandName.GetName)
        {
        }
    }
}
