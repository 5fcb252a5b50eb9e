using DRANOZA.Fitting.Core.Interfaces.Models;
using CyveZo.Ratatosk;

namespace DRANOZA.Fitting.Core.Models;

/// <summary>
/// Maps node modes from the device library onto the application's device states.
/// </summary>
internal static class Extensions
{
    public static DeviceState ToDeviceState(this FittingNetworkNodeMode nodeMode)
    {
        return nodeMode switch
        {
            FittingNetworkNodeMode.BaseMode => DeviceState.Detected,
            FittingNetworkNodeMode.InTransit => DeviceState.DetectedAndTransient,
            FittingNetworkNodeMode.TransientMode => DeviceState.DetectedAndNotFit,
            FittingNetworkNodeMode.GainReductionResetIsEnabled => DeviceState.DetectedAndGainReduced,
            FittingNetworkNodeMode.Operational => DeviceState.FittedAndConnected,
            _ => DeviceState.Detected
        };
    }
}
