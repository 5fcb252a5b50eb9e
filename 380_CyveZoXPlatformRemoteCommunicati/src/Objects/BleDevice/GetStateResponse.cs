namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;
    using XPlatform.Ble.Contracts;

    public class GetStateResponse : DeviceResponseBase
    {
        public GetStateResponse()
            : base(ResponseName.GetState)
        {
        }

        public GetStateResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.GetState, errorCode, errorMessage)
        {
        }

        public DeviceState State { get; set; }
    }
}
