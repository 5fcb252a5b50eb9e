namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService
{
    using Domain.BaseClasses;
    using Domain.Names;
    using XPlatform.Ble.Contracts;
    using Domain.Objects.BleDevice;

    public class DiscoverIncludedServicesResponse : DeviceResponseBase
    {
        public DiscoverIncludedServicesResponse()
            : base(ResponseName.DiscoverIncludedServices)
        {
        }

        public DiscoverIncludedServicesResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.DiscoverIncludedServices, errorCode, errorMessage)
        {
        }

        public Uuid[] Services { get; set; } = Array.Empty<Uuid>();
    }
}
