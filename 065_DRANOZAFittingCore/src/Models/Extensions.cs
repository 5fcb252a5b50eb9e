/*
 * Maps a node's network mode to the fitting layer's DeviceState, with any unlisted mode falling
 * back to DeviceState.Normal.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using CyveZo.Ratatosk;

namespace DRANOZA.Fitting.Core.Models;

internal static class Extensions
{
    public static DeviceState ToDeviceState(this FittingNetworkNodeMode nodeMode)
    {
        // A node in Fitting mode is reported as Connected, and NotConnectible maps to
        // NotConnectable.
        return nodeMode switch
        {
            FittingNetworkNodeMode.Normal => DeviceState.Connectable,
            FittingNetworkNodeMode.Dfu => DeviceState.InDFUMode,
            FittingNetworkNodeMode.NotConnectible => DeviceState.NotConnectable,
            FittingNetworkNodeMode.Charging => DeviceState.Charging,
            FittingNetworkNodeMode.Fitting => DeviceState.Connected,
            _ => DeviceState.Normal
        };
    }
}
