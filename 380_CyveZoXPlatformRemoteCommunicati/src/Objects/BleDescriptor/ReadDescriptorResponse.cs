/*
 * Holds the bytes read from a descriptor, or an error code and message.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDescriptor
{
    using Domain.BaseClasses;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Response sent after attempting to read a Ble Descriptor.
    /// </summary>
    public class ReadDescriptorResponse : ResponseBase
    {
        public ReadDescriptorResponse()
            : base(ResponseName.ReadDescriptor)
        {
        }

        public ReadDescriptorResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.ReadDescriptor, errorCode, errorMessage)
        {
        }

        /// <summary>
        /// Unlike the Descriptors array in DiscoverDescriptorsResponse, this has no default and is
        /// null until assigned.
        /// </summary>
        public byte[] Value { get; set; }
    }
}
