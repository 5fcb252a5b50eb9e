using System;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDevice
{
    /// <summary>
    /// A response from one BLE device.
    /// </summary>
    public abstract class DeviceResponseBase : ResponseBase
    {
        protected DeviceResponseBase(ResponseName responseType)
            : base(responseType, null, null)
        {
        }

        protected DeviceResponseBase(ResponseName responseType, ResponseErrors errorCode, string errorMessage)
            : base(responseType, errorCode, errorMessage)
        {
        }

        public Guid DeviceId { get; set; }
    }
}
