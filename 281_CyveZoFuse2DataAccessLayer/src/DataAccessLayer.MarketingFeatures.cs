// ReSharper disable InconsistentNaming

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using DRANOZA.Fitting.Preferences;
using DRANOZA.Steganography;
using Newtonsoft.Json;
using CyveZo.Fuse2.DataAccessLayer.SPDDataModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Encryption;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Collections.Concurrent;

namespace CyveZo.Fuse2.DataAccessLayer
{
    public partial class DataAccessLayer : IDataAccessLayer
    {
        #region Marketing Features

        public void PopulateMarketingFeatures(ISimpleProduct simpleProduct)
        {
            var product = simpleProduct as Product;
            if (product != null)
            {
                // for legacy load all marketing features from Master product list
                if (product.IsLegacy)
                {
                    // Legacy products load features for their algorithm package and SPD file
                    // first. They then copy the list from the master entry with the same
                    // ProductID. If there is no such entry, MarketingFeatures becomes null rather
                    // than empty.
                    LoadMarketingFeatures(product.AlgoPackageName, product.SpdFileName);
                    var masterProduct = _MasterProductList.FirstOrDefault(p => p.ProductID == simpleProduct.ProductID);
                    product.MarketingFeatures = masterProduct?.MarketingFeatures;
                    return;
                }

                // All marketing features loaded for Master product and not for 2.x Legacy product
                var allMasterProductFeatures = GetAllMarketingFeatures();
                // If no master features are available, the product's MarketingFeatures is left as
                // it was.
                if (allMasterProductFeatures != null)
                {
                    var marketingFeatures = new List<MarketingFeature>(); // limited marketing features which this product support where UI display requires namesm

                    var spdFeatures = GetAllFeaturesFromSPD(product);
                    // Reset before the loop because the Bass4 branch of
                    // DoesProductSupportBassDirectionality stores a value here, and the Bass3
                    // check in DoesProductSupportFeatureID reads it. A value left over from an
                    // earlier product would otherwise decide Bass3 for this one. Within one run,
                    // Bass3 only sees a value if a Bass4 feature came earlier in the master list,
                    // so the list order matters.
                    _UseBass3MarketingFeature = null; // better safe than sorry when populating marketing features

                    //Check config state on whether or not to show TSG UI controls
                    // This is a work around to make Bass 4 Stand out from Bass 3 when only one bilateral bemformer is present.
                    var showTSGControls = _PreferenceService.GetValue<bool>("ShowTSGControls");
                    foreach (var masterProductMarketingFeature in allMasterProductFeatures)
                    {
                        var needsMarketingFeature = false;

                        switch (masterProductMarketingFeature.FeatureRestriction)
                        {
                            case FeatureRestrictionType.AlwaysShow: // some marketing feature should be always shown!
                                needsMarketingFeature = true;
                                break;
                            case FeatureRestrictionType.Wireless:
                                needsMarketingFeature = product.IsWireless;  
                                break;
                            case FeatureRestrictionType.Modulation:
                                needsMarketingFeature = product.IsTSGNatualSoundsSupported && showTSGControls; ;
                                break;
                            case FeatureRestrictionType.CodecBassBoost:
                                needsMarketingFeature = product.IsTSGSupported && showTSGControls;
                                break;
                            case FeatureRestrictionType.Satisfy:
                                needsMarketingFeature = product.IsSatisfySupported;
                                break;
                            case FeatureRestrictionType.EVFTTTM:
                                needsMarketingFeature = product.IsE2ESupported;
                                break;
                            case FeatureRestrictionType.DualMicrophone:
                                needsMarketingFeature = product.IsDualMicroPhoneDevices;
                                break;
                            case FeatureRestrictionType.UPReceiver:
                                // Non-wireless products are rejected without reading
                                // SupportedAccessories. Wireless products need at least one valid
                                // accessory of this type.
                                needsMarketingFeature = product.IsWireless 
                                    ? product.SupportedAccessories.Where(accessory => accessory.Type == FuseAccessoryType.UPCComboStd).Any(accessory => accessory.IsValid) 
                                    : false;
                                break;
                            case FeatureRestrictionType.UPReceiverMini:
                                needsMarketingFeature = product.IsWireless 
                                    ? product.SupportedAccessories.Where(accessory => accessory.Type == FuseAccessoryType.UPCComboMini).Any(accessory => accessory.IsValid) 
                                    : false;
                                break;
                            case FeatureRestrictionType.MFI:
                                needsMarketingFeature = product.IsMFISupported;
                                break;
                            case FeatureRestrictionType.CompressionLimitMode:
                                // The device passes if it can show compression limit modes, is in
                                // Universal configuration, or is a Dooku3 SPBTE device. For the
                                // compression feature ids, the later check still requires
                                // Universal.
                                needsMarketingFeature = product.CanShowCompressionLimitModes() || product.CurrentDeviceConfig == DeviceConfiguration.Universal || product.IsDooku3SPBTEDevice();
                                break;
                            case FeatureRestrictionType.EVFT2: // requires namesm
                                needsMarketingFeature = product.IsEVFTSupported;
                                if (needsMarketingFeature)
                                {
                                    // Only the two environmental optimizer ids go through the
                                    // price point rules. Any other EVFT2 feature needs only
                                    // IsEVFTSupported.
                                    if (IsMarketingEVFT2Feature(masterProductMarketingFeature.FeatureID) || masterProductMarketingFeature.FeatureID == EnvironmentalOptimizer_NonTopPP)
                                    { 
                                        needsMarketingFeature = ShouldAddEnvironmentalOptimizerFeature(product, masterProductMarketingFeature.FeatureID);
                                    }
                                }
                                break;
                            case FeatureRestrictionType.AutoPhone:
                                needsMarketingFeature = product.IsAutoPhoneSupported;
                                break;
                            case FeatureRestrictionType.Rechargeable: // requires namesm
                                needsMarketingFeature = product.IsRechargeable;
                                break;
                            case FeatureRestrictionType.ProductFeature: // requires namesm
                                needsMarketingFeature = DoesProductSupportFeatureID(product, masterProductMarketingFeature);
                                break;
                            case FeatureRestrictionType.MaRIE:
                                needsMarketingFeature = DoesProductHaveMaRIEConfiguration(product);
                                break;
                            case FeatureRestrictionType.CrosBiCros:
                                needsMarketingFeature = product.IsCrosBiCrosSupported;
                                break;
                            case FeatureRestrictionType.PushToSelect:
                                needsMarketingFeature = product.IsPushToSelectSupported;
                                break;
                            case FeatureRestrictionType.HandsFree:
                                needsMarketingFeature = product.IsHandsFreeSupported;
                                break;
                            case FeatureRestrictionType.Accelerometer:
                                needsMarketingFeature = product.IsAccelerometerSupported;
                                break;
                            case FeatureRestrictionType.LEDLightPattern:
                                needsMarketingFeature = product.IsLEDLightPatternSupported;
                                break;
                            // Master here stands for the left device and Slave for the right, as
                            // the case comments say.
                            case FeatureRestrictionType.FeatureOptionLeft: // left device means left has to support it (does not include universal device)
                                needsMarketingFeature = product.HasDeviceOption(DeviceOptions.Master);
                                break;
                            case FeatureRestrictionType.FeatureOptionRight: // right device means right has to support it (does not include universal device)
                                needsMarketingFeature = product.HasDeviceOption(DeviceOptions.Slave);
                                break;
                            case FeatureRestrictionType.FeatureOptionUniversal: // universal device means right AND left has to support it
                                needsMarketingFeature = product.HasDeviceOption(DeviceOptions.Both);
                                break;
                        }

                        // Only one branch of this else-if chain runs for each feature, so order
                        // decides which check wins. A directionality id here never reaches the
                        // NeededID checks below, and a DFS NeededID never reaches the FeatureID
                        // branches.
                        if (MarketingFeatureNeedsProductSupport(masterProductMarketingFeature.FeatureID))
                        {
                            needsMarketingFeature &= DoesProductSupportDirectionalityFeatureValue(product, spdFeatures, masterProductMarketingFeature);
                        }
                        // If the marketing feature is dependent on a particular feature from the SPD product then we need to make
                        // sure that feature is present in the the SPD product, if it is absent then we do not add that marketing feature
                        // to the product dataModel product instance marketing feature collection
                        // (Note) that for now only DFS is dependent on a particular product feature hence if the marketingFeature is DFS then we make the check
                        // against the NeededID which is the product dependent feature
                        // and if the feature is apt for the device then we need to make the further check against the StringID the
                        // one which is translated for display in UI
                        else if (MarketingFeatureNeedsFeatureNameSupport(masterProductMarketingFeature.NeededID))
                        {
                            needsMarketingFeature &= DoesProductHasFeatureWithName(spdFeatures, masterProductMarketingFeature.NeededID, masterProductMarketingFeature.StringID);
                        }
                        else if (masterProductMarketingFeature.FeatureID == "AutoScope")
                        {
                            // This is the only branch that changes the feature rather than
                            // filtering it. It writes the header, name and string id onto the
                            // object from GetAllMarketingFeatures, and that same object is what
                            // gets added to the product. If the product has no "BeamWidthLevel"
                            // feature, the string id becomes null and GetString receives null.
                            // needsMarketingFeature is left as the switch set it.
                            masterProductMarketingFeature.ExplanationHeader = _StrServiceManager.GetString(spdFeatures.FirstOrDefault(f => f.FeatureID == "BeamWidthLevel")?.FeatureStringId); // Could be Wind block or wide range
                            masterProductMarketingFeature.Name = masterProductMarketingFeature.ExplanationHeader;
                            masterProductMarketingFeature.StringID = spdFeatures.FirstOrDefault(f => f.FeatureID == "BeamWidthLevel")?.FeatureStringId;
                        }
                        else if (masterProductMarketingFeature.FeatureID == "CompressionLimitMode" || masterProductMarketingFeature.FeatureID == "LinearCompression" || masterProductMarketingFeature.FeatureID == "SemilinearCompression")
                        {
                            // Both the switch result and this test must hold. The device must be
                            // in Universal configuration, and "JALLERIX.CompressionMode" must offer a
                            // value equal to the NeededID.
                            needsMarketingFeature &= product.CurrentDeviceConfig == DeviceConfiguration.Universal && DoesProductSupportFeatureValue(spdFeatures, "JALLERIX.CompressionMode", masterProductMarketingFeature.NeededID);
                        }
                        else if (masterProductMarketingFeature.FeatureID == "LowFreqBoost")
                        {
                            needsMarketingFeature &= SupportsUPReceiverFeatures(product) && DoesProductHasFeature(spdFeatures, masterProductMarketingFeature.NeededID);
                        }
                        else if (masterProductMarketingFeature.FeatureID == "AutoStreaming")
                        {
                            needsMarketingFeature &= product.IsAutoStreamingMMSupported || product.IsAutoStreamingTVSupported;
                        }
                        else if (masterProductMarketingFeature.FeatureID == "NewBTLEAccessories")
                        {
                            // Wireless products that support mix-in streaming pass without an
                            // accessory check. Other wireless products need a valid TV Connector,
                            // Moxi TV or Neckloop. Non-wireless products never get this feature.
                            needsMarketingFeature &= product.IsWireless 
                                ? !product.IsMixInStreamingSupported 
                                    ? product.SupportedAccessories.Where(accessory => 
                                                accessory.Type == FuseAccessoryType.TVConnector ||
                                                accessory.Type == FuseAccessoryType.MoxiTV ||
                                                accessory.Type == FuseAccessoryType.Neckloop
                                                ).Any(accessory => accessory.IsValid)
                                    : true 
                                : false;
                        }
                        else if (masterProductMarketingFeature.FeatureID == "PreviousGenerationAccessories")
                        {
                            // This looks at the features already chosen for this product. The
                            // result is true whenever any of the listed Unite ids exists in that
                            // list.
                            needsMarketingFeature &= HasMarketingFeature(marketingFeatures, "UniteTV", "UniteMiniMicrophone", "UnitePhoneClipPlus", "UniteRemoteControl");
                        }
                        else if (masterProductMarketingFeature.FeatureID == "DigitalVC")
                        {
                            needsMarketingFeature &= product.IsWireless ? product.SupportedAccessories.Where(accessory => accessory.Type == FuseAccessoryType.PhoneClip).Any(accessory => accessory.IsValid) : false;;
                        }
                        // Any features that need special handling should go ABOVE this else if clause as we only add product specific marketing features to the
                        // product in this else if clause
                        // features that require more complex logic to resolve should have a separate else if  like the JALLERIX compression mode
                        // features that require simply resolution should be simply added to the list
                        else if ((masterProductMarketingFeature.FeatureRestriction != FeatureRestrictionType.MaRIE) && (masterProductMarketingFeature.FeatureRestriction != FeatureRestrictionType.MFI))
                        {
                            needsMarketingFeature &= DoesProductHasFeature(spdFeatures, masterProductMarketingFeature.NeededID);
                        }
                    

                        if (needsMarketingFeature)
                        {
                            marketingFeatures.Add(masterProductMarketingFeature);
                        }
                    }

                    // This replaces any earlier list, so features from a previous call never carry
                    // over.
                    product.MarketingFeatures = marketingFeatures;
                }
            }
        }

