using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.Core.Models;
using CyveZo.Ratatosk;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.Core;

partial class ConnectionManager
{
    /// <summary>
    /// The catalogue product of the node's device name and private label, as a hearing device; a
    /// flex node takes its flex product's identity. Null when the catalogue holds no product.
    /// </summary>
    private HearingDevice? GetHearingDevice(FittingNetworkNode node)
    {
        var deviceName = new StringVersion(node.DeviceName);
        var productId = deviceName.Name ?? node.DeviceName;

        var product = node.IsFlexDevice
            ? _ProductCatalog.GetFlexProduct(productId, node.PrivateLabel)
            : _ProductCatalog.GetProduct(productId, node.PrivateLabel);

        if (product is null)
        {
            return null;
        }

        if (node.IsFlexDevice && deviceName.Version is not null)
        {
            FlexifyNode(node, product, deviceName);
        }

        return new HearingDeviceInternal(node, product, _DeviceSession.Beep);
    }
}
