/*
 * Extension methods that turn a Product into display text and badge lists. FormFactorShortName
 * chooses a localization key from the form factor, refined by battery size and hardware platform.
 * GetDisplayName combines the model name with that localized key. GenerateBadges pairs each badge
 * with a feature predicate and returns the badges that match. An optional caller filter can veto
 * any badge.
 */
namespace DRANOZA.Web.CommonComponents
{
    using DRANOZA.Markets.Products;
    using DRANOZA.Web.Automation;
    using DRANOZA.Web.Localization;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Microsoft.Extensions.Localization;
    using IStringLocalizer = Microsoft.Extensions.Localization.IStringLocalizer;

    public static class ProductExtensions
    {
        public static string FormFactorShortName(this Product product)
        {
            string suffix = string.Empty;
            try
            {
                // A legacy product gets a default identifier. The platform-dependent cases check
                // IsLegacy first, so they fall back to the plain key. For example, a non-legacy
                // open-ear product with an Al4036 battery yields OpenEarRectFormFactor.
                BleIdentifier id = product.IsLegacy() ? new BleIdentifier() : new BleIdentifier(product.ProductId);

                // Open-ear maps to the rectangular variant for Al4036 batteries or DaisyMinus
                // hardware; RIE maps to the implant key only for Dali2 hardware with Al3008
                // batteries.
                suffix = product.FormFactor switch
                {
                    FormFactor.OpenEar => !product.IsLegacy() && (product.Battery?.BatterySize == BatterySize.Al4036 || id.HWPlatform == HardwarePlatform.DaisyMinus) ? LocalizationKeys.OpenEarRectFormFactor : LocalizationKeys.OpenEarFormFactor,
                    FormFactor.Rechargeable => LocalizationKeys.RechargeableFormFactor,
                    FormFactor.BatterySliver => LocalizationKeys.BatterySliverFormFactorShort,
                    FormFactor.CompletelyInTheCanal => LocalizationKeys.CICFormFactorShort,
                    FormFactor.BehindTheEar => LocalizationKeys.BTEFormFactorShort,
                    FormFactor.LTE => LocalizationKeys.LTEFormFactorShort,
                    FormFactor.RecieverInTheEar => !product.IsLegacy() && id.HWPlatform == HardwarePlatform.Dali2 && id.BatterySize == BatterySize.Al3008 ? LocalizationKeys.RIEXImplantFormFactor : LocalizationKeys.RIEFormFactor,
                    FormFactor.RITC => LocalizationKeys.RICFormFactor,
                    FormFactor.Phone => LocalizationKeys.PhoneFormFactor,
                    FormFactor.CROS => LocalizationKeys.CROSFormFactorShort,
                    FormFactor.BimodalNucleus => LocalizationKeys.BimodalNucleusFormFactorShort,
                    FormFactor.BimodalKanso => LocalizationKeys.BimodalKansoFormFactorShort,
                    FormFactor.BAHA => LocalizationKeys.BimodalBAHAFormFactorShort,
                    FormFactor.HeadPhone => LocalizationKeys.HeadPhoneFormFactorShort,
                    FormFactor.RIEX => LocalizationKeys.RIEXImplantFormFactor,
                    _ => product.FormFactor.FormFactorEnumToAbbreviation(),
                };
            }
            catch (Exception)
            {
            }
            // Any exception from building the identifier or from the switch is swallowed, so the
            // caller then gets an empty string.
            return suffix;
        }

        public static string GetDisplayName(this Product product, IStringLocalizer lang)
        {
            StringBuilder sb = new StringBuilder();
            // A null product produces an empty name rather than an exception.
            if (product != null)
            {
                sb.Append(product.ModelName);
                var suffixKey = product.FormFactorShortName();
                // The parenthesised suffix is added only when localization yields non-empty text
                // for the key.
                var suffix = (string)lang[suffixKey];
                if (!string.IsNullOrEmpty(suffix))
                {
                    sb.Append(" (");
                    sb.Append((string)lang[suffix]);
                    sb.Append(')');
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Icon names include the ear side through WebString, so left and right devices get
        /// side-specific icons.
        /// </summary>
        public static List<DeviceBadge> GenerateBadges(this Product product, EarSide side, Func<Product, string, bool>? extraCondition = null)
        {
            if (product == null)
            {
                return new List<DeviceBadge>();
            }
            // Each predicate first asks extraCondition, with the product and a feature name, and
            // then checks the feature. A null extraCondition lets every badge go straight to its
            // feature check.
            Dictionary<DeviceBadge, Func<Product, bool>> BadgeConditions = new Dictionary<DeviceBadge, Func<Product, bool>>
            {
                { new DeviceBadge("gn-cros-outline-icon", "10974"), (v) => (extraCondition?.Invoke(v, "CrosTransmitter") ?? true) && v?.SupportsCrosTransmitter() == true},
                { new DeviceBadge($"gn-otc-{side.WebString()}-outline-icon", "11278"), x => (extraCondition?.Invoke(x, "OTC") ?? true) && x?.IsOTCDevice() == true},
                { new DeviceBadge($"gn-hi-rie-flex-{side.WebString()}-outline-icon", "11349"), p => (extraCondition?.Invoke(product, "Flex") ?? true) && p.IsFlexDevice() },
                { new DeviceBadge("gn-bimodal-nucleus-icon", "11382"), p => (extraCondition?.Invoke(p, "Callano") ?? true) && p.IsCallano() },
                { new DeviceBadge("gn-bimodal-nucleus-icon", "11380"), p => (extraCondition?.Invoke(p, "DedicatedBimodal") ?? true) && p.SupportsDedicatedBimodal() },
                { new DeviceBadge("gn-bimodal-kanso-icon", "11381"), p => (extraCondition?.Invoke(p, "BAHA") ?? true) && p.IsBAHA() },
            };

            // Every predicate is evaluated against the product, and the badges whose predicate is
            // true are returned as a new list.
            return BadgeConditions.Where(badge => badge.Value(product)).Select(badge => badge.Key).ToList();
        }
    }
}
