/*
 * Builds the melody and instrument feature lists for a product. GetAllMelodyFeatures takes melody
 * feature definitions from the product's SPD file, or from the global product features when the
 * SPD has none. It keeps those whose restriction fits the product's wireless support, program
 * count, accessories, device options and auto-phone support, then converts each one to a
 * MelodyFeature and fills in defaults, UI category and localized names. GetAllInstrumentFeatures
 * starts from that list, appends Satisfy, range, button and E2E instrument features, and can
 * filter the result by firmware major version. Both list builders return null instead of an empty
 * list when the product or their source data is missing.
 */
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse2.DataAccessLayer.DataModels;
using CyveZo.Fuse2.DataAccessLayer.SPDDataModels;
using SD = System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Curves;
using System.Xml.Linq;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DataAccessLayer
{
    /// <summary>
    /// Implementation of the IDataAccessLayer interface defining data access logic through Fuse2 configuration files and client configuration service.
    /// </summary>
    public partial class DataAccessLayer
        : IDataAccessLayer
    {

        /// <summary>
        /// Gets a list of all Melody Features
        /// </summary>
        /// <returns></returns>
        private List<CyveZo.Fuse3.DomainSupport.Feature> GetAllMelodyFeatures(Product product)
        {
            // Stays null unless a melody feature source is found, so callers must handle a null
            // result as well as an empty one.
            List<CyveZo.Fuse3.DomainSupport.Feature> preList = null;

            List<SPDDataModels.ProductMelodyFeature> productMelodyFeatures = null;

            if (product is not null)
            {
                var algoPackage = CyveZo.XPlatform.BleIdentifier.AlgorithmPlatformHelper.AlgoPackageAbbreviationToEnum(product.AlgoPackageName);

                // The SPD file is looked up by the algorithm package enum name, the full form
                // factor and the price point of the product.
                var spdData = LoadCurrentSPDFile(algoPackage.ToString(), product.FormFactorFull, product.PricePoint);

                // SPD melody features win; the global list is used only when the SPD is missing or
                // has no melody features, so an SPD with an empty list still falls back to the
                // globals.
                if (spdData is not null && spdData.ProductFeatures?.MelodyFeatures?.Count > 0)
                {
                    productMelodyFeatures = spdData.ProductFeatures.MelodyFeatures;
                }
                else if (_FuseGlobals is not null && _FuseGlobals.ProductFeatures?.MelodyFeatures?.Count > 0)
                {
                    productMelodyFeatures = _FuseGlobals.ProductFeatures.MelodyFeatures;
                }

                if (productMelodyFeatures is not null)
                {
                    // The raw device options are cast to the flags enum so HasFlag can test the
                    // Rechargable and T2Implant bits below.
                    CyveZo.XPlatform.Common.DeviceOptions deviceOptions = (CyveZo.XPlatform.Common.DeviceOptions)product.OptionsOnDevice;

                    preList = [];
                    // Collects the selected definitions first, starting with every unrestricted
                    // feature except recharge curve melodies, which are handled by the next check.
                    List<SPDDataModels.ProductMelodyFeature> tmpFilteredList = [];

                    // Only get features that are not restricted at all
                    tmpFilteredList.AddRange(productMelodyFeatures.Where(mf => mf.FeatureRestriction == 0 && mf.MelodyCategory != CyveZo.XPlatform.Common.MelodyFeatureCategory.RechargeCurveMelody).ToList());

                    List<SPDDataModels.ProductMelodyFeature> tempList = null;
                    // Unrestricted recharge curve melodies are added only for multi-program or
                    // wireless products; a single-program, non-wireless product gets none.
                    if (product.MaxProgramCount > 1 || product.IsWireless)
                    {
                        tempList = productMelodyFeatures.Where(mf => mf.FeatureRestriction == 0 && mf.MelodyCategory == CyveZo.XPlatform.Common.MelodyFeatureCategory.RechargeCurveMelody).ToList();
                        if (tempList != null)
                        {
                            tmpFilteredList.AddRange(tempList);
                        }
                    }
                    // Wireless products get Wireless-restricted features unconditionally, plus two
                    // further restriction groups that also depend on the supported accessories.
                    if (product.IsWireless)
                    {
                        tempList = productMelodyFeatures.Where(mf => mf.FeatureRestriction == CyveZo.XPlatform.Common.FeatureRestrictionType.Wireless).ToList();
                        if (tempList != null)
                        {
                            tmpFilteredList.AddRange(tempList);
                        }

                        tempList = productMelodyFeatures.Where(mf => (int)mf.FeatureRestriction == (int)CyveZo.XPlatform.Common.FeatureRestrictionType.WirelessWithoutRemoteAndRechargableAndAutoPhone).ToList();
                        if (tempList != null)
                        {
                            // WirelessWithoutRemoteAndRechargableAndAutoPhone features are kept
                            // only if the product lists a valid accessory whose type is None.
                            if (product.SupportedAccessories.Any(acc => acc.Type == CyveZo.XPlatform.Common.FuseAccessoryType.None && acc.IsValid))
                            {
                                tmpFilteredList.AddRange(tempList);
                            }
                        }

                        tempList = productMelodyFeatures.Where(mf => (int)mf.FeatureRestriction == (int)CyveZo.XPlatform.Common.FeatureRestrictionType.WirelessWithoutRemote).ToList();
                        if (tempList != null)
                        {
                            // WirelessWithoutRemote features are kept only if the product lists a
                            // valid Readi accessory.
                            if (product.SupportedAccessories.Any(acc => acc.Type == CyveZo.XPlatform.Common.FuseAccessoryType.Readi && acc.IsValid))
                            {
                                tmpFilteredList.AddRange(tempList);
                            }
                        }
                    }
                    // NonWireless-restricted features are taken for rechargeable devices and also
                    // for non-wireless ones.
                    if (deviceOptions.HasFlag(CyveZo.XPlatform.Common.DeviceOptions.Rechargable) || !product.IsWireless)
                    {
                        tempList = productMelodyFeatures.Where(mf => (int)mf.FeatureRestriction == (int)CyveZo.XPlatform.Common.FeatureRestrictionType.NonWireless).ToList();
                        if (tempList != null)
                        {
                            tmpFilteredList.AddRange(tempList);
                        }
                    }

                    // AutoPhone-restricted features are added only when the product supports auto
                    // phone.
                    if (product.IsAutoPhoneSupported)
                    {
                        tempList = productMelodyFeatures.Where(mf => (int)mf.FeatureRestriction == (int)CyveZo.XPlatform.Common.FeatureRestrictionType.AutoPhone).ToList();
                        if (tempList != null)
                        {
                            tmpFilteredList.AddRange(tempList);
                        }
                    }
                    // The T2Implant device option pulls in the features restricted to
                    // BinauralProgramSync.
                    if (deviceOptions.HasFlag(CyveZo.XPlatform.Common.DeviceOptions.T2Implant))
                    {
                        // Get any Restricted to T2Implant
                        tempList = productMelodyFeatures.Where(mf => (int)mf.FeatureRestriction == (int)CyveZo.XPlatform.Common.FeatureRestrictionType.BinauralProgramSync).ToList();
                        if (tempList != null)
                        {
                            tmpFilteredList.AddRange(tempList);
                        }
                    }

                    // Each selected definition is converted in the order it was collected, so the
                    // output order follows the restriction checks above.
                    foreach (var elem in tmpFilteredList)
                    {
                        var tmpFeature = GetFeatureFromProductFeature(elem, product) as MelodyFeature;
                        if (elem.DefaultValues is not null && elem.DefaultValues.Count > 0)
                        {
                            // The first default whose DeviceConfig equals the product's current
                            // device config is used for both the default and the current value.
                            // Enumerated and Boolean features may later overwrite these.
                            var defaultValue = (from melodyfeaturedefaultvalue in elem.DefaultValues.Cast<MelodyDefaultValue>().ToList() where melodyfeaturedefaultvalue.DeviceConfig == product.CurrentDeviceConfig select melodyfeaturedefaultvalue).FirstOrDefault();
                            if (defaultValue is not null)
                            {
                                tmpFeature.DefaultFeatureValue = defaultValue.Value;
                                tmpFeature.FeatureValue = defaultValue.Value;
                            }
                        }
                        if (elem.UICategories is not null)
                        {
                            // Only the first UI category entry is used.
                            var cat = elem.UICategories.FirstOrDefault();
                            if (cat != null)
                                tmpFeature.UICategory = cat.Category;
                        }
                        if (elem.Strings is not null)
                        {
                            var ms = elem.Strings.FirstOrDefault();
                            // Only the first string entry is used. If its StringID is empty, the
                            // string ids and name produced by the conversion are left unchanged.
                            if (ms is not null && string.IsNullOrEmpty(ms.StringID) == false)
                            {
                                tmpFeature.FeatureStringId = ms.StringID;
                                tmpFeature.FeatureToolTipId = ms.ToolTipID;
                                tmpFeature.FeatureName = _StrServiceManager.GetString(ms.StringID);
                            }

                        }
                        var featureValueList = elem.FeatureValues;

                        // For enumerated features the value names are refreshed first, then the
                        // default chosen by GetEnumDefaultFeatureValue replaces any device-config
                        // default set above.
                        if (elem.DataType == CyveZo.XPlatform.Common.FeatureDataType.Enumerated)
                        {
                            // Update names
                            foreach (var melodyfeaturevalue in featureValueList)
                            {
                                if (melodyfeaturevalue.Strings is not null)
                                {
                                    // Picks the first string entry whose form factor and price
                                    // point filters match the product.
                                    var mfvStringId = melodyfeaturevalue.Strings.Where(strg => FilterHelpers.FilterMatches(strg.lFF, product.lFF) && FilterHelpers.FilterMatches(strg.lPP, product.lPP)).FirstOrDefault();

                                    // Values are paired by FeatureValueId with the converted
                                    // feature's own value objects, so only those objects are
                                    // renamed.
                                    var existingFV = tmpFeature.FeatureValues.FirstOrDefault(def => def.FeatureValueId == melodyfeaturevalue.FeatureValueId);

                                    if (existingFV is not null && mfvStringId is not null && string.IsNullOrEmpty(mfvStringId.StringID) == false)
                                    {
                                        existingFV.FeatureValueStringId = mfvStringId.StringID;
                                        existingFV.FeatureValueName = _StrServiceManager.GetString(mfvStringId.StringID);
                                    }
                                }
                            }

                            // Uses the product as the form factor and price point filter, and -1
                            // as the environment filter.
                            var featureDefaultValue = GetEnumDefaultFeatureValue(elem, product, -1);

                            if (featureDefaultValue is not null)
                            {
                                // The converted feature's value object with the same id is
                                // assigned, not the SPD value. If no id matches, all three
                                // properties become null.
                                var tmpFV = tmpFeature.FeatureValues.FirstOrDefault(def => def.FeatureValueId == featureDefaultValue.FeatureValueId);
                                tmpFeature.FeatureValue = tmpFV;
                                tmpFeature.RecommendedFeatureValue = tmpFV;
                                tmpFeature.DefaultFeatureValue = tmpFV;
                            }
                        }
                        else if (elem.DataType == CyveZo.XPlatform.Common.FeatureDataType.Boolean)
                        {
                            // TryParse leaves false on failure and is case-insensitive; for
                            // example "True" gives true while "yes" gives false. The result
                            // overwrites any device-config default set earlier.
                            var hardboolvalue = false;
                            Boolean.TryParse(elem.DefaultValue, out hardboolvalue);
                            tmpFeature.FeatureValue = hardboolvalue;
                            tmpFeature.RecommendedFeatureValue = hardboolvalue;
                            tmpFeature.DefaultFeatureValue = hardboolvalue;
                        }

                        preList.Add(tmpFeature);
                    }
                }
            }
            return preList;
        }

        /// <summary>
        /// Gets a list of all Instruments
        /// </summary>
        /// <returns></returns>
        private List<CyveZo.Fuse3.DomainSupport.Feature> GetAllInstrumentFeatures(Product product, int currentMajorFWVersion = -1)
        {
            // Stays null when the product or the global settings are missing.
            List<CyveZo.Fuse3.DomainSupport.Feature> fuprable = null;

            if (product is not null && _FuseGlobals is not null)
            {
                fuprable = [];

                // Melody features come first; a null melody result is simply skipped.
                var tmpMelodyFeat = this.GetAllMelodyFeatures(product);
                if (tmpMelodyFeat is not null)
                {
                    fuprable.AddRange(tmpMelodyFeat);
                }

                if (product.IsSatisfySupported is true)
                {
                    // Satisfy features come from the global settings rather than the SPD and are
                    // narrowed by LoadFeaturesForEnvironment.
                    var tempInstr = LoadFeaturesForEnvironment(_FuseGlobals.ProductFeatures.SatisfyFeatures, product);
                    if (tempInstr is not null)
                    {
                        if (this.ShouldRemoveSatisfySync(product))
                        {
                            // If Satisfy.SyncEnabled is not in the list, Remove receives null and
                            // the list is unchanged.
                            tempInstr.Remove(tempInstr.FirstOrDefault(f => f.FeatureID == "Satisfy.SyncEnabled"));
                        }
                        fuprable.AddRange(tempInstr);
                    }
                }

                // Range and button features are appended to the same list in place.
                this.AddRangeAndButtonFeatures(fuprable, product);

                if (product.IsE2ESupported)
                {
                    var tempFeatures = GetAllFeaturesFromSPD(product);

                    if (tempFeatures is not null)
                    {
                        // Only SPD features of type Instrument are added here.
                        var tempInstr = LoadFeaturesForEnvironment(tempFeatures.Where(f => f.FeatureType == FeatureTypes.Instrument).ToList(), product);

                        if (tempInstr is not null)
                        {
                            fuprable.AddRange(tempInstr);
                        }
                    }
                }

                // The default -1 skips firmware filtering. Any other value filters the whole
                // combined list in place, melody features included.
                if (currentMajorFWVersion is not -1)
                {
                    this.FilterFeatureByMajorVersion(fuprable, currentMajorFWVersion);
                }
            }

            return fuprable;
        }

        /// <summary>
        /// Returns true only when the SPD's Satisfy.SyncEnabled definition has lPP equal to 0. A
        /// missing SPD or feature makes the lifted comparison null == 0, which is false.
        /// </summary>
        private bool ShouldRemoveSatisfySync(Product product)
        {
            if (product is null)
            {
                return false;
            }

            CyveZo.XPlatform.BleIdentifier.AlgoPackage algoPackage = CyveZo.XPlatform.BleIdentifier.AlgorithmPlatformHelper.AlgoPackageAbbreviationToEnum(product.AlgoPackageName);

            SPDData spdData = this.LoadCurrentSPDFile(algoPackage.ToString(), product.FormFactorFull, product.PricePoint);
            var satisfyProductFeature = spdData?.ProductFeatures?.SatisfyFeatures?.FirstOrDefault(pf => pf.FeatureID == "Satisfy.SyncEnabled");

            return satisfyProductFeature?.lPP == 0;
        }

        /// <summary>
        /// Walks the feature values that match the environment filter, in order, and for each takes
        /// the first default entry matching the environment, form factor and price point. A default
        /// that parses as false skips that value, while true or any non-boolean text selects it.
        /// For example, values A with default "false" and B with "true" yield B. If A's default
        /// were "1", A would be chosen. Returns null when nothing qualifies.
        /// </summary>
        private SPDDataModels.ProductFeatureValue GetEnumDefaultFeatureValue(SPDDataModels.ProductFeature feature, IFilters filter, long environmentFilter)
        {
            SPDDataModels.ProductFeatureValue defaultValue = null;
            if (feature is not null && filter is not null)
            {
                var featurevaluelist = feature.FeatureValues.Where(fv => FilterHelpers.FilterMatches(fv.lEV, environmentFilter));
                foreach (var melodyfeaturevalue in featurevaluelist)
                {
                    if (melodyfeaturevalue.DefaultValues is not null)
                    {
                        var defval = melodyfeaturevalue.DefaultValues.Where(defv => FilterHelpers.FilterMatches(defv.lEV, environmentFilter) == true && FilterHelpers.FilterMatches(defv.lFF, filter.lFF) == true && FilterHelpers.FilterMatches(defv.lPP, filter.lPP) == true).FirstOrDefault();
                        if (defval is not null)
                        {
                            bool hardBoolDefaultValue = false;
                            if (Boolean.TryParse(defval.Value, out hardBoolDefaultValue) == true)
                            {
                                if (hardBoolDefaultValue is false)
                                {
                                    continue;
                                }

                                defaultValue = melodyfeaturevalue;
                                break;
                            }
                            else
                            {
                                defaultValue = melodyfeaturevalue;
                                break;
                            }
                        }
                    }
                }
            }
            return defaultValue;
        }
    }
}
