using DRANOZA.Markets.Products;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Fitting.Computations;

internal partial class ReceiverRecommendation
{
    /// <summary>
    /// BTE products keep their current receiver unless one of the powers the mid average asks for
    /// is on the product.
    /// </summary>
    private Receiver? GetRecommendedBTEReceiver(Product product, IAudiogramCurve airConduction)
    {
        var (_, midAverage, _, _) = GetAudiogramAveragesAndSlope(airConduction);

        return midAverage switch
        {
            >= 100 => ReceiverOrCurrent(product, DeviceConfiguration.DynamicRange100),
            > 49 => ReceiverOrCurrent(product, DeviceConfiguration.DynamicRange70),
            _ => ReceiverOrCurrent(product, DeviceConfiguration.DynamicRange60NM, DeviceConfiguration.DynamicRange40NM)
        };
    }
}
