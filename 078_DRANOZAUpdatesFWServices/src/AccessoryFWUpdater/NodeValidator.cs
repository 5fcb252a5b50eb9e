using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Interfaces;

namespace DRANOZA.Updates.FW.Services.AccessoryFWUpdater
{
    /// <summary>
    /// Accepts only nodes that are accessories, so a hearing instrument found by the same
    /// detection is never offered a firmware update.
    /// </summary>
    public class NodeValidator : INodeValidator
    {
        public bool VerifyAccessory(FittingNetworkNode accessoryNode)
        {
            return accessoryNode != null
                && accessoryNode.NodeType == FittingNetworkNodeType.Accessory;
        }

        public void Dispose()
        {
        }
    }
}
