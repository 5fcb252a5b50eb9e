namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDescriptor
{
    using Domain.BaseClasses;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Response sent after attempting to write a Ble Descriptor Value.
    /// </summary>
    public class WriteDescriptorResponse : ResponseBase
    {
        public WriteDescriptorResponse()
            : base(ResponseName.WriteDescriptor)
        {
        }

        /// <summary>
        /// Carries only the outcome of the write and no value, unlike ReadDescriptorResponse.
        /// </summary>
        public WriteDescriptorResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.WriteDescriptor, errorCode, errorMessage)
        {
        }
    }
}
