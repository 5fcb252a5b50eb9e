namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.Names;

    public class GetMtuSizeCommand : DeviceCommandBase
    {
        public GetMtuSizeCommand()
            : base(CommandName.GetMtuSize)
        {
        }
    }
}
