/*
 * Builds the per-product list of environments and the lookup data around it. LoadEnvironments
 * walks the shared global environment list and skips entries that the product's device options,
 * algo package, preferences or fixed environment IDs rule out. It clones each remaining entry and
 * fills its features from two sources: SPD features whose lFF, lPP and lEV filters match, plus
 * extra features picked by restriction type for each environment type. Other methods copy the
 * global marketing features, merge legacy market products read from a previous data folder with a
 * stored password and salt, and load text-based wizard categories from XML. Shared state includes
 * _FuseGlobals, _MasterProductList, _ProductFamilies and _TBWCategories.
 */
using DRANOZA.Fitting.Preferences;
using DRANOZA.Steganography.Common;
using DRANOZA.Steganography.Extensions;
using DRANOZA.Steganography.Interfaces;
using CyveZo.Fuse2.DataAccessLayer.DataModels;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.MultiMedia;
using CyveZo.Fuse3.MultiMedia.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Xml.Linq;
using AlgoPackageType = CyveZo.XPlatform.BleIdentifier.AlgoPackage;
using Family = CyveZo.Fuse3.DomainSupport.Family;

namespace CyveZo.Fuse2.DataAccessLayer
{
    public partial class DataAccessLayer : IDataAccessLayer
    {
        /// <summary>
        /// Returns true only when some product feature has a value with this ID. A null list or
        /// null FeatureValues counts as no match, because `== true` turns the nullable result of
        /// `?.` into false.
        /// </summary>
        private bool HasFeatureValue(List<SPDDataModels.ProductFeature> prodFeatures, string featureId)
        {
            return prodFeatures?.Any(pf => pf.FeatureValues?.Any(prfv 
                => prfv.FeatureValueId == featureId) == true) == true;
        }
        /// <summary>
        /// Checks whether the FocusEar45 (Bass4) value of Directionality carries the same string as the Bass3 marketing feature.
        /// </summary>
        /// <param name="productFeatures"></param>
        /// <returns>True if the FocusEar45 string is the Bass3 string, False if it differs,
        /// and Null if either string is missing.</returns>
        private bool? DoesBass4FeatureHaveBass3MarketingName(List<SPDDataModels.ProductFeature> productFeatures)
        {
            // Term 'Bass4' refers to FocusEar45.
            SPDDataModels.ProductFeature? directionalityFeature = productFeatures?.FirstOrDefault(pf => pf.FeatureID == "Directionality");
            // This is null when Directionality is missing or has no FocusEar45 value, and that
            // leads to the null result below.
            string? actualBass4StringId = directionalityFeature?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "FocusEar45")?.FeatureValueStringId;
            var allMarketingFeatures = GetAllMarketingFeatures();
            // The comparison uses the StringID of the marketing feature whose FeatureID is
            // "Bass3", taken from a copy of the global list.
            var focusEar3StringId = allMarketingFeatures?.FirstOrDefault(mf => mf.FeatureID == "Bass3")?.StringID;

            // Example: IDs "A" and "A" give true, "A" and "B" give false, and a missing ID on
            // either side gives null.
            if (actualBass4StringId != null && focusEar3StringId != null)
            {
                return focusEar3StringId == actualBass4StringId;
            }

