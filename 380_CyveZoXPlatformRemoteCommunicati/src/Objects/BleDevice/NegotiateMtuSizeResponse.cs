namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;

    public class NegotiateMtuSizeResponse : DeviceResponseBase
    {
        public NegotiateMtuSizeResponse()
            : base(ResponseName.NegotiateMtuSize)
        {
        }

        public NegotiateMtuSizeResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.NegotiateMtuSize, errorCode, errorMessage)
        {
        }

        public int MtuSize { get; set; }
    }
}
