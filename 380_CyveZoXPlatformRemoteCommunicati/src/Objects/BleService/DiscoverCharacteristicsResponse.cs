namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService
{
    using Domain.BaseClasses;
    using Domain.Names;
    using XPlatform.Ble.Contracts;
    using Domain.Objects.BleDevice;

    public class DiscoverCharacteristicsResponse : DeviceResponseBase
    {
        public DiscoverCharacteristicsResponse()
            : base(ResponseName.DiscoverCharacteristics)
        {
        }

        public DiscoverCharacteristicsResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.DiscoverCharacteristics, errorCode, errorMessage)
        {
        }

        public Characteristic[] Characteristics { get; set; } = Array.Empty<Characteristic>();

        public class Characteristic
        {
            public Uuid Uuid { get; set; }

            public CharProperties Properties { get; set; }
        }
    }
}
