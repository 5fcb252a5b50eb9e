namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;

    public class GetRssiResponse : DeviceResponseBase
    {
        public GetRssiResponse()
            : base(ResponseName.GetRssi)
        {
        }

        public GetRssiResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.GetRssi, errorCode, errorMessage)
        {
        }

        public int Rssi { get; set; }
    }
}
