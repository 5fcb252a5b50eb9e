using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager
{

    /// <summary>
    /// Response from peripheral to client with the result of a scan for BLE devices.
    /// </summary>

    public class StartScanResponse : ResponseBase
    {

        /// <summary>
        /// Success response without an error code.
        /// </summary>
        public StartScanResponse() : base(ResponseName.StartScan)
        { }

        /// <summary>
        /// Error response; unlike the system responses, both arguments are required here.
        /// </summary>
        public StartScanResponse(ResponseErrors errorCode, string errorMessage) : base(ResponseName.StartScan, errorCode, errorMessage)
        { }
    }
}
