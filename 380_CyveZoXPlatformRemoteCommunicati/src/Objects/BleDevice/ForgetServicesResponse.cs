namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;

    public class ForgetServicesResponse : DeviceResponseBase
    {
        public ForgetServicesResponse()
            : base(ResponseName.ForgetServices)
        {
        }

        public ForgetServicesResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.ForgetServices, errorCode, errorMessage)
        {
        }
    }
}
