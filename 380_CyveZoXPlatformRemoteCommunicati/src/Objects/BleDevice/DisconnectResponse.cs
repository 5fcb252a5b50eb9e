namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;

    public class DisconnectResponse : DeviceResponseBase
    {
        public DisconnectResponse()
            : base(ResponseName.Disconnect)
        {
        }

        public DisconnectResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.Disconnect, errorCode, errorMessage)
        {
        }
    }
}
