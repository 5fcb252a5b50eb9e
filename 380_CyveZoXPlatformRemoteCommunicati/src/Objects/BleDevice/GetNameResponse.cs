namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;

    public class GetNameResponse : DeviceResponseBase
    {
        public GetNameResponse()
            : base(ResponseName.GetName)
        {
        }

        public GetNameResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.GetName, errorCode, errorMessage)
        {
        }

        public string Name { get; set; }
    }
}