        private bool IsMarketingEVFT2Feature(string featureId) => featureId == EnvironmentalOptimizer2_TopPP;

        private bool ShouldAddEnvironmentalOptimizerFeature(Product product, string featureId)
        {
            // An OTC micro RIC shows the top-price-point feature before any price point check
            // runs.
            if (IsOTCwithEVFT2(product, featureId))
            {
                return true;
            }

            CyveZoLogger.Instance.Log($"EVFT:: In ShouldAddEnvironmentalOptimizerFeature with not IsOTCwithEVFT2 with product.PricePoint = {product.PricePoint} and featureId = {featureId}", LogCategory);
            var isArchivedEnvMarketing = IsMarketingEVFT2Feature(featureId);
            var pricePoint = PricePoint.DevelopmentFeature;
            // && binds tighter than ||, so this rejects in three cases. The first is the
            // top-price-point feature on any price point other than DevelopmentFeature. The second
            // is the non-top feature on an OTC micro RIC that is not at DevelopmentFeature. The
            // third is the non-top feature at DevelopmentFeature. Anything else falls through to
            // true.
            if (isArchivedEnvMarketing &&
                product.PricePoint != pricePoint || //Featured Added to the top pricepoints
                IsOTCMicroRIE(product) && !isArchivedEnvMarketing && product.PricePoint != pricePoint || //microRie is environmentalOptimizer
                 !isArchivedEnvMarketing && product.PricePoint == pricePoint) //prevents feature from being Deveploptment pricepoints
            {
               CyveZoLogger.Instance.Log($"EVFT:: In ShouldAddEnvironmentalOptimizerFeature with not IsOTCwithEVFT2 with product.PricePoint = {product.PricePoint} and featureId = {featureId} before returning false", LogCategory);
                return false;
            }
            CyveZoLogger.Instance.Log($"EVFT:: In ShouldAddEnvironmentalOptimizerFeature with not IsOTCwithEVFT2 with product.PricePoint = {product.PricePoint} and featureId = {featureId} before returning true", LogCategory);
            return true; // Show Non-Featured if no archived featured has been assigned to the product
        }

