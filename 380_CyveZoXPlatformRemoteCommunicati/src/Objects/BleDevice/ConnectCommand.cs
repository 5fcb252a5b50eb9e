namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.Names;

    public class ConnectCommand : DeviceCommandBase
    {
        public ConnectCommand()
            : base(CommandName.Connect)
        {
        }
    }
}
