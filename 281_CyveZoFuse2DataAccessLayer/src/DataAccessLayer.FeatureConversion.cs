/*
 * Turns product-definition features and their values into model Feature and FeatureValue objects
 * for one environment and one product's filters. LoadFeaturesForEnvironment walks the product's
 * features and calls GetFeatureFromProductFeature to build each model object with
 * environment-specific strings and UI category. It then sets the default, current and recommended
 * values according to the feature's data type. For enumeration types it replaces the value list
 * with one filtered by environment and product filters, built by
 * GetFeatureValuesFromProductFeatureValues. Value display names are fetched through
 * _StrServiceManager, and any failure for a feature is rethrown as a DFuseException.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.DataAccessLayer.SPDDataModels;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using CyveZo.Fuse2.StringService.Interfaces;
using static CyveZo.Fuse2.DataAccessLayer.DataAccessLayer;

namespace CyveZo.Fuse2.DataAccessLayer
{
    public partial class DataAccessLayer : IDataAccessLayer
    {
        #region Private methods        
        /// <summary>
        /// Builds one model Feature from a ProductFeature, choosing the concrete subtype from the
        /// product type and copying its common fields and all of its values. String ids and UI
        /// category come from the first entry whose lEV matches evFilter and whose lPP and lFF
        /// match the filter's; with no match, the product feature's own values are used. A null
        /// productFeature gives null. Values are not filtered here, and callers that need
        /// environment filtering replace them afterwards.
        /// </summary>
        private Feature GetFeatureFromProductFeature(ProductFeature productFeature, IFilters filter, long evFilter = -1)
        {
            Feature modelFeature = null;
            string strStringID = null;
            string strToolTipID = null;
            UICategories? uiCategory = null;

            if (productFeature != null)
            {
                // Only a list with two or more entries is searched; with zero or one entry, the
                // ids set on the product feature itself are used below.
                if (productFeature.Strings != null && productFeature.Strings.Count > 1)
                {
                    StringId strIDAux = productFeature.Strings.FirstOrDefault(
                        strg => strg.lEV.FilterMatches(evFilter)
                                && FilterHelpers.FilterMatches(strg.lPP, filter.lPP)
                                && strg.lFF.FilterMatches(filter.lFF));
                    if (strIDAux != null)
                    {
                        strStringID = strIDAux.StringID;
                        strToolTipID = strIDAux.ToolTipID;
                    }
                }

                // Same rule as for the strings: a single UICategory entry is not consulted.
                if (productFeature.UICategories != null && productFeature.UICategories.Count > 1)
                {
                    SPDUICategory featureUICategory = productFeature.UICategories.FirstOrDefault(
                        uic => uic.lEV.FilterMatches(evFilter)
                               && FilterHelpers.FilterMatches(uic.lPP, filter.lPP)
                               && uic.lFF.FilterMatches(filter.lFF));
                    if (featureUICategory != null)
                    {
                        // Kept for this result only: the product feature is shared by every
                        // environment, so it keeps its own UICategory for the next one.
                        uiCategory = featureUICategory.Category;
                    }
                }

                // The subtype decides which extra fields are carried. Melody gets its dB range,
                // command and category, range gets its limits and step size, and multi-button gets
                // nothing extra. Any other type becomes a plain Feature.
                if (productFeature is ProductMelodyFeature)
                {
                    ProductMelodyFeature mFeature = productFeature as ProductMelodyFeature;
                    if (mFeature != null)
                        modelFeature = new MelodyFeature
                        {
                            DBMin = mFeature.DBMin,
                            DBMax = mFeature.DBMax,
                            Command = mFeature.Command,
                            MelodyCategory = mFeature.MelodyCategory
                        };
                }
                else if (productFeature is ProductMultiButtonFeature)
                {
                    modelFeature = new MultiButtonFeature();
                }
                else if (productFeature is ProductRangeFeature)
                {
                    ProductRangeFeature rFeature = productFeature as ProductRangeFeature;
                    if (rFeature != null)
                        modelFeature = new RangeFeature
                        {
                            Min = rFeature.Min,
                            Max = rFeature.Max,
                            CrosMaxValue = rFeature.CrosMaxValue,
                            CrosMinValue = rFeature.CrosMinValue,
                            StepSize = rFeature.StepSize
                        };
                }
                else
                {
                    modelFeature = new Feature();
                }

                // These fields are common to every subtype and overwrite nothing set in the
                // initializers above.
                modelFeature.FeatureID = productFeature.FeatureID;
                modelFeature.RatatoskID = productFeature.RatatoskID;
                // A matching category entry wins; with none, the product feature's own UICategory
                // is used.
                modelFeature.UICategory = uiCategory ?? productFeature.UICategory;
                modelFeature.DataType = productFeature.DataType;
                modelFeature.SupportsSurround = productFeature.SupportsSurround;
                modelFeature.FeatureType = productFeature.FeatureType;
                modelFeature.FeatureRestriction = productFeature.FeatureRestriction;
                modelFeature.MinimumMajorVersion = productFeature.MinimumMajorVersion;
                modelFeature.FeatureStringId = strStringID != null ? strStringID : productFeature.FeatureStringId;
                modelFeature.FeatureToolTipId = strToolTipID != null ? strToolTipID : productFeature.FeatureToolTipId;
                modelFeature.NeedsBinaural = productFeature.NeedsBinaural;
                modelFeature.IsRftRestricted = productFeature.IsRftRestricted;
                modelFeature.IsMixInFeature = productFeature.IsMixInFeature;
                modelFeature.NeedsGNRec = productFeature.NeedsGNRec;

                // When the product feature has no values, FeatureValues on the model is not
                // assigned at all.
                if (productFeature.FeatureValues != null && productFeature.FeatureValues.Count > 0)
                {
                    modelFeature.FeatureValues = new List<FeatureValue>();

                    foreach (ProductFeatureValue productFeatureValue in productFeature.FeatureValues)
                    {
                        FeatureValue fVal = new FeatureValue();

                        // This starts from the plain default; for EVFT values it may be replaced
                        // below.
                        fVal.DefaultValue = productFeatureValue.DefaultValue;

                        if (productFeatureValue is ProductEVFTFeatureValue)
                        {
                            fVal.ArrayIndex = ((ProductEVFTFeatureValue)productFeatureValue).ArrayIndex;

                            if (productFeatureValue.DefaultValues != null && productFeatureValue.DefaultValues.Count > 0)
                            {
                                // Unlike GetFeatureValuesFromProductFeatureValues, this takes the
                                // first default without checking its environment or product
                                // filters.
                                DefaultValue dVal = productFeatureValue.DefaultValues.FirstOrDefault();

                                int defaultValue;
                                // A default that is not a whole number as text, such as "2.5",
                                // leaves the DefaultValue copied above in place.
                                if (dVal?.Value is not null && int.TryParse(dVal.Value.ToString(), out defaultValue))
                                {
                                    fVal.DefaultValue = defaultValue;
                                }
                            }
                        }

                        // Null or empty offsets leave GainOffsets as the new FeatureValue has it.
                        if (productFeatureValue.GainOffsets != null && productFeatureValue.GainOffsets.Count > 0)
                            fVal.GainOffsets = productFeatureValue.GainOffsets;

                        fVal.FeatureValueStringId = productFeatureValue.FeatureValueStringId;

                        // The same two-or-more rule applies; a matching entry replaces the id
                        // copied from the value itself.
                        if (productFeatureValue.Strings != null && productFeatureValue.Strings.Count > 1)
                        {
                            StringId strIDAux = productFeatureValue.Strings.FirstOrDefault(
                                strg => strg.lEV.FilterMatches(evFilter)
                                        && FilterHelpers.FilterMatches(strg.lPP, filter.lPP)
                                        && strg.lFF.FilterMatches(filter.lFF));
                            if (strIDAux != null)
                            {
                                fVal.FeatureValueStringId = strIDAux.StringID;
                            }
                        }

                        // The name is resolved after the override, so it follows the
                        // environment-specific id; an empty id leaves FeatureValueName unset.
                        if (!string.IsNullOrEmpty(fVal.FeatureValueStringId))
                        {
                            fVal.FeatureValueName = _StrServiceManager.GetString(fVal.FeatureValueStringId);
                        }

                        fVal.FeatureValueId = productFeatureValue.FeatureValueId;
                        fVal.RatatoskID = productFeatureValue.RatatoskID;
                        fVal.NeedsBinaural = productFeatureValue.NeedsBinaural;
                        fVal.NeedsMonaural = productFeatureValue.NeedsMonaural;
                        fVal.NeedsMaRIE = productFeatureValue.NeedsMaRIE;
                        fVal.NeedsGNRec = productFeatureValue.NeedsGNRec;
                        // FeatureValueRestriction is set here but not in
                        // GetFeatureValuesFromProductFeatureValues.
                        fVal.FeatureValueRestriction = productFeatureValue.FeatureValueRestriction;
                        fVal.MinimumMajorVersion = productFeatureValue.MinimumMajorVersion;

                        modelFeature.FeatureValues.Add(fVal);
                    }
                }
            }

            return modelFeature;
        }

        /// <summary>
        /// Converts a list of product values, already filtered by the caller, into model values in
        /// the same order. Null input gives null, and an empty list gives an empty list. String ids
        /// are taken from each product value as is, without the per-environment Strings lookup used
        /// in GetFeatureFromProductFeature.
        /// </summary>
        private List<FeatureValue> GetFeatureValuesFromProductFeatureValues(List<ProductFeatureValue> productFeatureValues, long lEV, BigInteger lFF, BigInteger lPP)
        {
            List<FeatureValue> featureValues = null;

            if (productFeatureValues != null)
            {
                featureValues = new List<FeatureValue>();

                foreach (ProductFeatureValue productFeatureValue in productFeatureValues)
                {
                    FeatureValue fVal = new FeatureValue();
                    fVal.DefaultValue = productFeatureValue.DefaultValue;
                    if (productFeatureValue is ProductEVFTFeatureValue)
                    {
                        if (productFeatureValue.DefaultValues != null)
                        {
                            // The default is the first entry matching lEV, lFF and lPP, not simply
                            // the first. For example, with "3" for another environment followed by
                            // "5" for this one, the result is 5; a non-numeric match such as "2.5"
                            // keeps the plain DefaultValue.
                            DefaultValue dVal = productFeatureValue.DefaultValues.Where(dv => dv.lEV.FilterMatches(lEV) && dv.lFF.FilterMatches(lFF) && FilterHelpers.FilterMatches(dv.lPP, lPP)).FirstOrDefault();

                            int defaultValue;
                            if (dVal is not null && dVal.Value is not null && int.TryParse(dVal.Value.ToString(), out defaultValue))
                            {
                                fVal.DefaultValue = defaultValue;
                            }
                        }
                        // ArrayIndex is copied even when no default matched or DefaultValues is
                        // null.
                        fVal.ArrayIndex = ((ProductEVFTFeatureValue)productFeatureValue).ArrayIndex;
                    }
                    fVal.FeatureValueStringId = productFeatureValue.FeatureValueStringId;
                    if (!string.IsNullOrEmpty(productFeatureValue.FeatureValueStringId))
                    {
                        fVal.FeatureValueName = _StrServiceManager.GetString(productFeatureValue.FeatureValueStringId);
                    }
                    fVal.FeatureValueId = productFeatureValue.FeatureValueId;
                    fVal.RatatoskID = productFeatureValue.RatatoskID;
                    fVal.NeedsBinaural = productFeatureValue.NeedsBinaural;
                    fVal.NeedsMonaural = productFeatureValue.NeedsMonaural;
                    fVal.NeedsMaRIE = productFeatureValue.NeedsMaRIE;
                    fVal.NeedsGNRec = productFeatureValue.NeedsGNRec;
                    // Unlike GetFeatureFromProductFeature, the offsets are assigned even when they are null or empty.
                    fVal.GainOffsets = productFeatureValue.GainOffsets;
                    fVal.MinimumMajorVersion = productFeatureValue.MinimumMajorVersion;

                    featureValues.Add(fVal);
                }
            }
            return featureValues;
        }

        /// <summary>
        /// Builds the model features for environment lEV from the product's features, using the
        /// product as the source of the lFF and lPP filters. Returns null when the input is null or
        /// when no feature survives; otherwise the list keeps input order. An exception from any
        /// one feature stops the whole load as a DFuseException carrying the original exception.
        /// </summary>
        private List<Feature> LoadFeaturesForEnvironment(List<ProductFeature> productFeatures, Product product, long lEV = -1)
        {
            List<Feature> envFeatures = null;

            if (productFeatures != null)
            {
                foreach (ProductFeature productFeature in productFeatures)
                {
                    try
                    {
                        // The product is passed as the IFilters argument, so string and category
                        // overrides follow its lPP and lFF.
                        Feature modelFeature = GetFeatureFromProductFeature(productFeature, product, lEV);

                        // OffValue is set here rather than in GetFeatureFromProductFeature. A null
                        // entry in productFeatures makes modelFeature null, so this line throws
                        // and the catch below wraps it.
                        modelFeature.OffValue = productFeature.OffValue;

                        switch (productFeature.DataType)
                        {
                            // A boolean default for this environment that is true makes all three
                            // values true; otherwise OffValue is parsed. With no DefaultValues at
                            // all, the three values are left unset.
                            case FeatureDataType.Boolean:
                                {
                                    if (productFeature.DefaultValues != null && productFeature.DefaultValues.Count > 0)
                                    {
                                        // Only lEV is checked; the lFF and lPP of boolean defaults
                                        // are not.
                                        DefaultValue dv = productFeature.DefaultValues.FirstOrDefault(defv => defv.IsBooleanTypeAndTrue() && defv.lEV.FilterMatches(lEV));
                                        if (dv != null)
                                        {
                                            modelFeature.DefaultFeatureValue = true;
                                            modelFeature.FeatureValue = true;
                                            modelFeature.RecommendedFeatureValue = true;
                                        }
                                        else
                                        {
                                            bool outVal = false;
                                            // TryParse accepts "true" or "false" in any letter
                                            // case; anything else, such as "0" or null, leaves
                                            // outVal false.
                                            bool.TryParse(productFeature.OffValue, out outVal);
                                            modelFeature.DefaultFeatureValue = outVal;
                                            modelFeature.FeatureValue = outVal;
                                            modelFeature.RecommendedFeatureValue = outVal;
                                        }
                                    }
                                    break;
                                }
                            // For enumerations, values are filtered by environment and product
                            // filters and then rebuilt; EnumerationFlat also gets its default from
                            // GetEnumDefaultFeatureValue.
                            case FeatureDataType.EnumerationFlat:
                            case FeatureDataType.EnumerationTree:
                            case FeatureDataType.EnumerationList:
                                {
                                    List<FeatureValue> parsedFeatureValues = null;

                                    if (productFeature.FeatureValues != null && productFeature.FeatureValues.Count > 0)
                                    {
                                        // Values outside lEV or the product's lFF and lPP are
                                        // removed before conversion. For example, three values
                                        // where one is limited to another environment leave two,
                                        // replacing the unfiltered list from
                                        // GetFeatureFromProductFeature.
                                        parsedFeatureValues = GetFeatureValuesFromProductFeatureValues(productFeature.FeatureValues
                                            .Where(fv => fv.lEV.FilterMatches(lEV) && fv.lFF.FilterMatches(product.lFF) && FilterHelpers.FilterMatches(fv.lPP, product.lPP)).ToList(), lEV, product.lFF, product.lPP);

                                        // `continue` drops this feature from the environment when
                                        // none of its values apply. Because this happens before
                                        // envFeatures.Add, the feature is left out entirely.
                                        if (parsedFeatureValues == null || parsedFeatureValues.Count == 0)
                                            continue;

                                        modelFeature.FeatureValues = parsedFeatureValues;
                                    }

                                    // Only the flat enumeration picks a default here; tree and
                                    // list types keep whatever value fields
                                    // GetFeatureFromProductFeature left, and that method does not
                                    // set them.
                                    if (productFeature.DataType == FeatureDataType.EnumerationFlat)
                                    {
                                        ProductFeatureValue featureDefaultValue = GetEnumDefaultFeatureValue(productFeature, product, lEV);

                                        if (featureDefaultValue != null)
                                        {
                                            // If the default value id was filtered out above,
                                            // this lookup gives null, and all three values
                                            // become null.
                                            FeatureValue defFeatVal = modelFeature.FeatureValues.FirstOrDefault(def => def.FeatureValueId == featureDefaultValue.FeatureValueId);
                                            // The chained assignment gives all three properties
                                            // the same FeatureValue instance, so a change made to
                                            // that object shows through all three.
                                            modelFeature.FeatureValue = modelFeature.RecommendedFeatureValue = modelFeature.DefaultFeatureValue = defFeatVal;
                                        }
                                    }
                                    break;
                                }
                            // Other data types take the first default for this environment, again
                            // matched on lEV only, and store its Value unparsed. A null Value or
                            // no match leaves the three values unset.
                            default:
                                {
                                    if (productFeature.DefaultValues != null && productFeature.DefaultValues.Count > 0)
                                    {
                                        DefaultValue dv = productFeature.DefaultValues.FirstOrDefault(defv => defv.lEV.FilterMatches(lEV));
                                        if (dv != null && dv.Value != null)
                                        {
                                            modelFeature.DefaultFeatureValue = dv.Value;
                                            modelFeature.FeatureValue = dv.Value;
                                            modelFeature.RecommendedFeatureValue = dv.Value;
                                        }
                                    }
                                    break;
                                }
                        }

                        // The list is created lazily, so a run in which every feature is skipped
                        // returns null rather than an empty list.
                        if (envFeatures == null)
                            envFeatures = new List<Feature>();

                        envFeatures.Add(modelFeature);
                    }
                    catch (Exception ex)
                    {
                        // The original exception is passed on as the inner exception, but the
                        // message does not name which feature failed.
                        throw new DFuseException("Unable to LoadFeaturesForEnvironment", 
                            ExceptionSeverity.Error, exception: ex);
                    }
                }
            }

            return envFeatures;
        }
        #endregion
    }
}