        private bool IsOTCMicroRIE(Product product)
        {
            // The form factor is read from the product id. This only checks for a micro RIC.
            var numberedPricePoint = new FuseProductIdentifier(product.ProductID, false);
            // This null check is kept as the code stands; the method returns false only for a form
            // factor other than micro RIC.
            if (numberedPricePoint == null)
            {
                return false;
            }
            return numberedPricePoint.FormFactorValue == FormFactor.MicroReceiverInTheEar;
        }

        private bool IsOTCwithEVFT2(Product product, string featureId) => product != null &&
            product.IsOTCDevice() && IsMarketingEVFT2Feature(featureId) && IsOTCMicroRIE(product);//only microRie products it ake true


        private bool SupportsUPReceiverFeatures(IProduct product)
        {
            // This uses the same capability test as the CompressionLimitMode case, but without the
            // Universal configuration option.
            return product != null && (product.CanShowCompressionLimitModes() || product.IsDooku3SPBTEDevice());
        }

        private bool HasMarketingFeature(List<MarketingFeature> marketingFeatures, params string[] marketingFeatureIds)
        {
            bool hasMarketingFeature = false;
            foreach (var marketingFeatureId in marketingFeatureIds)
            {
                // This stops at the first id found. With no ids given, it returns false.
                hasMarketingFeature = marketingFeatures.Any(mf => mf.FeatureID == marketingFeatureId);
                if (hasMarketingFeature)
                {
                    break;
                }
            }

            return hasMarketingFeature;
        }

