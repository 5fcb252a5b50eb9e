/*
 * Holds the descriptor ids found on a characteristic, or an error code and message.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using System;
    using XPlatform.Ble.Contracts;
    using Domain.BaseClasses;
    using Domain.Objects.BleDevice;
    using Domain.Names;
    using Newtonsoft.Json;

    /// <summary>
    /// Response sent after attempting to find the Descriptors present on this Ble Characateristic.
    /// </summary>
    public class DiscoverDescriptorsResponse : ResponseBase
    {
        public DiscoverDescriptorsResponse()
            : base(ResponseName.DiscoverDescriptors)
        {
        }

        /// <summary>
        /// Error form; Descriptors keeps its empty default.
        /// </summary>
        public DiscoverDescriptorsResponse(ResponseErrors errorCode, string errorMessage)
            : base(ResponseName.DiscoverDescriptors, errorCode, errorMessage)
        {
        }

        /// <summary>
        /// Starts as an empty array, so a response built without results reads as no descriptors
        /// rather than null.
        /// </summary>
        public Uuid[] Descriptors { get; set; } = Array.Empty<Uuid>();
    }
}
