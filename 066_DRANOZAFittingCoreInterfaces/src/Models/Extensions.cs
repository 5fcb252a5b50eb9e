/*
 * Holds extension helpers for the model types: a deep clone by JSON round trip, a mapping from
 * transducer side to ear side, and a derivation of the device configuration from detectable
 * receiver data.
 */
using System.Text.Json;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace DRANOZA.Fitting.Core.Interfaces.Models;

public static class Extensions
{
    /// <summary>
    /// The copy is built by serializing to JSON and deserializing again. Only what System.Text.Json
    /// serializes is copied, which by default means the public properties.
    /// </summary>
    public static T DeepClone<T>(this T self) where T : IDeepCloneable
    {
        var serializedObject = JsonSerializer.Serialize(self);
        return JsonSerializer.Deserialize<T>(serializedObject)!;
    }

    internal static EarSide ToEarSide(this TransducerSide side) =>
        side switch
        {
            TransducerSide.Right => EarSide.Right,
            TransducerSide.Left => EarSide.Left,
            _ => EarSide.None
        };

    /// <summary>
    /// With no current receiver the result is Undefined. A MaRIE receiver always maps to MRD,
    /// whatever its power level. Otherwise Normal gives RIE, Unknown gives BTE and High gives CIC,
    /// and any other level stays Undefined.
    /// </summary>
    public static DeviceConfiguration GetCurrentConfiguration(this DetectableReceiverData data)
    {
        DeviceConfiguration currentConfiguration = DeviceConfiguration.Undefined;
        if (data.CurrentReceiver != null)
        {
            currentConfiguration = data.CurrentReceiver.ReceiverType == ReceiverType.MaRIE
                ? DeviceConfiguration.MRD
                : data.CurrentReceiver.PowerLevel switch
                {
                    PowerLevel.Normal => DeviceConfiguration.RIE,
                    PowerLevel.Unknown => DeviceConfiguration.BTE,
                    PowerLevel.High => DeviceConfiguration.CIC,
                    _ => currentConfiguration,
                };
        }

        return currentConfiguration;
    }
}
