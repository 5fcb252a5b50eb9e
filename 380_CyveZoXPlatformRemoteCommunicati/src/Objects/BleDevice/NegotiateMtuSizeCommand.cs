namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.Names;

    public class NegotiateMtuSizeCommand : DeviceCommandBase
    {
        public NegotiateMtuSizeCommand()
            : base(CommandName.NegotiateMtuSize)
        {
        }
    }
}
