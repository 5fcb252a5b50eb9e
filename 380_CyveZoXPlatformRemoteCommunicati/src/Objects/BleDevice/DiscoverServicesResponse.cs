namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;
    using XPlatform.Ble.Contracts;

    public class DiscoverServicesResponse : DeviceResponseBase
    {
        public DiscoverServicesResponse()
            : base(ResponseName.DiscoverServices)
        {
        }

        public DiscoverServicesResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.DiscoverServices, errorCode, errorMessage)
        {
        }

        public Uuid[] Services { get; set; } = Array.Empty<Uuid>();
    }
}
