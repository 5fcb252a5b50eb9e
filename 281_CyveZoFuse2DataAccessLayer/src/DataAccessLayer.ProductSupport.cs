/*
 * Applies loaded product-support data to a domain Product: it sets support flags and gain or
 * classifier handle options, and builds the feature list that fits one product. SetProductProperty
 * maps each support kind onto one flag. For MaRIE and CROS transmit, a false result also calls
 * RemoveConfigurationIfNeeded, which strips matching power levels from receiver-type products
 * only. LoadProductFeaturesForProduct reads flags such as IsTSGSupported, IsSatisfySupported and
 * IsMFISupported to drop features, so those flags must be set before it runs. The features it
 * returns are the caller's own objects, which it rewrites in place.
 */
using System;
using System.Numerics;
using System.Collections.Generic;
using System.IO.Compression;

using System.Linq;
using System.Text.Json;
using System.Xml;
using Newtonsoft.Json.Linq;
using CyveZo.Fuse2.DataAccessLayer.SPDDataModels;

using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

using Microsoft.Win32;

namespace CyveZo.Fuse2.DataAccessLayer
{
    public partial class DataAccessLayer : IDataAccessLayer
    {
       

        #region Load Support

        /// <summary>
        /// Routes one support kind to the matching flag on the product. A null product is ignored,
        /// and any support kind without a case falls through to default and changes nothing.
        /// </summary>
        private void SetProductProperty(CyveZo.Fuse3.DomainSupport.Product p, CyveZo.Fuse3.Shared.Common.ProductSupport supportedProperty, bool value)
        {
            if (p == null)
            {
                return;
            }

            switch (supportedProperty)
            {
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsEar2Ear:
                    p.IsE2ESupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsMFI:
                    p.IsMFISupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsInsitu:
                    p.IsInSituSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsEVFT:
                    p.IsEVFTSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsTSGOnly:
                    p.IsTSGSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsTSGNaturalSounds:
                    p.IsTSGNatualSoundsSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsAutoPhone:
                    p.IsAutoPhoneSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsSatisfy:
                    p.IsSatisfySupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsMultiButton:
                    p.IsVCPBAsMultiButtonDevice = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsPBVCASMultiButton:
                    p.IsMultiButtonDevice = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsPediatrics:
                    p.PediatricSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsLED:
                    p.IsLedSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsLongPushEvents:
                    p.IsLongPushSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsDisableDAIJump:
                    p.IsDAIAutoJumpDisabled = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsRFT:
                    p.IsRFTSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsRFU:
                    p.IsRFUSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsMFI2:
                    p.IsMFI2Supported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsMaRIE:
                    p.IsMaRIEReceiverSupported = value;
                    // Reading the flag back after setting it means the MaRIE power levels are
                    // removed exactly when the stored flag is false, whatever value was passed in.
                    if (p.IsMaRIEReceiverSupported == false)
                        RemoveConfigurationIfNeeded(p, DeviceConfiguration.MaRIE);
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsBimodalPairing:
                    p.IsBimodalPairingSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsLEDLightPattern:
                    p.IsLEDLightPatternSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsCrosBiCros:
                    // CROS support is gated by IsCROSAvailable: if it is false, the flag is forced
                    // to false even when value is true, so a product loaded with CROS data still
                    // reports no CROS support.
                    p.IsCrosBiCrosSupported = IsCROSAvailable ? value : false;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsCrosTx:
                    // With IsCROSAvailable false and value true, the flag becomes false, and the
                    // check below then strips the CrosTx power levels.
                    p.IsCrosTxSupported = IsCROSAvailable ? value : false;
                    // CrosTx power levels are stripped when CROS transmit support ends up false,
                    // in the same way as the MaRIE branch. Keep each condition in step with its
                    // own configuration.
                    if (p.IsCrosTxSupported == false)
                        RemoveConfigurationIfNeeded(p, DeviceConfiguration.CrosTx);
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsAccelerometer:
                    p.IsAccelerometerSupported = value;
                    break;

                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsMixInStreaming:
                    p.IsMixInStreamingSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsHandsFree:
                    p.IsHandsFreeSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsBleAudio:
                    p.IsBleAudioSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsDNR:
                    p.IsDNRSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsMultipleCommunications:
                    p.IsMultipleCommunicationsSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsAutoStreamingMM:
                    p.IsAutoStreamingMMSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsAutoStreamingTV:
                    p.IsAutoStreamingTVSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsSyncSoftSwitching:
                    p.IsSyncSoftSwitchingSupported = value;
                    break;
                case CyveZo.Fuse3.Shared.Common.ProductSupport.SupportsDedicatedBimodal:
                    p.IsDedicatedBimodalSupported = value;
                    break;
                // Unknown or unhandled support kinds are silently ignored, so adding a new
                // ProductSupport member needs a matching case here or it never reaches the
                // product.
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds DevicePowerLevels without any entry whose DeviceConfig equals the given
        /// configuration. It acts only on detectable receiver products that already have at least
        /// one power level, so a null or empty list is left as it is. The list reference is
        /// replaced rather than edited in place.
        /// </summary>
        private void RemoveConfigurationIfNeeded(CyveZo.Fuse3.DomainSupport.Product product, DeviceConfiguration deviceConfiguration)
        {
            // Example: a receiver product with power levels [MaRIE, CrosTx, MaRIE] and
            // deviceConfiguration MaRIE ends with [CrosTx].
            if (product != null && IsDetectableReceiverProduct(product) && product.DevicePowerLevels != null && product.DevicePowerLevels.Count > 0)
                product.DevicePowerLevels = product.DevicePowerLevels.Where(dp => (dp.DeviceConfig != deviceConfiguration)).ToList();
        }

        /// <summary>
        /// True only when the algorithm package, cast to int, is at least 2 and the form factor is
        /// one of the three receiver types. Callers must pass a non-null product, because it is
        /// dereferenced at once.
        /// </summary>
        private bool IsDetectableReceiverProduct(CyveZo.Fuse3.DomainSupport.Product product)
            => ((int)product.AlgoPackage >= 2) && (product.AidType == FormFactor.Receiver12_5 || product.AidType == FormFactor.Receiver15V2 || product.AidType == FormFactor.Receiver33);

        /// <summary>
        /// Parses a handle name and an option name from text and stores the option in the matching
        /// gain-handle slot, or in ClassifierHandles. If either parse fails, the gain slots are
        /// left untouched. When a parse succeeds, p must be non-null.
        /// </summary>
        private void SetProductHandleProperty(CyveZo.Fuse3.DomainSupport.Product p, string handleID, string enumValue)
        {
            // Both Enum.TryParse calls use the case-sensitive overload and also accept numeric
            // strings. Both must succeed before any gain slot is written.
            if (Enum.TryParse<CyveZo.Fuse3.Shared.Common.GainHandleTypes>(handleID, out CyveZo.Fuse3.Shared.Common.GainHandleTypes parsedType)
                && Enum.TryParse<CyveZo.XPlatform.Common.GainHandleOptions>(enumValue, out CyveZo.XPlatform.Common.GainHandleOptions parsedOption))
            {
                switch (parsedType)
                {
                    case CyveZo.Fuse3.Shared.Common.GainHandleTypes.Min:
                        p.GainHandleMin = parsedOption;
                        break;
                    case CyveZo.Fuse3.Shared.Common.GainHandleTypes.Mid:
                        p.GainHandleMid = parsedOption;
                        break;
                    case CyveZo.Fuse3.Shared.Common.GainHandleTypes.Max:
                        p.GainHandleMax = parsedOption;
                        break;
                    case CyveZo.Fuse3.Shared.Common.GainHandleTypes.AlternativeMax:
                        p.GainHandleAlternativeMax = parsedOption;
                        break;
                    default:
                        break;
                }
            }

            // Runs independently of the gain-handle block. The handle name must equal
            // "ClassifierHandles" exactly, including case, and a value that fails to parse leaves
            // ClassifierHandles unchanged.
            if (handleID == "ClassifierHandles" && Enum.TryParse<CyveZo.XPlatform.Common.ClassifierHandleTypes> (enumValue, out CyveZo.XPlatform.Common.ClassifierHandleTypes handleTypeValue))
                p.ClassifierHandles = handleTypeValue;
        }

        /// <summary>
        /// Returns null when either argument is null. Otherwise it returns the features whose lFF
        /// and lPP filters match the product, after dropping features restricted to capabilities
        /// the product lacks, and after resolving each feature's category, strings and values for
        /// this product. The list is new, but its elements are the same ProductFeature objects as
        /// the input, so the UICategory, string-id and FeatureValues assignments below change the
        /// shared objects.
        /// </summary>
        private List<ProductFeature> LoadProductFeaturesForProduct(List<ProductFeature> productfeatures, CyveZo.Fuse3.DomainSupport.Product product)
        {
            List<ProductFeature> pfs = null;
            if (productfeatures != null && product != null)
            {
                pfs = productfeatures.Where
                    (pfe => FilterHelpers.FilterMatches(pfe.lFF, product.lFF) &&
                            FilterHelpers.FilterMatches(pfe.lPP, product.lPP)).ToList(); 

                // Legacy products skip all restriction pruning and keep every feature that passes
                // the lFF/lPP filter.
                if (!product.IsLegacy)
                {
                    // Non-wireless products lose every feature that needs a wireless link. Some of
                    // these restriction types are removed again by later checks, and removing an
                    // absent type does nothing.
                    if (!product.IsWireless)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsWireless);
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsDirectCom);
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsMFI);
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.HasInSituMic);
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsHeadSetDevice);

                    }
                    // Not supporting TSG also drops the natural-sounds features. So IsTSGNS
                    // features survive only when both TSG flags are true.
                    if (!product.IsTSGSupported)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsTSGSupported);
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsTSGNS);

                    }
                    if (!product.IsTSGNatualSoundsSupported)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsTSGNS);
                    }
                    if (!product.IsSatisfySupported)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsSatisfy);
                    }
                    if (!product.IsE2ESupported)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsE2E);
                    }
                    if (!product.IsDualMicroPhoneDevices)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsDualMicroPhoneDevices);
                    }
                    // DirectCom features need the product to be wireless and to list at least one
                    // valid AccessoryAPI2 accessory. A null SupportedAccessories list makes the
                    // expression null, which is not true, so the features are removed.
                    if (!product.IsWireless || product.SupportedAccessories?.Where(accessory => accessory.Type == FuseAccessoryType.AccessoryAPI2)?.Any(accessory => accessory.IsValid) != true)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsDirectCom);
                    }
                    // Same rule for MFI features, using valid accessories of type MFI. A wireless
                    // product with only an invalid MFI accessory still loses them.
                    if (!product.IsWireless || product.SupportedAccessories?.Where(accessory => accessory.Type == FuseAccessoryType.MFI)?.Any( accessory => accessory.IsValid) != true)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsMFI);
                    }
                    // Headset features also depend on the MFI support flag, not only on the
                    // wireless check above.
                    if (!product.IsMFISupported)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsHeadSetDevice);
                    }
                    if (!product.IsEVFTSupported)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsEVFTSupported);
                    }
                    if (!product.IsAutoPhoneSupported)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsAPSupported);
                    }
                    if (!product.IsRechargeable)
                    {
                        pfs.RemoveAll(ftr => ftr.FeatureRestriction == FeatureRestrictionType.IsRechargeable);
                    }

                }

                // Each surviving feature is narrowed to this product. The first matching UI
                // category or string entry wins, so the order of entries in the data decides ties.
                foreach (var pfr in pfs)
                {
                    //  Feature Color
                    //  Check to see if there is a UIcategory to be filtered
                    if (pfr.UICategories != null)
                    {
                        SPDUICategory pfrColor = pfr.UICategories.FirstOrDefault(uic => FilterHelpers.FilterMatches(uic.lFF, product.lFF) &&
                                                                                        FilterHelpers.FilterMatches(uic.lPP, product.lPP));

                        if (pfrColor != null)
                        {
                            // Without a matching category entry, the feature keeps whatever
                            // UICategory it already had.
                            pfr.UICategory = pfrColor.Category;
                        }
                    }

                    //  Feature StringId
                    //  Check to see if there is a StringId to be filtered
                    if (pfr.Strings != null)
                    {
                        StringId pfrStrg = pfr.Strings.FirstOrDefault(strg => FilterHelpers.FilterMatches(strg.lFF, product.lFF) &&
                                                                              FilterHelpers.FilterMatches(strg.lPP, product.lPP));

                        if (pfrStrg != null)
                        {
                            // An entry with an empty StringID is treated as no override. When
                            // StringID is set, ToolTipID is copied along with it, even if the
                            // tooltip is empty.
                            if (!String.IsNullOrEmpty(pfrStrg.StringID))
                            {
                                pfr.FeatureStringId = pfrStrg.StringID;
                                pfr.FeatureToolTipId = pfrStrg.ToolTipID;
                            }
                        }
                    }

                    //  Check the featurevalues if there is a filtering that needs to be dealt with
                    pfr.FeatureValues = pfr.FeatureValues.Where(fv => FilterHelpers.FilterMatches(fv.lFF, product.lFF) &&
                                                                      FilterHelpers.FilterMatches(fv.lPP, product.lPP)).ToList();
                    //  See if value strings need to be applied
                    foreach (var fv in pfr.FeatureValues)
                    {
                        //  Check to see if there is a StringId to be filtered
                        if (fv.Strings != null)
                        {
                            StringId fvStrg = fv.Strings.FirstOrDefault(strg => FilterHelpers.FilterMatches(strg.lFF, product.lFF) &&
                                                                                FilterHelpers.FilterMatches(strg.lPP, product.lPP));

                            if (fvStrg != null)
                            {
                                // Same rule as for feature strings: only a non-empty StringID
                                // replaces the value's string id. Value entries have no tooltip.
                                if (!String.IsNullOrEmpty(fvStrg.StringID))
                                {
                                    fv.FeatureValueStringId = fvStrg.StringID;
                                }
                            }
                        }
                    }
                }

            }
            // Null only when an argument was null. Otherwise it is a list, possibly empty, when
            // nothing matches.
            return pfs;
        }

       
        #endregion
    }
}
