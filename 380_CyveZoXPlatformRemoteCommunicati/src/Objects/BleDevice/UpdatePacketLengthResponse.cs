/*
 * A response to the packet length command, built with either the success constructor or an error
 * code and message.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    using Domain.BaseClasses;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Response sent after changing the device packet length
    /// </summary>
    public class UpdatePacketLengthResponse : DeviceResponseBase
    {
        /// <summary>
        /// Success form: only the response name is set, and no length value is carried back.
        /// </summary>
        public UpdatePacketLengthResponse()
            : base(ResponseName.UpdatePacketLength)
        {
        }

        public UpdatePacketLengthResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.UpdatePacketLength, errorCode, errorMessage)
        {
        }
    }
}
