/*
 * Loads product and marketing-feature data from SPD XML files into the shared master product list.
 * It also adds and strips features and feature values to match a device's major firmware version,
 * and keeps a JSON-persisted list of fitted model names for products shown on Connect Plus.
 * LoadProductData must tag products with their SPD path, through ValidateAndLoadExtendedProducts,
 * before the per-file LoadMarketingFeatures can select them by that path. For version filtering,
 * features and values whose MinimumMajorVersion is at most the current major version count as
 * supported. Everything else is dropped, and current or default values pointing at dropped values
 * are repointed.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.DataAccessLayer;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.DataAccessLayer.SPDDataModels;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Encryption;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Resources;
using System.Threading.Tasks;
using System.Xml.Linq;

using CyveZo.Fuse3.Exceptions;
using Newtonsoft.Json;

namespace CyveZo.Fuse2.DataAccessLayer
{
    public partial class DataAccessLayer : IDataAccessLayer
    {
        /// <summary>
        /// Reads ProductData/MarketingFeatures under the root and treats each child as one feature
        /// definition. Each definition carries FF and PP filter values and goes only to products
        /// matching both. A product keeps the first feature it receives for a given FeatureID, so
        /// later definitions with the same ID are ignored for that product. Any exception from the
        /// body, including a missing ProductData element, is rethrown as a fatal DFuseException
        /// with the original as inner exception.
        /// </summary>
        private void LoadMarketingFeatures(XElement rootElement, List<Product> products)
        {
            try
            {
                XElement productData = rootElement.Element("ProductData");
                XElement eleRoot = productData.Element("MarketingFeatures");
                // A file without a MarketingFeatures section is not an error; products are simply
                // left unchanged.
                if (eleRoot == null)
                    return;

                // The default icon is read once and handed to every BuildMarketFeatureValue call,
                // so each feature can fall back to it.
                string defaultIcon = GetMarketingDefaultIcon(eleRoot);
                foreach (var child in eleRoot.Elements())
                {
                    // DefaultIconName holds the shared icon, not a feature, so it must not be
                    // turned into a MarketingFeature.
                    if (child.Name.ToString() == "DefaultIconName")
                        continue;

                    BigInteger lFF = FilterHelpers.GetFilterValue(child, "FF");
                    BigInteger lPP = FilterHelpers.GetFilterValue(child, "PP");
                    foreach (var product in products.Where(p => FilterHelpers.MatchesFF(p, lFF) && FilterHelpers.MatchesPP(p, lPP)))
                    {
                        MarketingFeature marketFeatureValue = BuildMarketFeatureValue(child, product, defaultIcon);
                        if (product.MarketingFeatures == null)
                            product.MarketingFeatures = new List<MarketingFeature>();
                        
                        // Dedup is by FeatureID only, so reloading the same file does not create
                        // duplicates on a product.
                        if (!product.MarketingFeatures.Any(feature => feature.FeatureID == marketFeatureValue.FeatureID))
                        {
                            product.MarketingFeatures.Add(marketFeatureValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to LoadMarketingFeatures", ExceptionSeverity.FATAL, ExceptionKeys.UNKNOWN_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Gathers every ProgramFeatures element anywhere in the tree and filters each of its child
        /// elements by the product's PP and FF values. The result keeps document order and may
        /// contain repeated IDs. A null product yields an empty list rather than an exception.
        /// </summary>
        private List<long> GetProgramFeaturesByProduct(XElement rootElement, Product product)
        {
            if (product == null)
                return new List<long>();
            List<XElement> eleProgramFeaturesRoots = rootElement.Descendants("ProgramFeatures").ToList();
            
            var stringIds = new List<long>();

            foreach (var eleProgramFeatureRoot in eleProgramFeaturesRoots.Elements())
            {
                long stringId = GetStringIdByFilter(eleProgramFeatureRoot, product.lPP, product.lFF);
                // GetStringIdByFilter signals "no entry for this product" with long.MinValue, so
                // that value is never returned as an ID.
                if (stringId != long.MinValue)
                {
                    stringIds.Add(stringId);
                }
                
            }

            return stringIds;
        }

        /// <summary>
        /// Applies marketing features from one SPD file, but only when the file exists and is
        /// listed for algoName in _OldSWAlgoSpds. The path is compared with exact string equality,
        /// so a differently written path to the same file is not matched. If the path is listed
        /// twice, the file is loaded and applied twice; the FeatureID dedup keeps that harmless for
        /// products.
        /// </summary>
        private void LoadMarketingFeatures(string algoName, string algoFileName)
        {
            XElement rootElement = null;

            try
            {
                if(!string.IsNullOrEmpty(algoName) && !string.IsNullOrEmpty(algoFileName))
                {
                    if (File.Exists(algoFileName) && _OldSWAlgoSpds != null && _OldSWAlgoSpds.ContainsKey(algoName))
                    {
                        List<string> spds = _OldSWAlgoSpds[algoName];
                        foreach (string spd in spds)
                        {
                            if (spd == algoFileName)
                            {
                                rootElement = XElement.Load(spd);
                                // Selects only products whose SpdFileName equals this path. That
                                // tag is set by ValidateAndLoadExtendedProducts, so
                                // LoadProductData must have run for this file first or nothing is
                                // found.
                                var products = GetProductsList(algoName, spd);
                                if (products != null && products.Count > 0)
                                {
                                    LoadMarketingFeatures(rootElement, products);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to LoadMarketingFeatures", ExceptionSeverity.FATAL, ExceptionKeys.UNKNOWN_EXCEPTION, ex);
            }
            finally
            {
                // Runs even when loading fails. rootElement is null if no file was loaded.
                ClearXElementData(rootElement);
            }
        }
        /// <summary>
        /// Builds the list of master products described by one SPD root and tags each with
        /// spdFileName. It returns null, not an empty list, when the root is null or algoName is
        /// empty. Product IDs are formed as "BR.root.PP.FF": a BR child named X, root named Y, PP
        /// child A and FF child B give "X.Y.A.B". Every master product whose ProductID contains
        /// that text is collected.
        /// </summary>
        private List<Product> ValidateAndLoadExtendedProducts(XElement elemRoot, string algoName, String spdFileName)
        {
            List<Product> allProducts = null;

            if (elemRoot == null || string.IsNullOrEmpty(algoName)) return allProducts;

            allProducts = new List<Product>();

            var products = GetProductsList(algoName);

            // validate spd with products

            IEnumerable<XElement> lPPIDs = elemRoot.Descendants("PP").First().Elements();
            // First() throws when the document has no PP, FF or BR element, or BR has no child.
            // These lines are outside the try, so that exception reaches the caller unwrapped
            // here; LoadProductData then wraps it.
            IEnumerable<XElement> lFFIDs = elemRoot.Descendants("FF").First().Elements();
            XElement lBRIDS = elemRoot.Descendants("BR").First().Elements().First();

            foreach (XElement lPPId in lPPIDs)
            {
                foreach (XElement lFFID in lFFIDs)
                {
                    try
                    {
                        // "All" is a wildcard entry, not a concrete id, so it is excluded from the
                        // cartesian product of PP and FF names.
                        if (lPPId.Name != "All" && lFFID.Name != "All")
                        {
                            string deviceId = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}", lBRIDS.Name,
                                elemRoot.Name.LocalName, lPPId.Name, lFFID.Name);

                            // Contains is a substring test, so an ID that extends deviceId, for
                            // example with extra characters in the last segment, also matches.
                            allProducts.AddRange(products.Where(p => p.ProductID.Contains(deviceId)).ToList());

                            // add spd name to product
                            allProducts.ForEach(p => p.SpdFileName = spdFileName);

                            // An lFF of 0 marks a product whose numeric filters have not been
                            // mapped yet, so mapped products are skipped on later pairs. For
                            // ProductID "X.Y.A.B", split[0] X maps to lBR, split[2] A to lPP and
                            // split[3] B to lFF; the root segment split[1] is not mapped.
                            foreach (Product product in allProducts.Where(p => p.lFF == 0))
                            {
                                var split = product.ProductID.Split('.');
                                product.lPP = MapEnum(elemRoot, split[2], SPDEnumTypes.PP.ToString());
                                product.lFF = MapEnum(elemRoot, split[3], SPDEnumTypes.FF.ToString());
                                product.lBR = MapEnum(elemRoot, split[0], SPDEnumTypes.BR.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // One failing PP/FF pair aborts the whole load for this SPD rather than
                        // skipping that pair.
                        throw new DFuseException("Unable to Load OldProducts", ExceptionSeverity.FATAL, ExceptionKeys.UNKNOWN_EXCEPTION, ex);
                    }
                }
            }
            return allProducts;

        }

        /// <summary>
        /// For each SPD path, loads the XML, collects and tags its products, then fills their
        /// simple data from the same root. elemRoot is reassigned on every pass, so the finally
        /// block clears whichever root was loaded last. A null algSpds list loads nothing.
        /// </summary>
        private void LoadProductData(string algoName, List<String> algSpds)
        {
            XElement elemRoot = null;
            try
            {
                if (algSpds != null)
                {
                    foreach (string algSpd in algSpds)
                    {
                        elemRoot = XElement.Load(algSpd);
                        var allProducts = ValidateAndLoadExtendedProducts(elemRoot, algoName, algSpd);
                        LoadSimpleProductData(elemRoot, allProducts);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DFuseException("Unable to Load Products Filter", ExceptionSeverity.FATAL, ExceptionKeys.UNKNOWN_EXCEPTION, ex);
            }
            finally
            {
                ClearXElementData(elemRoot);
            }
        }

        /// <summary>
        /// Returns a new list of master products whose ProductID contains algoName as a substring.
        /// Adding to or removing from the result does not change _MasterProductList.
        /// </summary>
        private List<Product> GetProductsList(string algoName)
        {
            List<Product> products = new List<Product>();

            products.AddRange(_MasterProductList.Where(p => p.ProductID.Contains(algoName)).ToList());
            return products;
        }

        /// <summary>
        /// Same substring match as the single-argument overload, further narrowed to products
        /// tagged with exactly this SPD path.
        /// </summary>
        private List<Product> GetProductsList(string algoName, string algoSpdFileName)
        {
            List<Product> products = new List<Product>();

            products.AddRange(_MasterProductList.Where(p => p.ProductID.Contains(algoName) && p.SpdFileName == algoSpdFileName).ToList());
            return products;
        }


        /// <summary>
        /// Resolves ExtendedBandwidthSpecFilePath relative to the directory of calibrationFile. For
        /// example, "dir/cal.spd" with "ext.spd" gives "dir/ext.spd". Any failed condition,
        /// including a missing file, falls back to the unchanged calibrationFile.
        /// </summary>
        private string GetExtendedBandwidthSpecFile(IDeviceCalibration calibration, IProduct product, string calibrationFile)
        {

            // Can only have an extended frequency calibration spd file if the product has the full bandwidth frequency set
            if (product != null && product.HasFrequencySet(FrequencySet.FullBandwidth))
            {

                if (!string.IsNullOrEmpty(calibration.ExtendedBandwidthSpecFilePath))
                {
                    // build up the path to the calibration spd file
                    var calFile = Path.Combine(Path.GetDirectoryName(calibrationFile), calibration.ExtendedBandwidthSpecFilePath);

                    // if the calibration spd file exists use it; otherwise continue with current file
                    if(File.Exists(calFile)) return calFile;
                }
            }

            // use current calibration; if current spd has no extended calibration
            return calibrationFile;
        }

        /// <summary>
        /// Returns the given file unchanged.
        /// </summary>
        private string GetLongTubeSpecFile(string calibrationFile)
        {
            return calibrationFile;
        }


        #region INTERFACE IDataAccessLayer

        /// <summary>
        /// Does nothing unless IsOfflineFirmwareUpdateMajorAvailable is set. Adding runs before
        /// removing, so newly inserted features and values are only ever supported ones. Removal
        /// then strips unsupported entries that were already in features and repoints their current
        /// or default values. Both steps change the features list in place.
        /// </summary>
        public void FilterFeaturesByMajorVersion(List<Feature> features, List<Feature> allFeatures, int currentMajorFWVersion)
        {
            if (!IsOfflineFirmwareUpdateMajorAvailable)
                return;

            CyveZoLogger.Instance.Log($"FilterFeatureByMajorVersion (Add/Remove features) MinimumMajorVersion={currentMajorFWVersion}", Category.Debug);
            HandleAddingFeaturesByMajorVersion(features, allFeatures, currentMajorFWVersion);
            HandleRemovingFeaturesByMajorVersion(features, currentMajorFWVersion);
        }

        /// <summary>
        /// Looks up featureId among the SPD features of the product and compares its
        /// MinimumMajorVersion with the current version. An unknown feature ID yields false. For
        /// example, a minimum of 3 with a current version of 2 gives false, and 3 with 3 gives
        /// true. Unlike the filtering methods, this ignores IsOfflineFirmwareUpdateMajorAvailable.
        /// </summary>
        public bool IsFeatureSupportedByMajorVersion(IProduct product, string featureId, int currentMajorFWVersion)
        {
            bool isSupported = false;
            var allFeatures = GetAllFeaturesFromSPD(product as Product);
            ProductFeature productFeature = allFeatures.FirstOrDefault(f => f.FeatureID == featureId);
            if (productFeature != null)
            {
                isSupported = IsToBeAdded(currentMajorFWVersion, productFeature.MinimumMajorVersion);
            }
            return isSupported;
        }
        #endregion INTERFACE IDataAccessLayer

        /// <summary>
        /// Removal-only variant behind the same availability flag: it never inserts anything, only
        /// strips features and values above the current version.
        /// </summary>
        void FilterFeatureByMajorVersion(List<Feature> features, int currentMajorFWVersion)
        {
            if (!IsOfflineFirmwareUpdateMajorAvailable)
                return;

            CyveZoLogger.Instance.Log($"FilterFeatureByMajorVersion (Remove from all features) MinimumMajorVersion={currentMajorFWVersion}", Category.Debug);
            HandleRemovingFeaturesByMajorVersion(features, currentMajorFWVersion);
        }


        /// <summary>
        /// Inclusive comparison: a feature whose minimum equals the current version counts as
        /// supported, so 5 and 5 gives true.
        /// </summary>
        bool IsToBeAdded(int currentMajorFWVersion, int minimumVersion)
        {
            return currentMajorFWVersion >= minimumVersion;
        }

        /// <summary>
        /// Exact complement of IsToBeAdded, so each feature or value is either kept or removed,
        /// never both or neither.
        /// </summary>
        bool IsToBeRemoved(int currentMajorFWVersion, int minimumVersion)
        {
            return currentMajorFWVersion < minimumVersion;
        }

        /// <summary>
        /// The first pass inserts clones of supported features missing from features, keyed by
        /// FeatureID. The second pass walks every template feature for values. It runs after
        /// insertion, but the newly inserted clones already carry their values by ID, so only
        /// features that existed before gain new values. Nothing happens if either list is null.
        /// </summary>
        void HandleAddingFeaturesByMajorVersion(List<Feature> features, List<Feature> allFeatures, int currentMajorFWVersion)
        {
            if (features != null && allFeatures != null)
            {
                // verify if feature is supported by the current major firmware version
                foreach (Feature aFeature in allFeatures)
                {
                    if (IsToBeAdded(currentMajorFWVersion, aFeature.MinimumMajorVersion))
                    {
                        // check if the feature doesn't exist already to decide adding a new one
                        bool exists = features.Exists(f => f.FeatureID == aFeature.FeatureID);
                        if (!exists)
                        { 
                            // determines the position to add the feature
                            int position = CalculateInsertPosition(allFeatures, aFeature.FeatureID, currentMajorFWVersion);

                            // clone the empty version of the feature to be added later
                            Feature featureToBeAdded = CyveZo.XPlatform.Common.Utils.Clone(aFeature) as Feature;

                            // add the features to list of features in the position defined
                            features.Insert(position, featureToBeAdded);

                            CyveZoLogger.Instance.Log($"Adding Feature ID={aFeature.FeatureID} MinimumMajorVersion={aFeature.MinimumMajorVersion}", Category.Debug);
                        }   
                    }
                }

                // it's possible to find an new FeatureValue for an existing feature applied in the device
                foreach (Feature aFeature in allFeatures)
                {
                    // check if there features within
                    HandleAddingFeatureValuesByMajorVersion(features, aFeature, currentMajorFWVersion);
                }
            }
        }

        /// <summary>
        /// For each supported value of the template feature, finds the same FeatureID in features
        /// and inserts a clone of the value if its FeatureValueId is absent. When the feature is
        /// missing from features or its FeatureValues list is null, no values are added and no list
        /// is created.
        /// </summary>
        void HandleAddingFeatureValuesByMajorVersion(List<Feature> features, Feature allFeature, int currentMajorFWVersion)
        {
            if (features != null && allFeature != null)
            {
                if (allFeature.FeatureValues != null)
                {
                    // loop on all feature values
                    foreach (FeatureValue aFeatureValue in allFeature.FeatureValues)
                    {
                        // check minimum major version from feature value
                        if (IsToBeAdded(currentMajorFWVersion, aFeatureValue.MinimumMajorVersion))
                        {
                            // search on the list of features the feature that contains the feature value we need to add
                            Feature feature = features.FirstOrDefault(f => f.FeatureID == allFeature.FeatureID);
                            if (feature != null && feature.FeatureValues != null)
                            {
                                // check if the feature value doesn't exist already to decide adding a new one
                                bool exists = feature.FeatureValues.Exists(fv => fv.FeatureValueId == aFeatureValue.FeatureValueId);
                                if (!exists)
                                {
                                    // determines the position to add the feature value
                                    int position = CalculateInsertPosition(allFeature.FeatureValues, aFeatureValue.FeatureValueId, currentMajorFWVersion);

                                    // clone the empty version of the feature value to be added later
                                    FeatureValue fvToBeAdded = CyveZo.XPlatform.Common.Utils.Clone(aFeatureValue) as FeatureValue;

                                    // add the features value to list of features in the position defined
                                    feature.FeatureValues.Insert(position, fvToBeAdded);

                                    CyveZoLogger.Instance.Log($"Adding FeatureValue ID={aFeatureValue.FeatureValueId} MinimumMajorVersion={aFeatureValue.MinimumMajorVersion} from feature ID={allFeature.FeatureID}", Category.Debug);
                                }   
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The insert index is the count of supported entries that come before featureId in the
        /// template list. Example: template [A min 1, B min 4, C min 2] at current version 3,
        /// inserting C: A counts and B does not, so the position is 1. An ID not in the template
        /// gives the count of all supported entries. The index assumes the target list holds the
        /// supported predecessors in template order.
        /// </summary>
        int CalculateInsertPosition(List<Feature> features, string featureId, int currentMajorFWVersion)
        {
            int position = 0;

            if (features != null)
            {
                foreach (Feature aFeature in features)
                {
                    if (aFeature.FeatureID == featureId)
                    {
                        break;
                    }
                    else
                    {
                        if (IsToBeAdded(currentMajorFWVersion, aFeature.MinimumMajorVersion))
                        {
                            position++;
                        }
                    }
                }
            }

            return position;
        }

        /// <summary>
        /// Same counting rule as the feature overload, applied to feature values. Example: values
        /// [V1 min 1, V2 min 2, V3 min 9, V4 min 1] at version 2, inserting V4, gives position 2.
        /// </summary>
        int CalculateInsertPosition(List<FeatureValue> featureValues, string featureValueId, int currentMajorFWVersion)
        {
            int position = 0;

            if (featureValues != null)
            {
                foreach (FeatureValue aFeatureValue in featureValues)
                {
                    if (aFeatureValue.FeatureValueId == featureValueId)
                    {
                        break;
                    }
                    else
                    {
                        if (IsToBeAdded(currentMajorFWVersion, aFeatureValue.MinimumMajorVersion))
                        {
                            position++;
                        }
                    }
                }
            }

            return position;
        }

        /// <summary>
        /// Logging happens in a separate loop before RemoveAll because a List cannot be modified
        /// while a foreach is enumerating it. Whole features are removed first, so value pruning
        /// only visits the features that remain.
        /// </summary>
        void HandleRemovingFeaturesByMajorVersion(List<Feature> features, int currentMajorFWVersion)
        {
            if (features != null)
            {
                // log features whose MinimumMajorVersion is higher than the current major firmware version
                foreach (Feature aFeature in features)
                {
                    if (IsToBeRemoved(currentMajorFWVersion, aFeature.MinimumMajorVersion))
                    {
                        CyveZoLogger.Instance.Log($"Removing Feature ID={aFeature.FeatureID} MinimumMajorVersion={aFeature.MinimumMajorVersion}", Category.Debug);
                    }
                }

                // remove features whose MinimumMajorVersion is higher than the current major firmware version
                features.RemoveAll(f => IsToBeRemoved(currentMajorFWVersion, f.MinimumMajorVersion));
 

                // it's possible to find an feature value to be removed for the current features applied in the device
                foreach (Feature aFeature in features)
                {
                    HandleRemovingFeatureValuesByMajorVersion(aFeature, currentMajorFWVersion);
                }
            }
        }

        /// <summary>
        /// The current FeatureValue and DefaultFeatureValue are compared by FeatureValueId, and
        /// only when they are FeatureValue instances. Any that match an unsupported value are
        /// repointed to the first supported value in list order, or null when none is supported.
        /// Removal is deferred to RemoveAll after the loop because the loop is still enumerating
        /// FeatureValues.
        /// </summary>
        void HandleRemovingFeatureValuesByMajorVersion(Feature feature, int currentMajorFWVersion)
        {
            if (feature != null)
            {
                if (feature.FeatureValues != null)
                {
                    // loop on all feature values
                    foreach (FeatureValue aFeatureValue in feature.FeatureValues)
                    {
                        // check minimum major version from feature value
                        if (IsToBeRemoved(currentMajorFWVersion, aFeatureValue.MinimumMajorVersion))
                        {
                            CyveZoLogger.Instance.Log($"Removing FeatureValue ID={aFeatureValue.FeatureValueId} MinimumMajorVersion={aFeatureValue.MinimumMajorVersion} from feature ID={feature.FeatureID}", Category.Debug);

                            // verify if the feature value to be remove is the current feature value and replace by the default feature value
                            if ((feature.FeatureValue as FeatureValue)?.FeatureValueId == aFeatureValue.FeatureValueId)
                            {
                                // The FirstOrDefault predicate skips unsupported entries still in
                                // the list. Example: values [V1 min 1, V2 min 5] at version 3 with
                                // V2 current: V2 is unsupported, so the current value becomes V1.
                                feature.FeatureValue = feature.FeatureValues.FirstOrDefault(fv => IsToBeAdded(currentMajorFWVersion, fv.MinimumMajorVersion));
                                CyveZoLogger.Instance.Log($"Replaced current FeatureValue ID={aFeatureValue.FeatureValueId} MinimumMajorVersion={aFeatureValue.MinimumMajorVersion} from feature ID={feature.FeatureID}", Category.Debug);
                            }

                            // verify if the feature value to be remove is the default feature value and replace by the default feature value
                            if ((feature.DefaultFeatureValue as FeatureValue)?.FeatureValueId == aFeatureValue.FeatureValueId)
                            {
                                feature.DefaultFeatureValue = feature.FeatureValues.FirstOrDefault(fv => IsToBeAdded(currentMajorFWVersion, fv.MinimumMajorVersion));
                                CyveZoLogger.Instance.Log($"Replaced default FeatureValue ID={aFeatureValue.FeatureValueId} MinimumMajorVersion={aFeatureValue.MinimumMajorVersion} from feature ID={feature.FeatureID}", Category.Debug);
                            }
                        }
                    }

                    // remove feature values that are not available for the current major firmware version
                    feature.FeatureValues.RemoveAll(fv => IsToBeRemoved(currentMajorFWVersion, fv.MinimumMajorVersion));
                }
            }
        }

        /// <summary>
        /// Load and save both use this path, so the JSON file lives under the common application
        /// data folder resolved by _AssemblyInfo, named by FittedDisplayOnConnectPlusProductsFile.
        /// </summary>
        private string GetFittedDisplayOnConnectPlusProductsPath()
        {
            var dataPath = _AssemblyInfo.GetDataPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), true, true, false, AssemblyInfo.VersionType.Patch, true);
            return Path.Combine(dataPath, FittedDisplayOnConnectPlusProductsFile);
        }

        /// <summary>
        /// A missing file leaves _FittedDisplayOnConnectPlusProducts as it was. Otherwise the whole
        /// list is replaced by the deserialized contents of the file.
        /// </summary>
        public async Task LoadFittedDisplayOnConnectPlusProducts()
        {
            var filePath = GetFittedDisplayOnConnectPlusProductsPath();
            if (File.Exists(filePath))
            {
                var content = await File.ReadAllTextAsync(filePath);
                _FittedDisplayOnConnectPlusProducts = JsonConvert.DeserializeObject<List<FittedDisplayOnConnectPlusProduct>>(content);
            }
        }

        /// <summary>
        /// Serializes the whole list and overwrites the file. The write task is returned unawaited,
        /// so callers must await it to see completion or I/O errors.
        /// </summary>
        public Task SaveFittedDisplayOnConnectPlusProducts()
        {
            var filePath = GetFittedDisplayOnConnectPlusProductsPath();
            var content = JsonConvert.SerializeObject(_FittedDisplayOnConnectPlusProducts);
            return File.WriteAllTextAsync(filePath, content);
        }

        /// <summary>
        /// Records a product's model name only when the product is shown on Connect Plus and the
        /// name is not yet listed, and returns true only in that case. Entries are keyed by
        /// ModelName, so two products with the same model share one entry. The change stays in
        /// memory until SaveFittedDisplayOnConnectPlusProducts runs, and
        /// _FittedDisplayOnConnectPlusProducts must be non-null here.
        /// </summary>
        public bool AddToFittedDisplayOnConnectPlusProducts(Product product)
        {
            if (product != null && 
                product.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnectPlus &&
                !_FittedDisplayOnConnectPlusProducts.Any(p => p.ModelName == product.ModelName))
            {
                var fittedProduct = new FittedDisplayOnConnectPlusProduct();
                fittedProduct.ModelName = product.ModelName;
                _FittedDisplayOnConnectPlusProducts.Add(fittedProduct);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same display-mode and model-name test as
        /// AddToFittedDisplayOnConnectPlusProducts, so a product that Add accepted reports true
        /// here.
        /// </summary>
        public bool IsFittedDisplayOnConnectPlusProduct(Product product)
        {
            return product != null && 
                   product.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnectPlus &&
                   _FittedDisplayOnConnectPlusProducts.Any(p => p.ModelName == product.ModelName);
        }


        /// <summary>
        /// Only ModelName is stored, so the persisted JSON is an array of objects that each hold
        /// just a model name.
        /// </summary>
        private class FittedDisplayOnConnectPlusProduct
        {
            public string ModelName { get; set; }
        }
    }
}
