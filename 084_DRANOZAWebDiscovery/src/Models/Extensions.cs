/*
 * Builds a localized receiver name for a hearing device, taking it either from the detected
 * receiver or from the product's current receiver.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using Microsoft.Extensions.Localization;
using LanguageResources = DRANOZA.Web.Localization.Resources.FittingLanguage;

namespace DRANOZA.Web.Discovery.Models
{
    public static class Extensions
    {
        public static string GetReceiverName(this HearingDevice device, IStringLocalizer<LanguageResources> lang) 
        {
            if (device.SupportsDetectableReceiver() && device.HasDetectableReceiverAttached()) 
            {
                // Picks the product receiver whose Power equals the detected configuration; with
                // no match, an empty string is returned.
                var receiver = device.Product?.Receivers.FirstOrDefault(f => f.Power == device.DetectableReceiverData.GetCurrentConfiguration());
                if (receiver == null) 
                {
                    return string.Empty;
                }
                return $"{device.DetectableReceiverData?.CurrentReceiver?.TubeLength} {lang[receiver.FullNameId]}";
            }
            else
            {
                // Without a detectable receiver attached, the name comes from the product's
                // current receiver FullNameId.
                return lang[device.Product?.CurrentReceiver?.FullNameId];
            }
        }
    }
}
