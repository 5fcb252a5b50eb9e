using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.ProjectExtensions
{
    /// <summary>
    /// Checks and calls the WebLink device makes on protocols, nodes and BLE devices.
    /// </summary>
    public static class ProjectExtensions
    {
        public static bool Intersects(this Protocols protocols, Protocols other) => (protocols & other) != 0;

        public static void ProtocolMustBeBle(this FittingNetworkNode node)
        {
            if (node.Protocol != Protocols.Ble)
            {
                throw new CommunicationException(node.Side, $"Node protocol is {node.Protocol}, not Ble");
            }
        }

        /// <summary>
        /// Bonds without a passcode.
        /// </summary>
        [System.CLSCompliant(false)]
        public static Task<IDeviceIdentity> PerformBonding(this IBleDevice device) => device.PerformBonding(null);
    }
}
