/*
 * Command with no payload asking for a running scan to stop; the constructor fixes its
 * CommandName.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleManager
{
    public class StopScanCommand : CommandBase
    {

        public StopScanCommand() : base(CommandName.StopScan)
        { }
    }
}
