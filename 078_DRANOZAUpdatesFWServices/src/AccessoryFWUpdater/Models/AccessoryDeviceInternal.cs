/*
 * Extends AccessoryDevice with a FittingNetworkNode reference that only code in this assembly can
 * read or set.
 */
using DRANOZA.Updates.FW.Services.Interfaces.AccessoryFWUpdater.Models;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;

namespace DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Models
{
    #pragma warning disable CS1591
    public class AccessoryDeviceInternal : AccessoryDevice
    {
        internal FittingNetworkNode AccessoryNode { get; set; }
    }
}
