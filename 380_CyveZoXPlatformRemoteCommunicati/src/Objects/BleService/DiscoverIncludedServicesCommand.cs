namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService
{
    using Domain.Names;

    public class DiscoverIncludedServicesCommand : ServiceCommandBase
    {
        public DiscoverIncludedServicesCommand()
            : base(CommandName.DiscoverIncludedServices)
        {
        }
    }
}