        private bool MarketingFeatureNeedsFeatureNameSupport(string neededID)
        {
            return neededID == "DFS";
        }

        /// <summary>
        /// This method is used to check if the device feature as captured in the marketing features has the correct name 
        /// as required by a marketing feature and the only marketing feature that needs this is DFS as it has namesm and we do not
        /// add piecemeal fixes in the client, we want the client to be as clean and lean in the spaghetti department as possible
        /// </summary>
        /// <param name="productFeatures"></param>
        /// <param name="requiredFeatureId"></param>
        /// <param name="nameStringID"></param>
        /// <returns></returns>
        private bool DoesProductHasFeatureWithName(List<ProductFeature> productFeatures, string requiredFeatureId, string nameStringID)
        {
            // An empty required id or name string means no requirement, so the check passes even
            // with a null feature list.
            if (string.IsNullOrEmpty(requiredFeatureId) || string.IsNullOrEmpty(nameStringID))
            {
                return true; // for feature requirements which are not mandatory just return true
            }
            // Both the feature id and its display string id must match, and the feature must not
            // be hidden.
            return productFeatures != null && productFeatures.Any(f => f.FeatureID == requiredFeatureId && f.FeatureStringId == nameStringID && f.UICategory != UICategories.HiddenFromUI);
        }

