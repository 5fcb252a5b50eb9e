/*
 * Builds the lists of range, button-event, flight-mode and LED features offered for a product,
 * taking feature definitions either from the shared globals' product features or from a
 * per-product SPD file. AddRangeAndButtonFeatures is the entry point: it reads the product's
 * device options and capability flags, calls LoadRangeFeatures and LoadMultiButtonFeatures with
 * different restriction types, and appends the chosen results to the caller's list. Each loader
 * converts source definitions into Feature objects through GetFeatureFromProductFeature, then
 * fills in the UI category, string ids and default values. LoadMultiButtonFeatures trims a source
 * feature's value list in place before conversion and restores it afterwards. Long-push features
 * have values removed from their converted value lists when those values' restrictions do not fit
 * the chosen mode.
 */
using Newtonsoft.Json.Linq;
using CyveZo.Fuse2.DataAccessLayer.DataModels;
using CyveZo.Fuse2.DataAccessLayer.SPDDataModels;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.DataAccessLayer
{
    public partial class DataAccessLayer : IDataAccessLayer
    {
        /// <summary>
        /// The product's AlgoPackage, cast to int, must reach this value for three things to apply:
        /// SPD-file button features, lPP filtering of feature values, and the synched up/down long
        /// push.
        /// </summary>
        private const int MinimumSpdAlgoPackage = 2;
        /// <summary>
        /// Used together with FlightModeFeatureID to find the flight-mode entry among the SPD
        /// file's button features; it is compared against the SPD entries only, never against the
        /// globals.
        /// </summary>
        private const FeatureRestrictionType WirelessModeRestriction = (FeatureRestrictionType)2097152;

        /// <summary>
        /// Returns the converted features for one restriction type, or null when the globals or
        /// their ButtonEventFeatures list is missing. For a rechargeable product asking for
        /// OS_RECHARGEABLE, the globals' entries of that type are used, but their flight-mode entry
        /// is swapped for the SPD one when the SPD has it. Otherwise the SPD list is used for
        /// PERSIST, or for NON_PERSIST on long-push products, once the package threshold is
        /// reached; anything else falls back to the globals. For example, a NON_PERSIST request for
        /// a product without long push always reads the globals.
        /// </summary>
        List<Feature> LoadMultiButtonFeatures(Product product, FeatureRestrictionType type, bool isRechargeable = false)
        {
            List<Feature> rFeatures = null;
            if (_FuseGlobals != null
                && _FuseGlobals.ProductFeatures != null
                && _FuseGlobals.ProductFeatures.ButtonEventFeatures != null)
            {
                List<ProductMultiButtonFeature> multiButtonFeatures = null;

                // The abbreviation is turned into the enum and then back into a string, so the SPD
                // lookup uses the enum's name. The file is loaded on every call, even when the
                // later branches read only the globals.
                AlgoPackage algoPackage = AlgorithmPlatformHelper.AlgoPackageAbbreviationToEnum(product.AlgoPackageName);
                SPDData spdData = LoadCurrentSPDFile(algoPackage.ToString(), product.FormFactorFull, product.PricePoint);
                if (isRechargeable && type == FeatureRestrictionType.OS_RECHARGEABLE)
                {
                    bool hasFlightMode = false;

                    ProductMultiButtonFeature flightModeButtonFeature = null;

                    if (spdData?.ProductFeatures?.ButtonEventFeatures != null)
                    {
                        // An entry matches only when both the restriction and the ID match; if
                        // several match, the first one wins.
                        flightModeButtonFeature = spdData.ProductFeatures.ButtonEventFeatures.FirstOrDefault(f => (
                                    f.FeatureRestriction == WirelessModeRestriction &&
                                    f.FeatureID == FlightModeFeatureID
                        ));
                    }

                    if (flightModeButtonFeature != null)
                    {
                        // Takes the globals' entries of the requested type but leaves out any
                        // globals flight-mode entry, so the SPD version appended next is the only
                        // flight-mode feature in the list.
                        multiButtonFeatures = _FuseGlobals.ProductFeatures.ButtonEventFeatures.Where(f => (f.FeatureID != FlightModeFeatureID && f.FeatureRestriction == type)).ToList();
                        multiButtonFeatures.Add(flightModeButtonFeature);
                        hasFlightMode = true;
                    }

                    // Reached when the SPD data is missing, has no button features, or has no
                    // matching flight-mode entry.
                    if (!hasFlightMode)
                    {
                        multiButtonFeatures = _FuseGlobals.ProductFeatures.ButtonEventFeatures.Where(f => f.FeatureRestriction == type).ToList();
                    }

                }
                else
                {
                    if ((int)product.AlgoPackage >= MinimumSpdAlgoPackage)
                    {
                        // Only PERSIST, and NON_PERSIST on long-push products, may come from the
                        // SPD file; LED and every other type keep reading the globals.
                        if (type == FeatureRestrictionType.PERSIST || (type == FeatureRestrictionType.NON_PERSIST && product.IsLongPushSupported))
                        {
                            if (spdData?.ProductFeatures?.ButtonEventFeatures != null)
                            {
                                multiButtonFeatures = spdData.ProductFeatures.ButtonEventFeatures.Where(f => f.FeatureRestriction == type).ToList();
                            }
                        }
                    }

                    // Null here means either the SPD branch was skipped or the SPD data had no
                    // button features. If the SPD list filtered down to zero entries, it is
                    // non-null, stays empty and does not fall back to the globals.
                    if (multiButtonFeatures == null)
                    {
                        multiButtonFeatures = _FuseGlobals.ProductFeatures.ButtonEventFeatures.Where(f => f.FeatureRestriction == type).ToList();
                    }
                }

                if (multiButtonFeatures != null)
                {
                    rFeatures = new List<Feature>();
                    foreach (ProductMultiButtonFeature mbf in multiButtonFeatures)
                    {
                        // A copy is taken before any filtering, so the full value list can be put
                        // back after the conversion.
                        List<ProductFeatureValue> originalFeatureValues = mbf.FeatureValues?.ToList();
                        if ((int)product.AlgoPackage >= MinimumSpdAlgoPackage)
                        {
                            // Collects the values whose lPP filter does not match the product's
                            // lPP. Removing them means the conversion and the default lookup below
                            // see only the values that apply to this product.
                            List<ProductFeatureValue> filteredoutFeatureValues = mbf.FeatureValues?.Where(fv => !FilterHelpers.FilterMatches(fv.lPP, product.lPP)).ToList();
                            // The removal mutates the source feature's value list in place; the
                            // full list is put back once this feature has been processed.
                            filteredoutFeatureValues?.ForEach(filteredoutFeatureValue => { mbf.FeatureValues.Remove(filteredoutFeatureValue); });
                        }

                        // The -1L argument is passed in the same way to GetEnumDefaultFeatureValue
                        // below, and LoadRangeFeatures uses it as its lEV filter.
                        MultiButtonFeature multiButtonFeature = GetFeatureFromProductFeature(mbf, product, -1L) as MultiButtonFeature;
                        if (mbf.UICategories != null)
                        {
                            // Only the first UI category is used; any further entries are ignored.
                            SPDUICategory uiCategory = mbf.UICategories.FirstOrDefault();
                            if (uiCategory != null)
                            {
                                multiButtonFeature.UICategory = uiCategory.Category;
                            }
                        }

                        if (mbf.Strings != null)
                        {
                            // Only the first string entry is read. If its StringID is empty, the
                            // name, string id and tooltip are all left as the conversion set them.
                            StringId fStrId = mbf.Strings.FirstOrDefault();
                            if (fStrId != null && !string.IsNullOrEmpty(fStrId.StringID))
                            {
                                multiButtonFeature.FeatureStringId = fStrId.StringID;
                                multiButtonFeature.FeatureToolTipId = fStrId.ToolTipID;
                                multiButtonFeature.FeatureName = _StrServiceManager.GetString(fStrId.StringID);
                            }
                        }

                        if (mbf.DataType == FeatureDataType.Enum)
                        {
                            // Walks the filtered source values. Each one takes the first string
                            // whose lFF and lPP both match the product, and that string is applied
                            // to the converted value with the same FeatureValueId. A value with no
                            // such match keeps whatever name the conversion gave it.
                            foreach (var multiButtonFeaturevalue in mbf.FeatureValues)
                            {
                                if (multiButtonFeaturevalue.Strings != null)
                                {
                                    StringId strId = multiButtonFeaturevalue.Strings.FirstOrDefault(strg => FilterHelpers.FilterMatches(strg.lFF, product.lFF) && FilterHelpers.FilterMatches(strg.lPP, product.lPP));
                                    FeatureValue fValue = multiButtonFeature.FeatureValues.FirstOrDefault(def => def.FeatureValueId == multiButtonFeaturevalue.FeatureValueId);
                                    if (fValue != null && strId != null && !string.IsNullOrEmpty(strId.StringID))
                                    {
                                        fValue.FeatureValueStringId = strId.StringID;
                                        fValue.FeatureValueName = _StrServiceManager.GetString(strId.StringID);
                                    }
                                }
                            }

                            // The default found here sets the current, recommended and default
                            // values together, so a freshly loaded feature starts at its default.
                            ProductFeatureValue featureDefaultValue = GetEnumDefaultFeatureValue(mbf, product, -1L);
                            if (featureDefaultValue != null)
                            {
                                FeatureValue fDefaultValue = multiButtonFeature.FeatureValues.FirstOrDefault(def => def.FeatureValueId == featureDefaultValue.FeatureValueId);
                                multiButtonFeature.FeatureValue = fDefaultValue;
                                multiButtonFeature.RecommendedFeatureValue = fDefaultValue;
                                multiButtonFeature.DefaultFeatureValue = fDefaultValue;
                            }

                        }
                        if (mbf.DataType == FeatureDataType.Boolean)
                        {
                            if (mbf.DefaultValues != null && mbf.DefaultValues.Count > 0)
                            {
                                // Any default that is a boolean true turns the feature on.
                                // Otherwise OffValue is parsed; a null or unparsable OffValue
                                // leaves false, because TryParse sets its out value to false when
                                // it fails.
                                DefaultValue defVal = mbf.DefaultValues.FirstOrDefault(defv => defv.IsBooleanTypeAndTrue());
                                if (defVal != null)
                                {
                                    multiButtonFeature.DefaultFeatureValue = true;
                                    multiButtonFeature.FeatureValue = true;
                                    multiButtonFeature.RecommendedFeatureValue = true;
                                }
                                else
                                {
                                    bool defValue = false;
                                    bool.TryParse(mbf.OffValue, out defValue);
                                    multiButtonFeature.DefaultFeatureValue = defValue;
                                    multiButtonFeature.FeatureValue = defValue;
                                    multiButtonFeature.RecommendedFeatureValue = defValue;
                                }
                            }
                        }



                        // Refills the same list instance rather than assigning a new one, so
                        // anything else holding that list sees the full values again. This happens
                        // before the next feature is processed.
                        if (originalFeatureValues != null && mbf.FeatureValues != null)
                        {
                            mbf.FeatureValues.Clear();
                            originalFeatureValues.ForEach(originalFeatureValue => mbf.FeatureValues.Add(originalFeatureValue));
                        }

                        rFeatures.Add(multiButtonFeature);
                    }

                }
            }
            return rFeatures;
        }

        /// <summary>
        /// Loads range features from the globals only, with no SPD lookup and no lPP filtering. It
        /// returns null when the globals or their RangeFeatures list is missing, and an empty list
        /// when no entry matches.
        /// </summary>
        List<Feature> LoadRangeFeatures(Product product)
        {
            List<Feature> rFeatures = null;
            if (_FuseGlobals != null &&
                 _FuseGlobals.ProductFeatures != null &&
                 _FuseGlobals.ProductFeatures.RangeFeatures != null)
            {
                // Only RANGE_RW entries are taken; range features with any other restriction are
                // ignored.
                List<ProductRangeFeature> rangeFeatures = _FuseGlobals.ProductFeatures.RangeFeatures.Where(f => f.FeatureRestriction == FeatureRestrictionType.RANGE_RW).ToList();

                if (rangeFeatures != null)
                {
                    rFeatures = new List<Feature>();
                    foreach (ProductRangeFeature r in rangeFeatures)
                    {
                        RangeFeature rangeFeature = GetFeatureFromProductFeature(r, product, -1L) as RangeFeature;
                        if (r.UICategories != null)
                        {
                            SPDUICategory uiCategory = r.UICategories.FirstOrDefault();
                            if (uiCategory != null)
                            {
                                rangeFeature.UICategory = uiCategory.Category;
                            }
                        }

                        if (r.Strings != null)
                        {
                            StringId fStrId = r.Strings.FirstOrDefault();
                            if (fStrId != null && !string.IsNullOrEmpty(fStrId.StringID))
                            {
                                rangeFeature.FeatureStringId = fStrId.StringID;
                                rangeFeature.FeatureToolTipId = fStrId.ToolTipID;
                                rangeFeature.FeatureName = _StrServiceManager.GetString(fStrId.StringID);
                            }
                        }

                        if (r.DefaultValues != null && r.DefaultValues.Count > 0)
                        {
                            // Picks the first default whose lEV filter matches -1L, and its Value
                            // must parse as an int. For example, "5" sets the current, recommended
                            // and default values to 5, while "abc", a null Value or no match
                            // leaves the values from the conversion.
                            DefaultValue defVal = r.DefaultValues.FirstOrDefault(defv => FilterHelpers.FilterMatches(defv.lEV, -1L));
                            int defValue = 0;
                            if (defVal != null)
                            {
                                if (defVal.Value != null && int.TryParse(defVal.Value, out defValue))
                                {
                                    rangeFeature.DefaultFeatureValue = defValue;
                                    rangeFeature.FeatureValue = defValue;
                                    rangeFeature.RecommendedFeatureValue = defValue;
                                }
                            }
                        }

                        rFeatures.Add(rangeFeature);
                    }

                }
            }
            return rFeatures;
        }

        /// <summary>
        /// Appends to the caller's list in a fixed order: range features, then button features,
        /// then flight-mode features, then LED features. A null product or a null list does
        /// nothing.
        /// </summary>
        private void AddRangeAndButtonFeatures(List<Feature> features, Product product)
        {
            if (product != null && features != null)
            {

                // OptionsOnDevice is read as DeviceOptions flags. Range features load when the
                // RANGE flag is set or the product is wireless.
                DeviceOptions deviceOption = (DeviceOptions)product.OptionsOnDevice;

                if (deviceOption.HasFlag(DeviceOptions.RANGE) || product.IsWireless)
                {
                    List<Feature> rangeFeatures = LoadRangeFeatures(product);
                    if (rangeFeatures != null)
                    {
                        features.AddRange(rangeFeatures);
                    }
                }


                // PERSIST and NON_PERSIST features are loaded together, and then one branch
                // chooses which to keep. The branches are tested in order, so a multi-button
                // product takes the first branch even if it also supports VCPB or long push.
                if (product.IsMultiButtonDevice || product.IsVCPBAsMultiButtonDevice || product.IsLongPushSupported)
                {
                    List<Feature> multiButtonFeatures = new List<Feature>();
                    // LoadMultiButtonFeatures returns null when the globals or the button list are
                    // missing; an empty list is added in that case.
                    multiButtonFeatures.AddRange(LoadMultiButtonFeatures(product, FeatureRestrictionType.PERSIST) ?? new List<Feature>());

                    multiButtonFeatures.AddRange(LoadMultiButtonFeatures(product, FeatureRestrictionType.NON_PERSIST) ?? new List<Feature>());
                    if (multiButtonFeatures != null && multiButtonFeatures.Count > 0)
                    {
                        if (product.IsMultiButtonDevice)
                        {
                            // The NON_PERSIST long-push-down entry is dropped first, so the
                            // ID-only lookup that follows finds another entry with that ID, such
                            // as a PERSIST one, if one was loaded.
                            int localMultiPressIndex = multiButtonFeatures.FindIndex(x => x.FeatureID == LongPushDownButtonEventFeatureID &&
                                                                                        x.FeatureRestriction == FeatureRestrictionType.NON_PERSIST);

                            if (localMultiPressIndex > -1)
                            {
                                multiButtonFeatures.RemoveAt(localMultiPressIndex);
                            }

                            // In this branch only features whose ID starts with "Os.Volume" reach
                            // the output. The long-push feature is trimmed in place, but it is
                            // added only if its own ID also has that prefix.
                            List<Feature> volumeFeatures = multiButtonFeatures.Where(f => f.FeatureID.StartsWith("Os.Volume")).ToList();
                            if (volumeFeatures != null)
                            {
                                Feature localLongPressFeature = multiButtonFeatures.FirstOrDefault(f => f.FeatureID == LongPushDownButtonEventFeatureID);
                                if (localLongPressFeature != null && localLongPressFeature.FeatureValues != null && localLongPressFeature.FeatureValues.Count > 0)
                                {
                                    // Keeps the values marked NoRestriction or PERSIST. The
                                    // removals are gathered into a separate list first, so the
                                    // value list is not changed while it is being enumerated.
                                    List<FeatureValue> remList = localLongPressFeature.FeatureValues.Where(fv => fv.FeatureValueRestriction != FeatureRestrictionType.NoRestriction && fv.FeatureValueRestriction != FeatureRestrictionType.PERSIST).ToList();
                                    if (remList != null)
                                    {
                                        foreach (FeatureValue fv in remList)
                                        {
                                            localLongPressFeature.FeatureValues.Remove(fv);
                                        }
                                    }
                                }

                                features.AddRange(volumeFeatures);
                            }
                        }
                        else if (product.IsVCPBAsMultiButtonDevice)
                        {
                            // VCPB products keep only the features whose ID starts with
                            // "Os.Button".
                            List<Feature> buttonFeatures = multiButtonFeatures.Where(f => f.FeatureID.StartsWith("Os.Button")).ToList();
                            if (buttonFeatures != null)
                            {
                                features.AddRange(buttonFeatures);
                            }
                        }
                        else if (product.IsLongPushSupported)
                        {
                            // Long-push-only products keep the NON_PERSIST down feature, trimmed
                            // to values marked NoRestriction or NON_PERSIST. It is added only if
                            // it had at least one value before trimming.
                            Feature downLocalLongPressFeature = multiButtonFeatures.FirstOrDefault(f => f.FeatureID == LongPushDownButtonEventFeatureID &&
                                                                                            f.FeatureRestriction == FeatureRestrictionType.NON_PERSIST);

                            if (downLocalLongPressFeature != null && downLocalLongPressFeature.FeatureValues != null && downLocalLongPressFeature.FeatureValues.Count > 0)
                            {
                                List<FeatureValue> remList = downLocalLongPressFeature.FeatureValues.Where(fv => fv.FeatureValueRestriction != FeatureRestrictionType.NoRestriction && fv.FeatureValueRestriction != FeatureRestrictionType.NON_PERSIST).ToList();
                                if (downLocalLongPressFeature != null)
                                {
                                    foreach (FeatureValue fv in remList)
                                    {
                                        downLocalLongPressFeature.FeatureValues.Remove(fv);
                                    }
                                }

                                features.Add(downLocalLongPressFeature);
                            }

                            // The up-direction feature is added as well only when
                            // HasSynchedUpDownLongButtonPush holds, which adds the package
                            // threshold on top of the long-push check.
                            if (HasSynchedUpDownLongButtonPush(product))
                            {
                                Feature upLocalLongPressFeature = multiButtonFeatures.FirstOrDefault(f => f.FeatureID == LongPushUpButtonEventFeatureID && f.FeatureRestriction == FeatureRestrictionType.NON_PERSIST);

                                if (upLocalLongPressFeature != null && upLocalLongPressFeature.FeatureValues != null && upLocalLongPressFeature.FeatureValues.Count > 0)
                                {
                                    List<FeatureValue> remList = upLocalLongPressFeature.FeatureValues.Where(fv => fv.FeatureValueRestriction != FeatureRestrictionType.NoRestriction && fv.FeatureValueRestriction != FeatureRestrictionType.NON_PERSIST).ToList();
                                    if (remList != null)
                                    {
                                        foreach (FeatureValue fv in remList)
                                        {
                                            upLocalLongPressFeature.FeatureValues.Remove(fv);
                                        }
                                    }

                                    features.Add(upLocalLongPressFeature);
                                }
                            }
                        }
                    }
                }

                if (product.IsWireless)
                {
                    // IsRechargeable is passed through, so the SPD flight-mode swap happens only
                    // for rechargeable wireless products. Non-rechargeable ones take the other
                    // branch, and because OS_RECHARGEABLE is neither PERSIST nor NON_PERSIST, they
                    // read that type from the globals.
                    List<Feature> flightModeFeatures = LoadMultiButtonFeatures(product, FeatureRestrictionType.OS_RECHARGEABLE, product.IsRechargeable);
                    if (flightModeFeatures != null)
                    {
                        features.AddRange(flightModeFeatures);
                    }
                }

                if (product.IsLedSupported)
                {
                    // LED is neither PERSIST nor NON_PERSIST, so its features always come from the
                    // globals. The lPP value filtering still applies once the product reaches the
                    // package threshold.
                    List<Feature> ledFeatures = LoadMultiButtonFeatures(product, FeatureRestrictionType.LED);
                    if (ledFeatures != null)
                    {
                        features.AddRange(ledFeatures);
                    }
                }
            }
        }

        /// <summary>
        /// True only for a non-null product that supports long push and whose package reaches
        /// MinimumSpdAlgoPackage.
        /// </summary>
        private bool HasSynchedUpDownLongButtonPush(Product product)
        {
            return product is not null && (int)product.AlgoPackage >= MinimumSpdAlgoPackage && product.IsLongPushSupported;
        }
    }
}
