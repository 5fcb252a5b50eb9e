namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.Names;

    public class GetStateCommand : DeviceCommandBase
    {
        public GetStateCommand()
            : base(CommandName.GetState)
        {
        }
    }
}
