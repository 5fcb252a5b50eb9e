namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.Names;

    public class GetRssiCommand : DeviceCommandBase
    {
        public GetRssiCommand()
            : base(CommandName.GetRssi)
        {
        }
    }
}
