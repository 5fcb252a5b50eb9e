namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.Names;

    public class DisconnectCommand : DeviceCommandBase
    {
        public DisconnectCommand()
            : base(CommandName.Disconnect)
        {
        }
    }
}
