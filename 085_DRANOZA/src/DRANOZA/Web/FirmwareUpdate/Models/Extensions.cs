/*
 * Builds a localized receiver display name for a hearing device. When the device supports a
 * detectable receiver and has one attached, the name comes from that receiver's configuration;
 * otherwise it falls back to the product's current receiver.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using Microsoft.Extensions.Localization;
using DRANOZA.Web.Localization.Resources;
using System.Linq;

namespace DRANOZA.Web.FirmwareUpdate.Models;

public static class Extensions
{
    public static string GetReceiverName(this HearingDevice device, IStringLocalizer<FittingLanguage> lang)
    {
        if (device.SupportsDetectableReceiver() && device.HasDetectableReceiverAttached())
        {
            // Matches catalog receivers by power against the detected configuration, and prefixes
            // the tube length; no match gives an empty name rather than the fallback.
            var receiver = device.Product?.Receivers.FirstOrDefault(f => f.Power == device.DetectableReceiverData.GetCurrentConfiguration());

            if (receiver != null)
            {
                return $"{device.DetectableReceiverData?.CurrentReceiver?.TubeLength} {lang[receiver.FullNameId]}";
            }

            return string.Empty;
        }

        return lang[device.Product?.CurrentReceiver?.FullNameId];
    }
}
