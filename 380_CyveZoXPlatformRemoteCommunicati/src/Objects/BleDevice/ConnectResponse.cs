namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;

    public class ConnectResponse : DeviceResponseBase
    {
        public ConnectResponse()
            : base(ResponseName.Connect)
        {
        }

        public ConnectResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.Connect, errorCode, errorMessage)
        {
        }
    }
}
