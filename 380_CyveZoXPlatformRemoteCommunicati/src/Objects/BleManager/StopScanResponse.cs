/*
 * Reply to a stop-scan command. The parameterless constructor passes no error details, while the
 * other forwards an error code and message, both under ResponseName.StopScan.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager
{
    public class StopScanResponse : ResponseBase
    {

        public StopScanResponse() : base(ResponseName.StopScan)
        { }

        public StopScanResponse(ResponseErrors errorCode, string errorMessage) : base(ResponseName.StopScan, errorCode, errorMessage)
        { }
    }
}
