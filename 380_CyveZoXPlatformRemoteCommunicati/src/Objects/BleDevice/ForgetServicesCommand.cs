namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.Names;

    public class ForgetServicesCommand : DeviceCommandBase
    {
        public ForgetServicesCommand()
            : base(CommandName.ForgetServices)
        {
        }
    }
}
