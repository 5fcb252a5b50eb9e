/*
 * Picks a receiver for a hearing-aid product from its air-conduction audiogram. Legacy products
 * take their first receiver; otherwise the form factor chooses the RIE rules or the BTE method.
 * The RIE rules use low and mid threshold averages plus the steepest 1k to 4k slope, then look up
 * receivers by power configuration, falling back through alternatives with ?? when a product lacks
 * one.
 */
using DRANOZA.Markets.Products;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Fitting.Computations;

public interface IReceiverRecommendation
{
    Receiver? GetRecommendedReceiver(Product product, IAudiogramCurve airConduction);
}

internal partial class ReceiverRecommendation : IReceiverRecommendation
{
    public Receiver? GetRecommendedReceiver(Product product, IAudiogramCurve airConduction)
    {
        // The legacy check runs before any audiogram check, so a null or short curve still yields
        // the product's first receiver here.
        if (product is not null && product.IsLegacy())
            return product.Receivers?.FirstOrDefault();

        Receiver? receiver = null;

        // With fewer than two curve points the result is null, since the slope calculator rejects
        // curves with under two points.
        if (product != null && airConduction is not null &&
            airConduction.CurvePoints.Count >= 2)
        {
            receiver = product.FormFactor switch
            {
                FormFactor.RIE or FormFactor.SP or FormFactor.InEData => GetRecommendedRIEReceiver(
                    product, airConduction),
                _ => GetRecommendedBTEReceiver(product, airConduction)
            };
        }

        return receiver;
    }

    private Receiver? GetRecommendedRIEReceiver(Product product, IAudiogramCurve airConduction)
    {
        var (lowAverage, midAverage, _, slope) = GetAudiogramAveragesAndSlope(airConduction);

        // The mid average is tested first, so 100 or more always gives DynamicRange100. Otherwise
        // a low average of 35 with slope 20 takes the first arm, while a low average of 45 matches
        // no earlier pattern and lands in the default arm.
        return midAverage switch
        {
            >= 100 => Receiver(product, DeviceConfiguration.DynamicRange100),
            _ => lowAverage switch
            {
                < 41 when slope < 30 => Receiver(product, DeviceConfiguration.DynamicRange60NM_Right_AC175_Left_AC115)
                                        ?? Receiver(product, DeviceConfiguration.DynamicRange60NM_Right_AC115_Left_AC115)
                                        ?? Receiver(product, DeviceConfiguration.DynamicRange60NM),
                < 41 when slope >= 30 => Receiver(product, DeviceConfiguration.DynamicRange60NM_Right_AC115_Left_AC115)
                                         ?? Receiver(product, DeviceConfiguration.DynamicRange60NM),
                > 49 when midAverage < 100 => Receiver(product, DeviceConfiguration.DynamicRange70),
                _ => Receiver(product, DeviceConfiguration.DynamicRange40NM_Right_AC115_Left_AC175)
                     ?? Receiver(product, DeviceConfiguration.DynamicRange40NM)
            }
        };
    }

    private Receiver? Receiver(Product product, DeviceConfiguration power) 
        => product.Receivers!.FirstOrDefault(r => r.Power == power);

    /// <summary>
    /// When no receiver matches any of the given powers, this returns the product's CurrentReceiver
    /// instead of null.
    /// </summary>
    private Receiver? ReceiverOrCurrent(Product product, params DeviceConfiguration[] powers) 
        => product.Receivers!.FirstOrDefault(r => r != null && powers.Contains(r.Power), product.CurrentReceiver);

    private record struct AudiogramAveragesAndSlope(
        double LowAverage,
        double MidAverage,
        double HighAverage,
        double Slope);

    private AudiogramAveragesAndSlope GetAudiogramAveragesAndSlope(IAudiogramCurve airConduction)
    {
        var lowAvgData = airConduction.CurvePoints
            .Where(p => new[] { 250, 500 }.Contains((int)p.Frequency))
            .ToArray();
        // If neither frequency is present, the average is 0, which steers toward the low-average
        // arms.
        var lowAvgThreshold = lowAvgData.Any() ? lowAvgData.Average(p => p.Intensity) : 0;

        var midAvgData = airConduction.CurvePoints
            .Where(p => new[] { 500, 1000, 2000 }.Contains((int)p.Frequency)).ToArray();
        var midAvgThreshold = midAvgData.Any() ? midAvgData.Average(p => p.Intensity) : 0;

        var highAvgData = airConduction.CurvePoints
            .Where(p => new[] { 1000, 2000, 4000 }.Contains((int)p.Frequency)).ToArray();
        var highAvgThreshold = highAvgData.Any() ? highAvgData.Average(p => p.Intensity) : 0;

        var slopes = new AudiogramSlopeCalculator(airConduction);
        // Slopes are dB per octave step, keyed by their start frequency: points 1000:40 and
        // 2000:70 give 30 at key 1000. With no slope in range this is double.MinValue, which
        // counts as below 30.
        var slope1k4k = slopes.GetMaxSlopeInFrequencyRange(1_000, 4_000);

        return new(lowAvgThreshold, midAvgThreshold, highAvgThreshold, slope1k4k);
    }
}