        /// <summary>
        /// This feature checks for a MaRIE product whose current device configuration is a MaRIE configuration
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        private bool DoesProductHaveMaRIEConfiguration(Product product)
        {
            if (product != null && product.IsMaRIEReceiverSupported)
            {
                // Any null along the calibration chain makes this null, and GetValueOrDefault then
                // turns that into false.
                var bret = product.CurrentDeviceCalibration?.DeviceConfigShortName?.ToString()?.Contains(MaRIEConfigShortName);
                return bret.GetValueOrDefault();
            }

            return false;
        }

        private bool MarketingFeatureNeedsProductSupport(string featureID)
        {
            bool bRet = false;

            if (featureID == "IntelligentFocus" ||
                featureID == "ClearFocus" ||
                featureID == "NaturalDirectionality" ||
                featureID == "Bass3" ||
                featureID == "Bass4" ||
                featureID == "Bass5" ||
                featureID == "Bass6" ||
                featureID == "SpatialHearingLite" ||
                featureID == "FrontFocus" ||
                featureID == "UltraFocus" ||
                featureID == "FocusEar45" ||
                featureID == "FocusEar5" ||
                featureID == "FocusEar6" ||
                featureID == "FocusEar3")
            {
                bRet = true;
            }

            return bRet;
        }

        private bool DoesProductHasFeature(List<ProductFeature> productFeatures, string requiredFeatureId)
        {
            // An empty needed id means there is no requirement, so the check passes.
            if (string.IsNullOrEmpty(requiredFeatureId))
            {
                return true; // for feature requirements which are not mandatory just return true
            }

            // These ids count even when their UICategory is HiddenFromUI. Every other id must be
            // visible to match.
            if (requiredFeatureId == "E2E.EVFT.Synchronized" || requiredFeatureId == "CodecBassBoost" ||requiredFeatureId == "CodecBassBoostSas" ||requiredFeatureId == "CodecBassBoostSm")
            {
                return productFeatures != null && productFeatures.Any(f => f.FeatureID == requiredFeatureId);
            }
            return productFeatures != null && productFeatures.Any(f => f.FeatureID == requiredFeatureId && f.UICategory != UICategories.HiddenFromUI);
        }

