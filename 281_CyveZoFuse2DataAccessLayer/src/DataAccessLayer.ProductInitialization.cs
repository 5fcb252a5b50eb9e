/*
 * Reads SPD XML files for each algorithm package and uses them to fill in product filter values,
 * accessories and properties, to build a product's feature list, and to trim and localize
 * text-based wizard categories. Loading starts from `_SpdDataListCurrent`: properties files go to
 * `LoadPricePointIndependentProductProperties`, and the other files are deserialized by
 * `LoadSpdFileInfo` and applied to matching products through
 * `InitializeProductFiltersAndProperties`. Most selections rest on `FilterHelpers.FilterMatches`
 * comparing an item's form factor (`lFF`) and price point (`lPP`) filters with the product's.
 * Feature lists come from the product's own SPD or from `_FuseGlobals` and pass through
 * `LoadProductFeaturesForProduct`.
 */
using DRANOZA.Fitting.Preferences;
using DRANOZA.Steganography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyveZo.Fuse2.DataAccessLayer.DataModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.MultiMedia;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Encryption;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using RSShared = CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.DataAccessLayer
{
    public partial class DataAccessLayer : IDataAccessLayer
    {
        #region Product feature/property operation

        /// <summary>
        /// Update Product filter and properties
        /// </summary>
        /// <param name="algoPackageName">The algo package whose products are updated with SPD information</param>
        /// <param name="data">The SPD data</param>
        private void InitializeProductFiltersAndProperties(string algoPackageName, CyveZo.Fuse2.DataAccessLayer.SPDDataModels.SPDData data)
        {
            // An empty package name or null SPD data makes the whole method do nothing, with no
            // exception.
            if (!string.IsNullOrEmpty(algoPackageName) && data != null)
            {
                // The product list for the package abbreviation may be null, so it is checked
                // before looping.
                List<Product> products = GetProductsList(algoPackageName);
                if (products != null)
                {
                    foreach (var product in products)
                    {
                        // A product is reprocessed only if either filter value is still zero; one
                        // with both nonzero keeps everything set by an earlier pass.
                        if (product.lPP == 0L || product.lFF == 0L)
                        {
                            // The form factor is matched by exact name against `FormFactorFull`;
                            // with no match the product is left untouched, properties included.
                            CyveZo.Fuse2.DataAccessLayer.SPDDataModels.SPDFormFactor ff = data.FormFactors.FirstOrDefault(ff => ff.Name == product.FormFactorFull);
                            if (ff != null)
                            {
                                // The filter string is parsed as a `BigInteger`, so it is not
                                // limited to 64 bits; a failed parse leaves `calculatedFF` at
                                // zero, so the product stays eligible for a later pass.
                                BigInteger.TryParse(ff.FormFactorFilterString, out BigInteger calculatedFF);
                                product.lFF = calculatedFF;

                                // With no matching price point, `lPP` keeps its old value and no
                                // accessories are added, but the property loops below still run.
                                var pricePoint = data.PricePoints.FirstOrDefault(pp => pp.PricePoint == product.PricePoint);
                                if (pricePoint != null)
                                {
                                    product.lPP = pricePoint.FilterValue;
                                    // Set SupportedAccessories in Product
                                    if (pricePoint.SupportedAccessories != null)
                                    {
                                        // The accessory list is created only when missing;
                                        // otherwise the new accessories are appended to the
                                        // existing ones.
                                        if (product.SupportedAccessories == null)
                                            product.SupportedAccessories = new List<FuseAccessory>();

                                        foreach (var accessory in pricePoint.SupportedAccessories)
                                        {
                                            FuseAccessory acc = new FuseAccessory(accessory.AccessoryType);
                                            // `ff` is never null here, so an accessory is marked
                                            // invalid whenever the form factor is not wireless or
                                            // the SPD says it is unsupported. For example, a
                                            // supported accessory on a non-wireless form factor is
                                            // still invalid.
                                            if ((ff != null && !ff.IsWireless) || !accessory.IsSupported)
                                            {
                                                acc.MarkAsInvalid();
                                            }
                                            // `IsSupported` is copied from the SPD whether or not
                                            // the accessory was marked invalid.
                                            acc.IsSupported = accessory.IsSupported;
                                            product.SupportedAccessories.Add(acc);
                                        }
                                    }
                                }
                                // Set product support for booleans.
                                foreach (var pf in data.ProductFeatures.ProductSupportedProperties)
                                {
                                    // Only a boolean default that is true and whose form factor
                                    // and price point filters both match the product counts; the
                                    // first such default is used.
                                    DefaultValue value = pf.DefaultValues.FirstOrDefault(defv => defv.IsBooleanTypeAndTrue() && FilterHelpers.FilterMatches(defv.lFF, product.lFF) && FilterHelpers.FilterMatches(defv.lPP, product.lPP));
                                    // No matching default means false. The bool goes to the
                                    // `SetProductProperty` overload that takes a bool.
                                    bool isSupported = value != null ? Boolean.Parse(value.Value) : false;
                                    SetProductProperty(product, pf.Property, isSupported);
                                }
                                // Set type provided properties to false if there is no value.
                                foreach (var pp in data.ProductFeatures.ProductProperties)
                                {
                                    // The first default whose filters both match is used; with
                                    // none, null is passed, and the string overload ignores null,
                                    // so the property keeps its current value.
                                    DefaultValue value = pp.DefaultValues.FirstOrDefault(defv => FilterHelpers.FilterMatches(defv.lFF, product.lFF) && FilterHelpers.FilterMatches(defv.lPP, product.lPP));
                                    SetProductProperty(product, pp.Property, value?.Value);
                                }
                                foreach (var ph in data.ProductFeatures.ProductHandleProperties)
                                {
                                    // The null-conditional operators skip a null entry or a null
                                    // default list; a handle property is only set when a matching
                                    // default exists.
                                    DefaultValue value = ph?.DefaultValues?.FirstOrDefault(defv => FilterHelpers.FilterMatches(defv.lFF, product.lFF) && FilterHelpers.FilterMatches(defv.lPP, product.lPP));
                                    if (value != null)
                                    {
                                        // The matched string value is applied to the product under
                                        // that handle's ID.
                                        SetProductHandleProperty(product, ph.HandleID, value.Value);
                                    }
                                }
                            }
                        }                        
                    }
                }

            }

        }

        /// <summary>
        /// Only `ProductPropertyId.FrequencySet` is handled; other ids, a null product or a null
        /// value change nothing. If the string is not a `FrequencySet` name, `TryParse` yields the
        /// enum's default, and that default is still assigned.
        /// </summary>
        private void SetProductProperty(Product product, ProductPropertyId supportedProperty, string value)
        {
            if (product != null && value != null)
            {
                switch (supportedProperty)
                {
                    case ProductPropertyId.FrequencySet:
                        Enum.TryParse<FrequencySet>(value, out FrequencySet freqEnumValue);
                        product.FrequencySet = freqEnumValue;
                        break;
                }
            }
        }

        /// <summary>
        /// Get Product Feature list for Product properies that are pricepoint independent 
        /// </summary>
        /// <returns>Product Properties Features pertaining to Product</returns>
        private List<SPDDataModels.ProductFeature> GetAllFeaturesFromSPD(Product product)
        {
            // Null is returned for a null product or a missing SPD file, unlike an empty list,
            // which means an SPD was found but gave no features.
            List<SPDDataModels.ProductFeature> resultFeatures = null;

            if (product != null)
            {
                // NOTE: Wireless and Binaural Product should get all features from SPD, and then decide which features should be sent to the device
                var algoPackage = AlgorithmPlatformHelper.AlgoPackageAbbreviationToEnum(product.AlgoPackageName);
                // The SPD is chosen from the package enum's name plus the product's full form
                // factor and price point.
                var data = LoadCurrentSPDFile(algoPackage.ToString(), product.FormFactorFull, product.PricePoint);

                // return null if SPD file was not found so err msgs get logged when not product support
                if (data == null)
                {
                    return resultFeatures;
                }

                resultFeatures = new List<SPDDataModels.ProductFeature>();

                // A loaded SPD without program features produces an empty, non-null list.
                if (data.ProgramFeatures != null)
                {
                    // Directional and audiological features are always added; the later groups
                    // depend on product support flags and on the group being present.
                    resultFeatures.AddRange(this.LoadProductFeaturesForProduct(data.ProgramFeatures.DirectionalFeatures, product));

                    resultFeatures.AddRange(this.LoadProductFeaturesForProduct(data.ProgramFeatures.AudiologicalFeatures, product));

                    if (product.IsTSGSupported && data.ProgramFeatures.TinnitusFeatures != null)
                    {
                        resultFeatures.AddRange(this.LoadProductFeaturesForProduct(data.ProgramFeatures.TinnitusFeatures, product));
                    }

                    if (product.IsE2ESupported && data.ProgramFeatures.SynchronizationFeatures != null)
                    {
                        resultFeatures.AddRange(this.LoadProductFeaturesForProduct(data.ProgramFeatures.SynchronizationFeatures, product));
                    }

                    if (product.IsEVFTSupported && data.ProgramFeatures.EVFTFeatures != null)
                    {
                        resultFeatures.AddRange(this.LoadProductFeaturesForProduct(data.ProgramFeatures.EVFTFeatures.ToList<SPDDataModels.ProductFeature>(), product));
                    }

                    // H, J, K Legacy and Slider BTEs, and K3 SP BTE (Dooku3) support CompressionLimitModes
                    // When Legacy products eventually support compression mode, SPD should not have 'Not Applicable' filter then.
                    if (product.CanShowCompressionLimitModes() || product.IsDooku3SPBTEDevice())
                    {
                        // all forms here use actual val from SPD that is applied to device
                        resultFeatures.AddRange(this.LoadProductFeaturesForProduct(data.ProgramFeatures.JALLERIXFeatures, product));
                    }
                    else
                    {
                        // Products that cannot show compression limit modes get only the JALLERIX
                        // features whose restriction is not `NotApplicable`.
                        var jallerixFeaturesFilter = data.ProgramFeatures.JALLERIXFeatures.Where(f => f.FeatureRestriction != FeatureRestrictionType.NotApplicable);

                        if (jallerixFeaturesFilter != null)
                        {
                            resultFeatures.AddRange(this.LoadProductFeaturesForProduct(jallerixFeaturesFilter.ToList(), product));
                        }
                    }

                    // E, F, G, H, I, J, K, K-1, and SP BTEs, K3 SP BTE have balance controls based on the DeviceOptions. 
                    // Therefore we need to check the available options along with the device options.
                    if (data.ProgramFeatures.BalanceFeatures != null)
                    {
                        // For a nonzero algorithm package, only the non-booth balance features are
                        // added, and the device option flags are not consulted.
                        if (product.AlgoPackage > 0)
                        {
                            var levelBalanceSPDValues = data.ProgramFeatures.BalanceFeatures.Where(f => f.FeatureRestriction != FeatureRestrictionType.BoothRight
                                                                                                     && f.FeatureRestriction != FeatureRestrictionType.BoothLeft).ToList();

                            resultFeatures.AddRange(this.LoadProductFeaturesForProduct(levelBalanceSPDValues, product));
                        }
                        else
                        {
                            // The product's option values are cast to `DeviceOptions` flags so
                            // each balance kind can be tested.
                            DeviceOptions deviceOnDevice = (DeviceOptions)product.OptionsOnDevice;
                            DeviceOptions deviceAvailable = (DeviceOptions)product.AvailableOptions;

                            // A balance kind counts only when its flag is set both on the device
                            // and in the available options. For example, `LevelBalance` on the
                            // device but only `SoundBalance` available leaves both false.
                            bool hasLevelBalance = deviceOnDevice.HasFlag(DeviceOptions.LevelBalance) && deviceAvailable.HasFlag(DeviceOptions.LevelBalance);
                            bool hasSoundBalance = deviceOnDevice.HasFlag(DeviceOptions.SoundBalance) && deviceAvailable.HasFlag(DeviceOptions.SoundBalance);
                            // The non-short-circuit `|` on two bools gives the same result as
                            // `||`.
                            if (hasLevelBalance | hasSoundBalance)
                            {
                                // Either balance kind brings in the `BoothRight`/`BoothLeft`
                                // restricted features.
                                var soundBalanceSPDValues = data.ProgramFeatures.BalanceFeatures.Where(f => f.FeatureRestriction == FeatureRestrictionType.BoothRight
                                                                                                         || f.FeatureRestriction == FeatureRestrictionType.BoothLeft).ToList();

                                resultFeatures.AddRange(this.LoadProductFeaturesForProduct(soundBalanceSPDValues, product));
                            }
                            // Wireless products also get the non-booth balance features, so a
                            // wireless product with balance options receives both sets.
                            if (product.IsWireless)
                            {
                                // LevelBalance and SoundBalance show for wireless products
                                var levelBalanceSPDValues = data.ProgramFeatures.BalanceFeatures.Where(f => f.FeatureRestriction != FeatureRestrictionType.BoothRight
                                                                                                         && f.FeatureRestriction != FeatureRestrictionType.BoothLeft).ToList();

                                resultFeatures.AddRange(this.LoadProductFeaturesForProduct(levelBalanceSPDValues, product));
                            }
                        }
                    }
                }
            }
            // Each group is filtered for the product by `LoadProductFeaturesForProduct` before
            // being appended, in the order shown.
            return resultFeatures;
        }

        /// <summary>
        /// Get Algo Feature List as per the Filter
        /// </summary>
        /// <param name="product">Current Connected Product</param>
        /// <returns></returns>
        private List<SPDDataModels.ProductFeature> GetAllFeatures(Product product)
        {
            // Null only for a null product; otherwise at least an empty list is returned.
            List<SPDDataModels.ProductFeature> resultFeatures = null;
            if (product != null)
            {
                var deviceOnDevice = (DeviceOptions)product.OptionsOnDevice;
                var deviceAvailable = (DeviceOptions)product.AvailableOptions;

                bool hasLevelBalance = deviceOnDevice.HasFlag(DeviceOptions.LevelBalance) && deviceAvailable.HasFlag(DeviceOptions.LevelBalance);
                bool hasSoundBalance = deviceOnDevice.HasFlag(DeviceOptions.SoundBalance) && deviceAvailable.HasFlag(DeviceOptions.SoundBalance);

                resultFeatures = new List<SPDDataModels.ProductFeature>();
                if (product.IsTSGSupported)
                {
                    // Tinnitus features from the global data are added only for TSG-supporting
                    // products that are legacy or use the Genie package.
                    if (product.IsLegacy || product.AlgoPackage == CyveZo.XPlatform.BleIdentifier.AlgoPackage.Genie)
                    {
                        resultFeatures.AddRange(this.LoadProductFeaturesForProduct(_FuseGlobals.ProgramFeatures.TinnitusFeatures, product));
                    }
                }
                // Get Satisfy Features
                if (product.IsSatisfySupported)
                {
                    // Satisfy features come from the global product features rather than from the
                    // product's own SPD.
                    List<SPDDataModels.ProductFeature> resultSatisfyFeatures = LoadProductFeaturesForProduct(_FuseGlobals.ProductFeatures.SatisfyFeatures, product);
                    if (resultSatisfyFeatures != null)
                    {
                        // `ShouldRemoveSatisfySync` decides per product whether the sync feature
                        // is dropped before the list is merged.
                        if (this.ShouldRemoveSatisfySync(product))
                        {
                            // If no feature has this ID, `FirstOrDefault` yields null and
                            // `List.Remove(null)` returns false with no change.
                            resultSatisfyFeatures.Remove(resultSatisfyFeatures.FirstOrDefault(f => f.FeatureID == "Satisfy.SyncEnabled"));
                        }
                        resultFeatures.AddRange(resultSatisfyFeatures);
                    }
                }
            }
            return resultFeatures;
        }
        #endregion

        #region Wizard related code

        /// <summary>
        /// Turns each textual offset of a solution into a `CLTSoundLevelOffset` curve; a null
        /// solution or an empty offset list adds nothing.
        /// </summary>
        private void InitializeSolutionOffsets(TBWSolution solution)
        {
            if (solution != null && solution.Offsets != null && solution.Offsets.Count > 0)
            {
                foreach (var offset in solution.Offsets)
                {
                    InputLevel level = InputLevel.None;

                    // The decibel level is mapped to an input level; a value not listed stays
                    // `InputLevel.None`.
                    switch (offset.SoundLevel)
                    {
                        case InputLevelDecibels.DB50:
                            level = InputLevel.Quiet;
                            break;
                        case InputLevelDecibels.Moderate:
                        case InputLevelDecibels.ModerateHearingImpaired:
                            level = InputLevel.Medium;
                            break;
                        case InputLevelDecibels.Background:
                        case InputLevelDecibels.DB80:
                            level = InputLevel.Background;
                            break;
                    }

                    DomainCurve customCurve = new DomainCurve(CurveType.CLTSoundLevelOffset, level);
                    // The point list is cleared so the curve holds only the points parsed below.
                    customCurve.CurvePoints.Clear();

                    // The text is a run of groups like "( 500 -3)( 1000 2)". Splitting on ')'
                    // gives "( 500 -3", "( 1000 2" and an empty tail, and the loop bound of `Count
                    // - 1` skips that tail, which yields the points (500, -3) and (1000, 2).
                    var values = offset.Value.Split(')').ToList();
                    for (int i = 0; i < values.Count - 1; i++)
                    {
                        // Each group's text is assumed to start with exactly "( ", so the
                        // frequency begins at index 2.
                        var x = values[i].Substring(2); // remove '(' and space after '(' 

                        //  <Frequency, Gain/Attenuation in dB of ear gain>
                        short frequency          = Int16.Parse(x.Split(' ')[0].Trim(), CultureInfo.InvariantCulture);
                        // Invariant culture keeps the decimal point independent of the machine
                        // locale; malformed text throws here and is not caught in this method.
                        double gainOrAttneuation = double.Parse(x.Split(' ')[1].Trim(), CultureInfo.InvariantCulture);

                        DomainPoint dp = new DomainPoint(frequency, gainOrAttneuation);
                        customCurve.CurvePoints.Add(dp);
                    }                    
                    // Each parsed curve is appended to the solution's existing `CurveOffsets`.
                    solution.CurveOffsets.Add(customCurve);
                }               
            }
        }

        /// <summary>
        /// The product must actually be a `Product`, since it is cast with `as` and its filters are
        /// read without a null check. The category objects are changed in place: names are
        /// localized and the problem and solution lists are replaced by their filtered versions.
        /// </summary>
        private void InitializeTextBaseWizardSolutions(List<TBWCategory> categories, ISimpleProduct product)
        {
            foreach (var cat in categories)
            {
                cat.CategoryName = _StrServiceManager.GetString(cat.StringID);

                // Problems whose form factor or price point filter does not match the product are
                // dropped from the category for good.
                List<TBWProblem> problems = cat.Problems.Where(prob => FilterHelpers.FilterMatches(prob.lFF, (product as Product).lFF)
                                                                    && FilterHelpers.FilterMatches(prob.lPP, (product as Product).lPP)).ToList();
                foreach (var prob in problems)
                {
                    prob.ProblemName = _StrServiceManager.GetString(prob.StringID);

                    // Solutions are filtered in the same way, and only the kept ones get a name
                    // and parsed curve offsets.
                    List<TBWSolution> solutions = prob.Solutions.Where(sol => FilterHelpers.FilterMatches(sol.lFF, (product as Product).lFF)
                                                                           && FilterHelpers.FilterMatches(sol.lPP, (product as Product).lPP)).ToList();
                    foreach (var sol in solutions)
                    {
                        sol.SolutionName = _StrServiceManager.GetString(sol.StringID);
                        InitializeSolutionOffsets(sol);
                    }
                    prob.Solutions = solutions;
                }
                cat.Problems = problems;
            }
        }

        #endregion

        #region Load SW Product Info.
        /// <summary>
        /// Load current SW Product with their properties. Note: It is assumed that it is called after pre load configuration.
        /// </summary>
        private void LoadCurrentSWProductsProperties()
        {
            // Each key is an algorithm name that maps to all the SPD file paths found for it.
            foreach (string algoName in _SpdDataListCurrent.Keys)
            {
                List<string> spdFiles = _SpdDataListCurrent[algoName];
                // A single algo may be from multiple directory.
                List<string> propertiesSpdFiles = spdFiles.Where(s => s.ToUpperInvariant().Contains(SPDProperties.ToUpperInvariant())).ToList(); 
                // A path counts as a properties file if it contains `SPDProperties`, ignoring
                // case; every other path is treated as a product SPD.
                List<string> productsSpdFiles  = spdFiles.Where(s => !s.ToUpperInvariant().Contains(SPDProperties.ToUpperInvariant())).ToList();
                // For each algorithm, properties files are processed before that algorithm's
                // product files.
                if (propertiesSpdFiles != null && propertiesSpdFiles.Count > 0)
                {
                    // Load property independent of the product that may have on product feature on a later stage.
                    foreach (string propertySpdFile in propertiesSpdFiles)
                        LoadPricePointIndependentProductProperties(algoName, propertySpdFile);
                }
                foreach (string spdFile in productsSpdFiles)
                    InitializeProductProperties(algoName, spdFile);
            }
        }
        
        private void InitializeProductProperties(string algoName, string algoSpdFilePath)
        {
            // The algorithm name must be an exact `AlgoPackage` enum name, or `Enum.Parse` throws.
            // It is then turned into the abbreviation used to look up products.
            CyveZo.XPlatform.BleIdentifier.AlgoPackage algoPackage = (CyveZo.XPlatform.BleIdentifier.AlgoPackage)Enum.Parse(typeof(CyveZo.XPlatform.BleIdentifier.AlgoPackage), algoName);
            string algoPackageName = AlgorithmPlatformHelper.AlgoPackageEnumToAbbreviation(algoPackage);
            CyveZo.Fuse2.DataAccessLayer.SPDDataModels.SPDData data = this.LoadSpdFileInfo(algoSpdFilePath);
            // Product updates run only when the SPD has supported properties; the other property
            // lists are iterated later without their own null checks.
            if (data != null && data.ProductFeatures != null && data.ProductFeatures.ProductSupportedProperties != null)
            {
                // As there will be linked product we need to search in all the linked product list.
                InitializeProductFiltersAndProperties(algoPackageName, data);
            }
        }

        /// <summary>
        /// Returns null for an empty path or a missing file. Any load or deserialization failure is
        /// rethrown as a critical `DFuseException` that keeps the original as its inner exception.
        /// </summary>
        private CyveZo.Fuse2.DataAccessLayer.SPDDataModels.SPDData LoadSpdFileInfo(string spdFilePath)
        {
            CyveZo.Fuse2.DataAccessLayer.SPDDataModels.SPDData spdData = null;

            if (!string.IsNullOrEmpty(spdFilePath) && File.Exists(spdFilePath))
            {
                XElement xml = null;
                try
                {
                        CyveZoLogger.Instance.Log("Loading SPD File: " + spdFilePath, LogCategory);
                        xml = XElement.Load(spdFilePath);

                        if (xml != null)
                        {
                            // When the SPD names standard files, the global file becomes the base.
                            // The brand file's overrides and then the SPD's own overrides are
                            // applied onto it, and the merged tree is deserialized instead of the
                            // SPD alone.
                            XElement stdFiles = xml.XPathSelectElement(XML_SPD_STANDARD_FILES_NODE);
                            if (stdFiles != null)
                            {
                                CyveZoLogger.Instance.Log("...StandardPE File found", LogCategory);

                                string globalFileName = CyveZo.Fuse2.DataAccessLayer.SPDDataModels.SPDStandardProduct.GetStandardGlobalFileName(stdFiles);
                                string brandFileName = CyveZo.Fuse2.DataAccessLayer.SPDDataModels.SPDStandardProduct.GetStandardBrandFileName(stdFiles);
                                CyveZoLogger.Instance.Log("......Global File Requested: " + globalFileName, LogCategory);
                                CyveZoLogger.Instance.Log("......Brand File Requested: " + brandFileName, LogCategory);

                                // Load phoenix global information.

                                string globalDataFile = Path.Combine(GlobalDataFilesPath, globalFileName);
                                // The global file is resolved under `GlobalDataFilesPath`, while
                                // the brand file is resolved under `SPDsPath`.
                                string brandDataFile = Path.Combine(SPDsPath, brandFileName);
                                
                                XElement globalRootElement = XElement.Load(globalDataFile);
                                XElement brandRootElement  = XElement.Load(brandDataFile);

                                ProcessXMLReplacementOverrides(globalRootElement, brandRootElement);
                                // The SPD's overrides are applied after the brand's, onto the same
                                // global root.
                                ProcessXMLReplacementOverrides(globalRootElement, xml);

                                // From here `xml` points to the merged global tree, so that tree
                                // is what gets deserialized and later cleared.
                                xml = globalRootElement;

                                CyveZoLogger.Instance.Log("...StandardPE Files Combined", LogCategory);
                            }

                            spdData = xml.FromXElement<CyveZo.Fuse2.DataAccessLayer.SPDDataModels.SPDData>();
                            CyveZoLogger.Instance.Log("SPD Deserialized Successfully.", LogCategory);
                        }                    
                }
                catch (Exception ex)
                {
                    // Missing standard files, XML errors and deserialization errors all end up
                    // here.
                    throw new DFuseException("Unable to LoadCurrentSPDFile", ExceptionSeverity.Critical, 0, ex);
                }
                finally
                {
                    // Getting rid of stuff we no longer need
                    ClearXElementData(xml);

                }
            }
            // Null unless the file existed and deserialized successfully.
            return spdData;
        }
        #endregion
    }
}
