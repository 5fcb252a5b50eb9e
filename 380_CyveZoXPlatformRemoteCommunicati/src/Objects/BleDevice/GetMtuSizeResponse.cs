namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;

    public class GetMtuSizeResponse : DeviceResponseBase
    {
        public GetMtuSizeResponse()
            : base(ResponseName.GetMtuSize)
        {
        }

        public GetMtuSizeResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.GetMtuSize, errorCode, errorMessage)
        {
        }

        public int MtuSize { get; set; }
    }
}