        private bool DoesProductSupportDirectionalityFeatureValue(Product product, List<ProductFeature> productFeatures, MarketingFeature marketingFeature)
        {
            // An empty or null feature list, or no "Directionality" feature, means the value is
            // not supported.
            if (productFeatures != null && productFeatures.Count > 0)
            {
                var productFeature = productFeatures.FirstOrDefault(f => f.FeatureID == "Directionality");
                if (productFeature != null && productFeature.FeatureValues != null)
                {
                    if (productFeature.FeatureValues.Any(fv => fv.FeatureValueId == marketingFeature.NeededID))
                    {
                        // Only "FocusEar45" needs the extra check against the MaRIE configuration.
                        // Any other matching value id passes at once.
                        if (marketingFeature.NeededID != "FocusEar45" || HasBass4ForNonMaRIEConfiguration(product, productFeature, marketingFeature.NeededID))
                        {
                            return true;
                        }
                    }
                    // This is a fallback to matching on the display string id, so a value can
                    // match by name even when its id differs. For "FocusEar45", it also lets a
                    // value that failed the Bass4 check through if the string ids agree.
                    if (productFeature.FeatureValues.Any(fv => fv.FeatureValueStringId == marketingFeature.StringID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool DoesProductSupportFeatureValue(List<ProductFeature> productFeatures, string featureID, string featureValueID)
        {
            // A null list, a missing feature or null values all give false.
            var productFeature = productFeatures != null ? productFeatures.FirstOrDefault(f => f.FeatureID == featureID) : null;
            return productFeature != null && productFeature.FeatureValues != null && productFeature.FeatureValues.Any(fv => fv.FeatureValueId == featureValueID);
        }

        private bool HasBassMaRIE(string marketingFeatureValueId, string productFeatureValueId)
        {
            // The MaRIE variant of the Bass5 value is "FocusEar5Mie", so this maps the marketing
            // id to that product value id.
            return marketingFeatureValueId == "FocusEar5" && productFeatureValueId == "FocusEar5Mie";
        }

        private bool DoesProductSupportFeatureID(Product product, MarketingFeature marketingFeature)
        {
            var needsMarketingFeature = false;
            // Bass features need E2E support; without it they are never shown. A null product also
            // ends here, before any member of it is read.
            if (product == null || (!product.IsE2ESupported && IsBassMarketingFeature(marketingFeature?.NeededID)))
            {
                needsMarketingFeature = false;
            }
            else if (marketingFeature.FeatureID == "ComfortPhone" && product.IsE2ESupported)
            {
                needsMarketingFeature = product.IsAutoPhoneSupported;
            }
            else if ((marketingFeature.FeatureID == "PhoneNowComfortPhone" && product.IsE2ESupported && product.IsAutoPhoneSupported ))
            {
                needsMarketingFeature = true;
            }
            else if (marketingFeature.FeatureID == "DNR")
            {
                needsMarketingFeature = product.IsDNRSupported;
            }
            else if (_HEARINNOISE_MARKETING_FEATURES.Contains(marketingFeature.FeatureID))
            {
                // This reloads the SPD features for the product instead of using the list the
                // caller already loaded. With no features at all, the result stays false.
                var prodFeatures = GetAllFeaturesFromSPD(product);
                if (prodFeatures != null && prodFeatures.Count > 0)
                {
                    needsMarketingFeature = DoesProductSupportFocusDirectionality(product, prodFeatures, marketingFeature.FeatureID);
                }
            }
            else if (_HEARINNOISE_BASS6_BASS5_FEATURES.Contains(marketingFeature.FeatureID))
            {
                var prodFeatures = GetAllFeaturesFromSPD(product);
                if (prodFeatures != null && prodFeatures.Count > 0)
                {
                    needsMarketingFeature = DoesProductSupportBassDirectionality(prodFeatures, marketingFeature);
                }
            }
            else
            {
                var prodFeatures = GetAllFeaturesFromSPD(product);
                if (prodFeatures != null && prodFeatures.Count > 0)
                {
                    // special case if the requirement is directionality feature which will only ever get swathed by the Bass3 feature value
                    // and we are at the Bass 3 marketing feature then we just make the check whether the user pref for Bass3Enabled is true
                    if (marketingFeature.FeatureID == "Bass3" && _UseBass3MarketingFeature.HasValue && _UseBass3MarketingFeature.Value)
                    {
                        needsMarketingFeature = true;
                    }
                    else if (prodFeatures.Any(pf =>
                                (pf.FeatureID == marketingFeature.NeededID && pf.UICategory != UICategories.HiddenFromUI) || // Marketing feature has the product feature needed which is not hidden
                                (pf.FeatureValues != null && pf.FeatureValues.Any(prfv => prfv.FeatureValueId == marketingFeature.NeededID)) || // or the feature value needed
                                HasBass5ForMaRIEConfiguration(product, pf, marketingFeature.NeededID)))
                    {
                        needsMarketingFeature = true;
                    }
                }
            }
            return needsMarketingFeature;
        }

        private bool DoesProductSupportBassDirectionality(List<ProductFeature> prodFeatures, MarketingFeature marketingFeature)
        {
            var bret = false;
            var hasBass6 = HasFeatureValue(prodFeatures, "FocusEar6");
            var hasBass5 = HasFeatureValue(prodFeatures, "FocusEar5");
            var hasBass45 = HasFeatureValue(prodFeatures, "FocusEar45");

            // Only the highest Bass level present is shown. For example, FocusEar6 plus FocusEar5
            // gives Bass6 only. Bass4 is also suppressed when the product's Bass4 feature uses the
            // Bass3 marketing name.
            switch (marketingFeature.FeatureID)
            {
                case "Bass6":
                    return hasBass6;
                case "Bass5":
                    if (hasBass5)
                    {
                        return !hasBass6;
                    }
                    break;
                case "Bass4":
                    // This writes the shared field as a side effect, even when the method then
                    // returns false. The Bass3 feature evaluated later in the same loop depends on
                    // it, so keep this line ahead of the early returns.
                    _UseBass3MarketingFeature = DoesBass4FeatureHaveBass3MarketingName(prodFeatures);
                    if (hasBass45 && !hasBass5 && !hasBass6)
                    {
                        // If the Bass3 name check gave no answer, Bass4 is not shown.
                        if (_UseBass3MarketingFeature.HasValue)
                        {
                            return !_UseBass3MarketingFeature.Value;
                        }

                        return false;
                    }

                    return false;
            }

            return bret;
        }

        private bool DoesProductSupportFocusDirectionality(Product product, List<ProductFeature> prodFeatures, string featureId)
        {
            bool bret = false;
            var hasDNR = product.IsDNRSupported;
            // DNR divides the "Bass7BilateralBeamformer" value between two features. With DNR it
            // counts as IntelligentFocus. Without DNR it counts as ClearFocus. The other
            // beamformers only count when DNR is absent.
            var hasBass7 = hasDNR && HasFeatureValue(prodFeatures, "Bass7BilateralBeamformer");
            var hasBass6bf = !hasDNR && HasFeatureValue(prodFeatures, "Bass7BilateralBeamformer");
            var hasBass5bf = !hasDNR && HasFeatureValue(prodFeatures, "Bass6BilateralBeamformer");
            var hasBass3bf = !hasDNR && HasFeatureValue(prodFeatures, "WLBeamformer");

            // Each focus feature is shown only when no higher beamformer is present. For example,
            // a product without DNR that has both Bass6 and WL beamformers gets FrontFocus and not
            // UltraFocus.
            switch (featureId)
            {
                case "IntelligentFocus":
                    return hasBass7;
                case "ClearFocus":
                    if (hasBass6bf)
                    {
                        return !hasBass7;
                    }
                    break;
                case "FrontFocus":
                    if (hasBass5bf && !hasBass7)
                    {
                        return !hasBass6bf;
                    }
                    break;
                case "UltraFocus":
                    if (hasBass3bf && !hasBass5bf && !hasBass7)
                    {
                        return !hasBass6bf;
                    }
                    break;
            }

            return bret;
        }
        #endregion

    }
}