            return null;
        }
        /// <summary>
        /// Verifies if the FeatureID is Bass6,Bass5, Bass4 and Bass3.
        /// </summary>
        private bool IsBassMarketingFeature(string? neededID)
        {
            // Matches FocusEar IDs, not Bass names. Null and any other string fall to false.
            return neededID switch
            {
                "FocusEar6" => true,
                "FocusEar5" => true,
                "FocusEar45" => true,
                "FocusEar3" => true,
                _ => false
            };
        }
        /// <summary>
        /// Checks whether a product with MaRIE configuration has the FocusEar5 (Bass5) value of Directionality.
        /// </summary>
        private bool HasBass5ForMaRIEConfiguration(Product product, SPDDataModels.ProductFeature? feature, string marketingNeededID)
        {
            // True only when all three hold: the needed ID is FocusEar5, the feature is
            // Directionality and the product has MaRIE configuration. In that case the value
            // searched for is FocusEar5Mie, not FocusEar5.
            if (marketingNeededID == "FocusEar5")
            {
                if (feature?.FeatureID == "Directionality" && DoesProductHaveMaRIEConfiguration(product))
                {
                     return feature.FeatureValues?.Any(prfv => prfv.FeatureValueId == "FocusEar5Mie") == true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks whether a product without MaRIE configuration has the FocusEar45 (Bass4) value of Directionality.
        /// </summary>
        private bool HasBass4ForNonMaRIEConfiguration(Product product, SPDDataModels.ProductFeature? feature, string marketingNeededID)
        {
            if (marketingNeededID == "FocusEar45")
            {
                // Mirrors the MaRIE check. Here the product must lack MaRIE configuration, and the
                // value searched for is FocusEar45 itself.
                if (feature?.FeatureID == "Directionality" && !DoesProductHaveMaRIEConfiguration(product))
                {
                    return feature.FeatureValues?.Any(prfv => prfv.FeatureValueId == "FocusEar45") == true;
                }
            }
            return false;
        }
        public List<MarketingFeature>? GetAllMarketingFeatures()
        {
            List<MarketingFeature>? features = null;
            // Returns null rather than an empty list when the globals are missing or hold no
            // features. ToList makes a new list, so callers can add or remove entries without
            // changing the cached list.
            if (_FuseGlobals is not null && _FuseGlobals.MarketingFeatures?.Count > 0)
            {
                // YES, WE NEED A COPY. WE DON'T WANT TO CHANGE VALUES OF CACHE.
                features = _FuseGlobals.MarketingFeatures.ToList();
            }
            return features;
        }
        public async Task PopulateLegacyMarketProducts()
        {
            // Runs only when there is no master list or it holds no legacy product. Once any
            // legacy product is present, later calls do nothing.
            if (_MasterProductList is null || !_MasterProductList.Any(p=>p.IsLegacy))
            {
                // Find previous commonAppData folder location
                string previousCommonAppData = _CommonAppData.Replace(_AssemblyInfo.Product, PreviousCommonAppDataUnit);

                // Create the Market
                Market? oldMarket = null;
                // Declared outside the try so the finally block can wipe them whether loading
                // succeeds or throws.
                byte[]? password = null;
                byte[]? salt = null;
                try
                {
                    password = await _SteganographyService.SteganographyDatabaseService.GetValueAsync(DatabaseSuffix.Password.ToDatabaseKey("Market"));
                    salt = await _SteganographyService.SteganographyDatabaseService.GetValueAsync(DatabaseSuffix.Salt.ToDatabaseKey("Market"));
                    // Password and salt are read under the "Market" key with their suffixes. They
                    // are passed together with the previous market files path, the previous data
                    // folder and the previous brand name.
                    oldMarket =
                        await MarketManager.CreateMarketProductList(PreviousSWMarketFilesPath,
                            previousCommonAppData,
                            PreviousBrandName, // choosen brand name
                            true, // This is set to true, because we want to get all production/dev brands
                            password, salt);

                }
                catch (Exception e)
                {
                    // Failures while reading the keys or building the market are logged and
                    // swallowed. oldMarket then stays null and nothing is merged.
                    CyveZoLogger.Instance.LogException(e);
                }
                finally
                {
                    if (password is not null)
                    {
                        // Zeroes the arrays in place so the secret bytes do not stay in memory
                        // after use.
                        password.AsSpan().Clear();
                    }
                    if (salt is not null)
                    {
                        salt.AsSpan().Clear();
                    }
                }

                // Check if market creation is success.
                bool doesOldContainProducts =
                    oldMarket?.Families is not null &&
                    oldMarket.Families.Any(f => f.Products.Any(p=>p.IsLegacy && (p.DisplayMode == ProductSelectionDisplayMode.VisibleNonActive || p.DisplayMode == ProductSelectionDisplayMode.NotVisibleActive)));
                // Families are merged only when the old market loaded and the check above found no
                // legacy product with display mode VisibleNonActive or NotVisibleActive.
                if (oldMarket?.Families is not null && doesOldContainProducts is false)
                {
                    _ProductFamilies.AddRange(oldMarket.Families);
                    // Flattens the products of every family into the master list. The family
                    // argument of the result selector is not used.
                    _MasterProductList.AddRange(oldMarket.Families.SelectMany(family => family.Products, (family, product) => product));
                }
                // Initialization covers every legacy product in the master list, including any
                // that were there before this merge.
                _MasterProductList.ForEach(p =>
                {
                    if (p.IsLegacy)
                    {
                        InitializeProductPropertiesBasedOnIdentifier(p);
                    }
                });
            }
        }

        public List<TBWCategory>? LoadTextBasedWizardSolutions(ISimpleProduct product)
        {
            // Stays null when the file does not exist or the product is null.
            List<TBWCategory>? productCategories = null;

            try
            {
                string? dataFilePath = DataFilesPath;
                ValidateXmlPath(dataFilePath);

                string productXmlFilePath = Path.Combine(dataFilePath!, TBWSolutionFile);

                if (File.Exists(productXmlFilePath))
                {
                    // Missing or malformed XML throws here and is rewrapped by the catch below.
                    XElement? tbwCategoriesElement = XElement.Load(productXmlFilePath);
                    if (tbwCategoriesElement is not null)
                    {
                        // The whole deserialized catalog is cached in _TBWCategories, whatever the
                        // product filter keeps.
                        _TBWCategories = tbwCategoriesElement.FromXElement<TBWCategories>();
                        if (product is not null)
                        {
                            // A category is kept only when both its lFF and lPP filters match the
                            // product's. The product must really be a Product: any other
                            // ISimpleProduct gives null from the cast, and the resulting exception
                            // is rewrapped below.
                            productCategories = _TBWCategories.Categories.Where(
                                cat =>
                                    FilterHelpers.FilterMatches(cat.lFF, (product as Product)!.lFF) &&
                                    FilterHelpers.FilterMatches(cat.lPP, (product as Product)!.lPP)).ToList();
                        }
                        // Called even when productCategories is null, for example when product is
                        // null.
                        InitializeTextBaseWizardSolutions(productCategories, product);
                    }
                }
            }
            catch (Exception e)
            {
                productCategories = null;
                // Any failure, including path validation, XML loading or filtering, is rethrown as
                // a Critical DFuseException with code 0 and the original as its inner exception. A
                // null result therefore never comes from an error.
                throw new DFuseException(
                    "Unable to Load LoadTextBasedWizardSolutions",
                    ExceptionSeverity.Critical,
                    0,
                    e);
            }

            return productCategories;
        }

        /// <summary>
        /// Creates a list of environments for a specified product.
        /// </summary>
        public List<DomainEnvironment>? LoadEnvironments(Product product, int currentMajorFWVersion = -1)
        {
            // Null only for a null product. Otherwise the result is a list, which may be empty.
            List<DomainEnvironment>? domainEnvironments = null;

            if (product is not null)
            {
                // Both values are cast to DeviceOptions flags. Below, an option counts only when
                // it is set in both.
                DeviceOptions optionsAvailable = (DeviceOptions)product.OptionsOnDevice;
                DeviceOptions avaliableOptions = (DeviceOptions)product.AvailableOptions;
                var hasCompLimitsModes = product.CanShowCompressionLimitModes();

                // `features` feeds the per-type extra selection, while `featuresFromSPD` feeds the
                // base filtered set of each environment.
                var features = GetAllFeatures(product); // those are all new features
                var featuresFromSPD = GetAllFeaturesFromSPD(product); // those features only from SPD
                bool isReComCnOptionAvailable = optionsAvailable.HasFlag(DeviceOptions.ReComCNDL_000) && avaliableOptions.HasFlag(DeviceOptions.ReComCNDL_000);
                bool isZingerOptionAvailable = optionsAvailable.HasFlag(DeviceOptions.Zinger) && avaliableOptions.HasFlag(DeviceOptions.Zinger);
                // Wireless products count as VC even without the VC flag. This affects
                // OnlyForPhone selection and the TSG-only check.
                bool hasVC = optionsAvailable.HasFlag(DeviceOptions.VC) || product.IsWireless; 
                // Without a preference service both values are false, which hides the Lecture
                // environment and environment 13.
                bool useLectureEnvironemnt = _PreferenceService?.GetValue<bool>("UseLectureEnvironment") ?? false;
                bool useDemoEnvironemnt = _PreferenceService?.GetValue<bool>("UseDemoEnvironment") ?? false;
                // Example: a product that supports TSG, is not wireless and has no VC flag gives
                // true, so TSG.Steering is trimmed in every environment.
                bool useTSGOnlyEnvironment = product.IsTSGSupported && !product.IsWireless && !hasVC;
                bool beastModeSupported = BeastModeEnvironmentSupported(product);


                domainEnvironments = new();
                foreach (DomainEnvironment env in _FuseGlobals.Environments)
                {
                    // Zinger and ReCom need ReComCNDL_000 in both flag sets. Calling needs the
                    // Zinger flag in both.
                    if ( ((env.Type == EnvironmentType.Zinger || env.Type == EnvironmentType.ReCom) && !isReComCnOptionAvailable) || 
                         (env.Type == EnvironmentType.Calling && !isZingerOptionAvailable))
                    {
                        continue;
                    }

                    // Environments 15 and 2 exclude each other. An AlgoPackage above Zolo keeps 15
                    // and drops 2; otherwise 2 stays and 15 is dropped.
                    if (env.EnvironmentID == 15 && !beastModeSupported)
                    {
                        continue;
                    }

                    if (env.EnvironmentID == 2 && beastModeSupported)
                    {
                        continue;
                    }

                    try
                    {
                        // Matches on the name's OriginalString. If reading the name throws, a
                        // warning is logged and neither this check nor the ID 13 check removes the
                        // environment.
                        if (env.EnvironmentName is not null && env.EnvironmentName.OriginalString == "Lecture" && !useLectureEnvironemnt)
                        {
                            continue;
                        }
                        else if (env.EnvironmentID == 13 && !useDemoEnvironemnt)
                        {
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        CyveZoLogger.Instance.Log($"Soemthing wrong with env.EnvironmentName: {ex}", Category.Warn);
                    }

                    // Deactivate environment if there is no content
                    if (env.EnvironmentID == 14)
                        continue;

                    // Music is dropped for any package above None, so the Music case below only
                    // does work for products without a package.
                    if (env.Type == EnvironmentType.Music && product.AlgoPackage > AlgoPackageType.None)
                        continue;

                    // MixIn is kept only when the product supports a streamer but does not support
                    // mix-in streaming.
                    if (env.Type == EnvironmentType.MixIn && (!product.IsStreamerSupported || product.IsMixInStreamingSupported))
                        continue;

                    // Features are assigned on the clone, not on the shared entry in
                    // _FuseGlobals.Environments.
                    DomainEnvironment tempEnv = Utils.Clone(env) as DomainEnvironment;
                    // The base set is the SPD features whose lFF and lPP filters match the product
                    // and whose lEV filter matches the environment filter.
                    var filterEnvFeatures = featuresFromSPD.Where(fe => FilterHelpers.FilterMatches(fe.lFF, product.lFF) && FilterHelpers.FilterMatches(fe.lPP, product.lPP) && FilterHelpers.FilterMatches(fe.lEV, env.EnvionmentFilter)).ToList();
                    tempEnv.Features = LoadFeaturesForEnvironment(filterEnvFeatures, product, env.EnvionmentFilter);

                    List<SPDDataModels.ProductFeature> extraFeaturesFromSPD = new ();

                    // Extra features come from `features` by FeatureRestriction. Environment types
                    // not listed keep the empty list and get only the base set.
                    switch (env.Type)
                    {
                        case EnvironmentType.Normal:
                        case EnvironmentType.BassBoost:
                        case EnvironmentType.TSGOnly:
                            // With an algo package, OnlyForTSG features are removed from the base
                            // set and it is loaded again, replacing the first load.
                            if (product.AlgoPackage > AlgoPackageType.None)
                            {
                                filterEnvFeatures = filterEnvFeatures.Where(fe => fe.FeatureRestriction!=FeatureRestrictionType.OnlyForTSG).ToList();
                                tempEnv.Features = LoadFeaturesForEnvironment(filterEnvFeatures, product, env.EnvionmentFilter);

                                // All features from main SPD
                                extraFeaturesFromSPD =
                                    features.Where(fe =>
                                            fe.FeatureRestriction != FeatureRestrictionType.OnlyForTV && // These should be available only for tv env
                                            fe.FeatureRestriction != FeatureRestrictionType.OnlyForLast &&
                                            fe.FeatureRestriction != FeatureRestrictionType.OnlyForTSG &&
                                            fe.FeatureRestriction != FeatureRestrictionType.OnlyForLecture && // Feature appears only in lecture environment
                                            fe.FeatureRestriction != FeatureRestrictionType.OnlyForDemo). // Feature appears only in demo environment
                                            ToList();
                            }
                            else
                            {
                                // Without a package the exclusions differ: OnlyForTV and
                                // OnlyForLast pass here, while MIC, Streaming and DualModeTelecoil
                                // restrictions are excluded.
                                extraFeaturesFromSPD =
                                    features.Where(fe =>
                                        fe.FeatureRestriction != FeatureRestrictionType.OnlyForTSG &&
                                        fe.FeatureRestriction != FeatureRestrictionType.OnlyForDemo &&
                                        fe.FeatureRestriction != FeatureRestrictionType.OnlyForMIC &&
                                        fe.FeatureRestriction != FeatureRestrictionType.OnlyForStreaming &&
                                        fe.FeatureRestriction != FeatureRestrictionType.DualModeTelecoil &&
                                        fe.FeatureRestriction != FeatureRestrictionType.OnlyForLecture).
                                        ToList();
                            }
                            break;
                        case EnvironmentType.MixIn:
                            if (product.AlgoPackage > AlgoPackageType.None)
                            {
                                if (!product.IsStreamerSupported)
                                {
                                    // `&&` binds tighter than `||`, so OnlyForVC features pass on
                                    // their own, while OnlyForPhone features also need hasVC.
                                    extraFeaturesFromSPD = features.Where(fe =>
                                      fe.FeatureRestriction != FeatureRestrictionType.OnlyForTV &&
                                      fe.FeatureRestriction != FeatureRestrictionType.OnlyForLast &&
                                      (hasVC && fe.FeatureRestriction == FeatureRestrictionType.OnlyForPhone || // This is mix in logic for non wireless VC devices
                                       fe.FeatureRestriction == FeatureRestrictionType.OnlyForVC)
                                       ).ToList(); // Those features should appear.
                                }
                            }
                            else
                            {
                                // This is an inclusive list. Only TSG, TV, Last and VC
                                // restrictions are selected, plus Phone when hasVC is true.
                                extraFeaturesFromSPD = features.Where(fe =>
                                    fe.FeatureRestriction == FeatureRestrictionType.OnlyForTSG ||
                                    fe.FeatureRestriction == FeatureRestrictionType.OnlyForTV ||
                                    (hasVC && fe.FeatureRestriction == FeatureRestrictionType.OnlyForPhone) ||
                                    fe.FeatureRestriction == FeatureRestrictionType.OnlyForLast ||
                                    fe.FeatureRestriction == FeatureRestrictionType.OnlyForVC
                                    ).ToList();
                            }
                            break;
                        case EnvironmentType.Zinger:
                        case EnvironmentType.ReCom:
                        case EnvironmentType.Calling:
                            // Zinger, ReCom and Calling get extras only without an algo package.
                            // Those extras exclude TSG, Demo, Lecture and MixIn restrictions.
                            if (product.AlgoPackage == AlgoPackageType.None)
                            {
                                extraFeaturesFromSPD = features.Where(fe =>
                                    fe.FeatureRestriction != FeatureRestrictionType.OnlyForTSG && 
                                    fe.FeatureRestriction != FeatureRestrictionType.OnlyForDemo && 
                                    fe.FeatureRestriction != FeatureRestrictionType.OnlyForLecture &&
                                    fe.FeatureRestriction != FeatureRestrictionType.OnlyForMixIn).ToList();
                            }
                            break;
                        case EnvironmentType.Music:
                            // Music extras use an inclusive set and apply only when there is no
                            // package.
                            if (product.AlgoPackage == AlgoPackageType.None)
                            {
                                extraFeaturesFromSPD = features.Where(fe =>
                                    fe.FeatureRestriction == FeatureRestrictionType.OnlyForLecture ||
                                    fe.FeatureRestriction == FeatureRestrictionType.OnlyForDemo ||
                                    fe.FeatureRestriction == FeatureRestrictionType.OnlyForTV ||
                                    (hasVC && fe.FeatureRestriction == FeatureRestrictionType.OnlyForPhone) ||
                                    fe.FeatureRestriction == FeatureRestrictionType.OnlyForLast ||
                                    fe.FeatureRestriction == FeatureRestrictionType.OnlyForVC
                                    ).ToList();
                            }
                            break;
                    }

                    // Extras go through the same environment filter before they are appended to
                    // the base features.
                    var extraFeatures = LoadFeaturesForEnvironment(extraFeaturesFromSPD, product, env.EnvionmentFilter);
                    if (extraFeatures is not null)
                    {
                        tempEnv.Features.AddRange(extraFeatures);
                    }

                    // FW 44.10.3 not available with TSGOnly
                    if (useTSGOnlyEnvironment)
                    {
                        // Runs after the extras are added, so a TSG.Steering feature from either
                        // source is trimmed.
                        RemoveNotSupportedTSGSteeringValues(tempEnv.Features);
                    }

                    // The environment is added before version filtering. The list filtered below
                    // is the same Features list held by the added environment.
                    domainEnvironments.Add(tempEnv);

                    // The default of -1 means no firmware version filter.
                    if (currentMajorFWVersion != -1)
                    {
                        FilterFeatureByMajorVersion(tempEnv.Features, currentMajorFWVersion);
                    }
                }
            }

            return domainEnvironments;
        }

        private bool BeastModeEnvironmentSupported(Product product)
        {
            // Relies on the order of the AlgoPackage enum values. Any package above Zolo supports
            // the environment.
            return product.AlgoPackage > AlgoPackageType.Zolo;
        }

        public List<string>? GetComfortFeatureIds()
        {
            // Collects each FeatureId.Value into a new list. The result is never null here and is
            // empty when the globals hold no IDs.
            List<string> stringIds = new List<string>();

            foreach (FeatureId featureId in _FuseGlobals.ComfortFeatureIds)
            {
                stringIds.Add(featureId.Value);
            }

            return stringIds;
        }

        public List<string>? GetSpeechFeatureIds()
        {
            // Same copy as for comfort IDs, taken from the speech ID set.
            List<string> stringIds = new List<string>();

            foreach (FeatureId featureId in _FuseGlobals.SpeechFeatureIds)
            {
                stringIds.Add(featureId.Value);
            }

            return stringIds;
        }

        private void RemoveNotSupportedTSGSteeringValues(List<Feature> features)
        {
            // FW 44.10.3 these values are not available in TSGOnly env
            var feature = features?.FirstOrDefault(x => x.FeatureID == "TSG.Steering");
            if (feature is not null)
            {
                // Environmental is captured before any removal so it can become the current value
                // and the default value afterwards.
                FeatureValue defVal = feature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "Environmental");
                // Each listed ID removes at most its first matching value.
                foreach (string valueId in _NOVC_NOT_SUPPORTED_FEATURE_VALUES)
                {
                    var featureToRemove = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == valueId);
                    if (featureToRemove is not null)
                    {
                        feature.FeatureValues.Remove(featureToRemove);
                    }
                }
                // When Environmental is absent, the current and default values are left unchanged,
                // even if one of them was among the removed values.
                if (defVal is not null)
                {
                    feature.FeatureValue = defVal;
                    feature.DefaultFeatureValue = defVal;
                }
            }
        }
    }
}
