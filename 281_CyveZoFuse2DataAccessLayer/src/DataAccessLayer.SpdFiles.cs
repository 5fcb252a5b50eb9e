/*
 * Builds the in-memory product catalogue from XML data files. SPD files are grouped by algo
 * package into dictionaries of file paths; one file is picked by form factor and price point, and
 * products are filled with device calibrations, CDI drivers, options, battery and form factor
 * names. Global data is read from a global file after elements of an override file from the data
 * folder are merged into it by name or xml:id. The product methods read _FuseGlobals and
 * _StrServiceManager, so LoadFuseGlobals must have assigned _FuseGlobals first. ValidateXmlPath
 * stores the checked folder in _XmlPath, which LoadSpdFilesFromFolder then enumerates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyveZo.Fuse2.DataAccessLayer.DataModels;
using CyveZo.Fuse2.DataAccessLayer.SPDDataModels;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.DataAccessLayer
{

    public partial class DataAccessLayer : IDataAccessLayer
    {
        #region Constants
        /// <summary>
        /// Expanded XName form of the standard xml:id attribute. XAttribute.Name compares equal to
        /// it, which lets override elements be matched to originals by id.
        /// </summary>
        private const string XmlIdAttributeName = "{http://www.w3.org/XML/1998/namespace}id";
        /// <summary>
        /// Marker attribute an override element may carry. It makes the element's attribute count
        /// differ from the original's, which forces a whole-element replacement; it is removed
        /// before insertion.
        /// </summary>
        private const string ReplaceNodeAttributeName = "JALLERIXReplaceNode";
        #endregion

        /// <summary>
        /// Loads SPD file
        /// </summary>
        /// <param name="algoName">SPD algo name</param>
        /// <param name="formFactor">Form factor name</param>
        /// <param name="pricePoint">Price point</param>
        /// <returns></returns>
        private SPDData LoadCurrentSPDFile(string algoName, string formFactor, PricePoint pricePoint)
        {
            // Stays null unless a file passes every check, and a null result ends in the exception
            // below.
            SPDData currentSPD = null;

            // An algo name with no registered SPD files skips the search and goes straight to the
            // not-found exception.
            if (_SpdDataListCurrent.ContainsKey(algoName))
            {
                CyveZoLogger.Instance.Log($"Looking for Product in SPD collection.", XPlatform.Logging.Interfaces.Category.Info);
                // The list holds full file paths in the order AddAlgoPackages registered them,
                // which is directory enumeration order.
                List<string> spdFileList = _SpdDataListCurrent[algoName];

                //Filtering out SPD's which starts with Properties (this is part of properties only)
                var filteredFiles = spdFileList.Where(s => !s.ToUpperInvariant().Contains(SPDProperties.ToUpperInvariant())).ToList();

                // Files whose name contains SPDProperties in any letter case were removed above,
                // because they hold only product properties and no SPD data. The first remaining
                // file that has both the form factor and the price point wins.
                foreach (string fileName in filteredFiles)
                {
                    // Each candidate is parsed again from disk, because AddAlgoPackages keeps only
                    // paths and clears the parsed tree.
                    currentSPD = LoadSpdFileInfo(fileName);
                    // A file that fails to load returns null and is passed over. With an empty
                    // formFactor no break happens, so the result is whatever the last file in the
                    // list produced, null included.
                    if(currentSPD != null)
                    {
                        CyveZoLogger.Instance.Log($"...Looking for Product in {fileName}", XPlatform.Logging.Interfaces.Category.Info);
                        // Form factor names are matched with exact, case-sensitive string
                        // equality. The price point must also appear in the same file.
                        if (!string.IsNullOrEmpty(formFactor))
                        {
                            //we make sure we are already on the form factor
                            if(currentSPD.FormFactors.Any(ff => (ff.Name == formFactor)))
                            {
                                //validating the pp to make sure to finish at the proper details process
                                if(currentSPD.PricePoints.Any(pp => pp.PricePoint == pricePoint))
                                {
                                    CyveZoLogger.Instance.Log($"......Product Found!", XPlatform.Logging.Interfaces.Category.Info);
                                    // Leaving here keeps currentSPD; any other path through a
                                    // non-empty formFactor resets it to null so a partly matching
                                    // file is never returned.
                                    break;
                                }
                            }
                            //if we don't satisfy find we just done with this version and we pass into the next one
                            currentSPD = null;
                        }
                    }
                }
            }

            // Reached for an unknown algo name, for no matching file, or for a null result from
            // the last file.
            if (currentSPD == null)
            {
                CyveZoLogger.Instance.Log($"......Form factor [{formFactor}] NOT Found in SPD!", XPlatform.Logging.Interfaces.Category.Error);
                // The message names only the form factor, even when the price point or the algo
                // name caused the miss.
                throw new ArgumentNullException($"Form factor [{formFactor}] Not found in SPD");
            }
            // Non-null here by the check above.
            return currentSPD;
        }

        //Load data that is not dependent on algo version but model, should run only after all algo data is loaded.
        private void LoadPricePointIndependentProductProperties(string algoname, string algoFileName)
        {
            // A missing properties file is skipped silently; products then keep their current
            // power levels and CDI lists.
            if (File.Exists(algoFileName))
            {
                // Declared outside the try so the finally block can clear whatever tree was
                // loaded.
                XElement elemXMLAlgoData = null;

                // Any failure inside, including the InvalidDataException for missing CDIs, is
                // wrapped in a DFuseException below.
                try
                {
                    SPDProductProperties productProperties = null;
                    // The whole file is parsed into memory and deserialized into
                    // SPDProductProperties.
                    elemXMLAlgoData = XElement.Load(algoFileName);
                    if (elemXMLAlgoData != null)
                    {
                        productProperties = elemXMLAlgoData.FromXElement<SPDProductProperties>();
                    }

                    if (productProperties != null)
                    {
                        // A product takes part only if it does not ignore the algo and its
                        // AlgoVersionModelMapping entry for this algo lists the file's model name.
                        // For example, with mapping {"A1": ["M1","M2"]}, a file for model M2 under
                        // algo A1 updates that product.
                        List<Product> products = _MasterProductList.Where(p => !p.IgnoreFitSoftwareAlgo && p.AlgoVersionModelMapping.ContainsKey(algoname) && p.AlgoVersionModelMapping[algoname].Contains(productProperties.ModelName)).ToList();

                        foreach (Product product in products)
                        {
                            //Properties are shared between Receiver sizes that's why there are in 
                            //the single xml. That's why we do filtering here.
                            ProductProperty productProperty = productProperties.ProductProperties.FirstOrDefault(ppt => ppt.ProductID == product.ProductID);


                            // Products listed in the mapping but missing from the file's property
                            // list are left unchanged.
                            if (productProperty != null)
                            {
                                // The product's power levels are replaced with the file's
                                // calibrations whose DeviceConfig equals the product's
                                // CurrentDeviceConfig.
                                // InitializeProductPropertiesBasedOnIdentifier sets that field
                                // when it adds a calibration.
                                product.DevicePowerLevels = productProperty.DeviceCalibrations.Where(d => d.DeviceConfig == product.CurrentDeviceConfig).ToList();

                                #region Image, Specification file path

                                // Image and specification paths in the file are rebased onto the
                                // application's picture and specification folders.
                                foreach (DeviceCalibration deviceCalibration in product.DevicePowerLevels)
                                {
                                    // A null MainPicturePath becomes the pictures folder itself
                                    // rather than staying null.
                                    deviceCalibration.MainPicturePath = deviceCalibration.MainPicturePath != null ? Path.Combine(MainPicturesPath, deviceCalibration.MainPicturePath) : MainPicturesPath;
                                    // Only the file name is kept, so any folder part in the XML is
                                    // dropped. For example, "img/dev.png" becomes MainPicturesPath
                                    // combined with "dev.png".
                                    string _fileName = Path.GetFileName(deviceCalibration.DeviceImagePath);
                                    deviceCalibration.DeviceImagePath = Path.Combine(MainPicturesPath, _fileName);
                                    _fileName = Path.GetFileName(deviceCalibration.SpecificationFilePath);
                                    deviceCalibration.SpecificationFilePath = Path.Combine(SpecFilePath, _fileName);
                                    // TwsCIC products always take the CROS global calibration
                                    // entry; every other type looks up the entry matching the
                                    // calibration's own DeviceConfig.
                                    DeviceCalibrationData deviceCalibrationData = product.AidType == FormFactor.TwsCIC
                                        ? _FuseGlobals.DeviceCalibrations.FirstOrDefault(dcd => dcd.Type == DeviceConfiguration.CROS)
                                        : _FuseGlobals.DeviceCalibrations.FirstOrDefault(dcd => dcd.Type == deviceCalibration.DeviceConfig);


                                    // Without a matching global entry, the display names from the
                                    // file stay as they are.
                                    if (deviceCalibrationData != null)
                                    {

                                        // These three types use the BTE string pair, switching to
                                        // the PBTE pair for products where IsDooku3SPBTEDevice
                                        // holds.
                                        if (product.AidType == FormFactor.TwsCIC || product.AidType == FormFactor.RecieverInTheEar || product.AidType == FormFactor.BehindTheEar)
                                        {
                                            // The string IDs are resolved to text by
                                            // _StrServiceManager.
                                            if (product.IsDooku3SPBTEDevice())
                                            {
                                                deviceCalibration.DeviceConfigShortName = _StrServiceManager.GetString(deviceCalibrationData.StringIDPBTEAbbreviation);
                                                deviceCalibration.DeviceConfigName = _StrServiceManager.GetString(deviceCalibrationData.StringIDPBTE);
                                            }
                                            else
                                            {
                                                deviceCalibration.DeviceConfigShortName = _StrServiceManager.GetString(deviceCalibrationData.StringIDBTEAbbreviation);
                                                deviceCalibration.DeviceConfigName = _StrServiceManager.GetString(deviceCalibrationData.StringIDBTE);
                                            }
                                        }
                                        else if (product.AidType == FormFactor.CompletelyInTheCanal)
                                        {
                                            // CompletelyInTheCanal uses the PBTE pair only when
                                            // the product has exactly two power levels and both
                                            // PBTE string IDs are set. A single power level or a
                                            // blank ID falls back to the BTE pair.
                                            if (product.DevicePowerLevels.Count == 2
                                                && !string.IsNullOrEmpty(deviceCalibrationData.StringIDPBTEAbbreviation)
                                                && !string.IsNullOrEmpty(deviceCalibrationData.StringIDPBTE))
                                            {
                                                deviceCalibration.DeviceConfigShortName = _StrServiceManager.GetString(deviceCalibrationData.StringIDPBTEAbbreviation);
                                                deviceCalibration.DeviceConfigName = _StrServiceManager.GetString(deviceCalibrationData.StringIDPBTE);
                                            }
                                            else
                                            {
                                                deviceCalibration.DeviceConfigShortName = _StrServiceManager.GetString(deviceCalibrationData.StringIDBTEAbbreviation);
                                                deviceCalibration.DeviceConfigName = _StrServiceManager.GetString(deviceCalibrationData.StringIDBTE);
                                            }
                                        }
                                        else if (product.AlgoPackage >= CyveZo.XPlatform.BleIdentifier.AlgoPackage.Dooku2 &&
                                            deviceCalibration.DeviceConfig == DeviceConfiguration.MaRIE)
                                        {//Nelson Release changed for MaRIE
                                            // Other types on algo package Dooku2 or later with a
                                            // MaRIE calibration use fixed MaRIE string IDs instead
                                            // of the global entry's IDs.
                                            deviceCalibration.DeviceConfigShortName = _StrServiceManager.GetString(StringMaRIEAbbreviation);
                                            deviceCalibration.DeviceConfigName = _StrServiceManager.GetString(StringIDMaRIE);
                                        }
                                        else
                                        {
                                            // Every remaining combination uses the RIE string
                                            // pair.
                                            deviceCalibration.DeviceConfigShortName = _StrServiceManager.GetString(deviceCalibrationData.StringIDRIEAbbreviation);
                                            deviceCalibration.DeviceConfigName = _StrServiceManager.GetString(deviceCalibrationData.StringIDRIE);
                                        }
                                    }
                                }
                                #endregion

                                #region CDI Drivers

                                // CDI names from the file are merged into the product's existing
                                // list, so drivers already present from earlier calls are kept.
                                if (productProperty.CDINames.Count > 0)
                                {
                                    foreach(string cdiName in productProperty.CDINames)
                                    {
                                        // Each name is wrapped in a StringVersion; Contains relies
                                        // on that type's equality to avoid duplicates.
                                        StringVersion cdi = new StringVersion(cdiName);
                                        if (!product.CDIDrivers.Contains(cdi))
                                        {
                                            product.CDIDrivers.Add(cdi);
                                        }
                                    }

                                    // The merged list is sorted with StringVersionVersionComparer
                                    // so drivers are ordered by version.
                                    product.CDIDrivers.Sort(new Comparison<StringVersion>(new StringVersionVersionComparer().Compare));
                                }

                                // The check counts merged drivers, so a product that already had
                                // drivers passes even if this file lists none.
                                if (product.CDIDrivers.Count == 0)
                                {
                                    throw new InvalidDataException($"No CDIs have been defined for product {product.ModelName}");
                                }
                                #endregion

                                #region OnDevice Options
                                // Both option properties are set from the same DeviceOption value.
                                product.AvailableOptions = productProperty.DeviceOption;
                                product.OptionsOnDevice = productProperty.DeviceOption;
                                product.ReceiverDetailsPosition = productProperty.ReceiverDetailsPosition;
                                #endregion
                                #region Extended Physical Properties
                                //nothing much is iterated and is set at the first point in the property and exposed on the product
                                if (productProperty.DeviceCalibrations != null
                                    && productProperty.DeviceCalibrations.Count > 0
                                    && productProperty.DeviceCalibrations[0].ExtendedPhysicalPropertyLists != null
                                    && productProperty.DeviceCalibrations[0].ExtendedPhysicalPropertyLists.Count > 0)
                                {
                                    // Only the first calibration's first extended property list is
                                    // used; the guard above keeps an empty or missing list from
                                    // throwing.
                                    product.BandQtyList = productProperty.DeviceCalibrations[0].ExtendedPhysicalPropertyLists[0].BandQtyList;
                                    product.MaxGainList = productProperty.DeviceCalibrations[0].ExtendedPhysicalPropertyLists[0].MaxGainList;
                                    product.MaxOutputList = productProperty.DeviceCalibrations[0].ExtendedPhysicalPropertyLists[0].MaxOutputList;
                                    product.BandQtyDefaultValue = productProperty.DeviceCalibrations[0].ExtendedPhysicalPropertyLists[0].BandQtyDefaultValue;
                                    product.MaxGainDefaultValue = productProperty.DeviceCalibrations[0].ExtendedPhysicalPropertyLists[0].MaxGainDefaultValue;
                                    product.MaxOutputDefaultValue = productProperty.DeviceCalibrations[0].ExtendedPhysicalPropertyLists[0].MaxOutputDefaultValue;

                                }
                                #endregion
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The original exception is kept as the inner exception, with low severity.
                    throw new DFuseException("Unable to LoadMarketingFeatures", ExceptionSeverity.Low, 0, ex);
                }
                finally
                {
                    // Runs on success and on failure, so the parsed tree's nodes are released
                    // either way.
                    ClearXElementData(elemXMLAlgoData);
                }
            }
        }

        private bool IsOfflineFirmwareUpdateMajorAvailable
        {
            get
            {
                // False when no preference service is present; otherwise the stored boolean
                // preference.
                return _PreferenceService?.GetValue<bool>("OfflineFirmwareUpdateMajorJallerix") ?? false;
            }
        }

        private bool IsCROSAvailable
        {
            get
            {
                // Always reports true.
                return true;
            }
        }

        private void InitializeProductPropertiesBasedOnIdentifier(Product product)
        {
            // Products without a ProductID are left untouched.
            if (product != null && !string.IsNullOrEmpty(product.ProductID))
            {
                // The identifier decodes the product ID; the legacy flag is passed so it can read
                // the legacy form.
                FuseProductIdentifier productIdentifier = new FuseProductIdentifier(product.ProductID, product.IsLegacy);
                if (productIdentifier != null)
                {
                    product.IsWireless = productIdentifier.IsWireless;
                    product.IsDualMicroPhoneDevices = productIdentifier.IsDual;
                    
                    product.AlgoPackage = productIdentifier.AlgoPackage;
                    product.AlgoPackageName = productIdentifier.AlgoPackageName;
                    product.FormFactorFull = productIdentifier.FormFactorFull;
                    product.AidType = productIdentifier.FormFactorValue;

                    if (product.IsLegacy == false)
                    {
                        // Legacy products keep whatever price point they already have; only
                        // non-legacy ones take it from the identifier's abbreviation.
                        product.PricePoint = PricePointHelper.PricePointAbbreviationToEnum(productIdentifier.PricePoint);
                    }

                    #region Battery
                    // Battery lookup keys on form factor, hardware platform and battery size; when
                    // nothing matches, battery fields stay as they were.
                    Battery battery = _FuseGlobals.GetBattery(productIdentifier.FormFactorValue, productIdentifier.HwPlatform, productIdentifier.BatterySize);
                    if (battery != null)
                    {
                        product.BatterySize = battery.Size;
                        product.BatteryName = _StrServiceManager.GetString(battery.StringId);
                        // Only the Rechargeable size sets IsRechargeable to true.
                        product.IsRechargeable = product.BatterySize == BatterySize.Rechargeable ? true : false;
                    }
                    #endregion
                    #region FormFactorType
                    // Form factor lookup uses the same three keys as the battery lookup.
                    FormFactorType formFactorType = _FuseGlobals.GetFormFactor(productIdentifier.FormFactorValue, productIdentifier.HwPlatform, productIdentifier.BatterySize);

                    if (formFactorType == null)
                    {
                        // Non-legacy Hinge and TWS products with no battery size get a second
                        // lookup with RB13 substituted, so a form factor can still be found.
                        if ((productIdentifier.FormFactorValue == FormFactor.Hinge || productIdentifier.FormFactorValue == FormFactor.TWS) && productIdentifier.BatterySize == BatterySize.None && !product.IsLegacy)
                        {
                           formFactorType = _FuseGlobals.GetFormFactor(productIdentifier.FormFactorValue, productIdentifier.HwPlatform, BatterySize.RB13);
                        }
                    }
                    // Without a form factor type, the form factor name and cable name are not set.
                    if (formFactorType != null)
                    {
                        product.FormFactorName = _StrServiceManager.GetString(formFactorType.StringId);
                        Cable cable = _FuseGlobals.GetCable(formFactorType.CableId);
                        // A missing cable passes a null string ID to the string service.
                        product.CableName = _StrServiceManager.GetString(cable?.StringId);

                        // Only TWS, not Hinge, also gets the RB13 battery itself assigned when its
                        // battery size is None. Legacy products never do.
                        if (!product.IsLegacy && formFactorType.Type == FormFactor.TWS && product.BatterySize == BatterySize.None)
                        {
                            Battery rb13 = _FuseGlobals.GetBattery(BatterySize.RB13);
                            if (rb13 != null)
                            {
                                product.BatterySize = rb13.Size;
                                product.BatteryName = _StrServiceManager.GetString(rb13.StringId);
                            }
                        }
                    }
                    #endregion
                    #region PerDevice

                    // A calibration is added only when none exists for the identifier's device
                    // configuration, so repeated calls do not add duplicates.
                    if (!product.DevicePowerLevels.Any(dc => dc.DeviceConfig == productIdentifier.DeviceConfigurationValue))
                    {
                        DeviceCalibrationData deviceCalibrationData = _FuseGlobals.GetDeviceCalibration(productIdentifier.DeviceConfigurationValue);
                        // The new entry is named after the product's form factor and takes its
                        // RatatoskID from the global calibration data for that configuration.
                        DeviceCalibration deviceCalibration = new DeviceCalibration() { DeviceConfig = productIdentifier.DeviceConfigurationValue, DeviceConfigName = product.FormFactorName, RatatoskID = deviceCalibrationData.RatatoskID };
                        product.DevicePowerLevels.Add(deviceCalibration);
                        // CurrentDeviceConfig is set only when an entry is added here; otherwise
                        // it keeps its earlier value.
                        product.CurrentDeviceConfig = productIdentifier.DeviceConfigurationValue;
                    }
                    #endregion PerDevice
                }
            }
        }

        private void LoadFuseGlobals()
        {
            XElement globalDataXElement = null, brandDataXElement = null;
            try
            {
                // Checks the data folder and, as a side effect, stores it in _XmlPath.
                ValidateXmlPath(DataFilesPath);

                // The global file comes from the global data folder and the override file from the
                // data folder; both must load.
                string globalDataFilePath = Path.Combine(GlobalDataFilesPath, JALLERIXGlobalFile);
                string brandDataFilePath = Path.Combine(DataFilesPath, JALLERIXBrandFile);

                globalDataXElement = XElement.Load(globalDataFilePath);
                brandDataXElement = XElement.Load(brandDataFilePath);

                // Override elements are merged into the global tree before deserialization, so
                // _FuseGlobals already reflects the overrides.
                ProcessXMLReplacementOverrides(globalDataXElement, brandDataXElement);

                if (globalDataXElement != null)
                {
                    // Deserializes the merged tree; the strings, marketing features and vent data
                    // below are then initialized in this order.
                    _FuseGlobals = globalDataXElement.FromXElement<FuseGlobals>();
                    if(_FuseGlobals != null)
                    {
                        // Display strings are resolved through _StrServiceManager, and marketing
                        // features also receive VideoPath.
                        _FuseGlobals.IntializeDomainEnvironmentStrings(_StrServiceManager);
                        _FuseGlobals.InitializeMarketingFeatures(_StrServiceManager, VideoPath);
                        
                        _FuseGlobals.InitializeVentFeatureValueRatatoskIds();
                        _FuseGlobals.InitializeVentOffsetsByRatatoskIds();
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is only logged; the rethrown one carries just the two
                // file paths in its message.
                CyveZoLogger.Instance.LogException(ex);
                throw new Exception("Unable to Load the Global File(s): "+ Path.Combine(GlobalDataFilesPath, JALLERIXGlobalFile) + " or "+ Path.Combine(DataFilesPath, JALLERIXBrandFile));
            }
            finally
            {
                // Both trees are cleared in every case; _FuseGlobals keeps only the deserialized
                // objects.
                ClearXElementData(globalDataXElement);
                ClearXElementData(brandDataXElement);
            }
        }

        /// <summary>
        /// Walks the override element's children and merges each into the matching child of the
        /// original element. A child matches by element name when it has no attributes, or by
        /// xml:id when it has one; a child with attributes but no xml:id matches nothing.
        /// </summary>
        private void ProcessXMLReplacementOverrides(XElement originalElement, XElement replacementElement)
        {
            // The original tree is edited in place; the override tree is only read, apart from
            // marker removal.
            foreach (XElement searchReplacementElement in replacementElement.Elements())
            {
                XElement matchingElement = null;
                bool wasAttributeName = false;
                string replacementName = searchReplacementElement.Name.ToString();
                // Child names listed in _DoNotProcessXMLElements are never merged.
                if (!_DoNotProcessXMLElements.Contains(replacementName))
                {
                    if (originalElement != null)
                    {
                        if (!searchReplacementElement.HasAttributes)
                        {
                            // The first original child with the same element name is taken.
                            matchingElement = originalElement.Elements(replacementName).FirstOrDefault(fe => fe.Name.ToString() == replacementName);
                        }
                        else
                        {
                            // Among attributed override children, only those carrying xml:id take
                            // part in id matching.
                            XAttribute searchAttribute = searchReplacementElement.Attribute(XmlIdAttributeName);
                            if (searchAttribute != null)
                            {
                                wasAttributeName = true;
                                // replacementName switches to the id value, so the error below
                                // names the missing id.
                                replacementName = searchAttribute.Value;

                                // Searches only the direct children of the original element for
                                // the same xml:id value.
                                matchingElement = originalElement.Elements().FirstOrDefault(fe =>
                                {
                                    if (fe.HasAttributes)
                                    {
                                        return fe.Attributes().Any(feA => feA.Name == XmlIdAttributeName) && fe.Attribute(XmlIdAttributeName).Value == replacementName;
                                    }
                                    return false;
                                });
                            }
                        }
                    }
                    // An id that exists in the override file but not in the original is an error,
                    // raised as ArgumentNullException.
                    if (matchingElement == null && wasAttributeName)
                    {
                        throw new ArgumentNullException($"replacementElement: {replacementName}", "Replacement Element Not Found in Original File");
                    }
                    else
                    {
                        // Differing attributes replace the whole original element. Equal
                        // attributes either replace it, when matched by id and no descendant
                        // carries xml:id, or recurse so that nested id elements merge one by one.
                        // For example, override <Item xml:id="a" v="2"/> against original <Item
                        // xml:id="a" v="1"/> replaces the element.
                        if (!HasEqualAttributeValues(matchingElement, searchReplacementElement))
                        {
                            if (searchReplacementElement.HasAttributes)
                            {
                                // The JALLERIXReplaceNode marker is stripped before the element is
                                // inserted, so the merged tree never keeps it.
                                if (searchReplacementElement.Attributes().Any(a => a.Name == ReplaceNodeAttributeName))
                                {
                                    // Removing the marker from the override tree keeps it out of
                                    // the merged result.
                                    searchReplacementElement.Attributes().Single(at => at.Name == ReplaceNodeAttributeName).Remove();
                                }
                            }
                            //Replace element
                            matchingElement.ReplaceWith(searchReplacementElement);
                        }
                        else if (wasAttributeName && !HasChildrenWithID(searchReplacementElement))
                        {
                            // An id-matched element with equal attributes and no id-bearing
                            // descendants is replaced whole, child content included.
                            matchingElement.ReplaceWith(searchReplacementElement);
                        }
                        else
                        {
                            //Recursive Call
                            ProcessXMLReplacementOverrides(matchingElement, searchReplacementElement);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when any descendant at any depth carries xml:id. The element's own attributes are
        /// not checked, and the search stops at the first hit.
        /// </summary>
        private bool HasChildrenWithID(XElement elementToCheck)
        {
            // Each child is checked for its own xml:id first, then recursed into.
            if(elementToCheck.Elements().Any(fe =>
            {
                return (fe.HasAttributes && fe.Attributes().Any(feA => feA.Name == XmlIdAttributeName)) || HasChildrenWithID(fe);
            }))
            {
                return true;
            }
            return false;
        }

        private bool HasEqualAttributeValues(XElement originalElement, XElement replacementElement)
        {
            // Defaults to true, so a missing element or one side without attributes counts as
            // equal.
            bool result = true;
            // With original null, or either element lacking attributes, no comparison is made and
            // the result stays true.
            if (originalElement?.HasAttributes == true && replacementElement?.HasAttributes == true)
            {
                int numberAttributesOriginalNode = originalElement.Attributes().Count();
                int numberAttributesReplacementNode = replacementElement.Attributes().Count();

                // A count mismatch is enough; for example, an extra replace-node marker makes the
                // counts differ.
                if (numberAttributesOriginalNode != numberAttributesReplacementNode)
                {
                    result = false;
                }
                else
                {
                    // Each override attribute must exist on the original by name with the same
                    // string value. Attribute order does not matter, and the equal counts make
                    // this a full match.
                    foreach (XAttribute replacementAtt in replacementElement.Attributes())
                    {
                        string attName = replacementAtt.Name.ToString();
                        XAttribute matchingOriginalAttribute = originalElement.Attributes().FirstOrDefault(fa => fa.Name.ToString() == attName);
                        // The first missing or differing attribute ends the loop.
                        if (matchingOriginalAttribute == null || replacementAtt.Value != matchingOriginalAttribute.Value)
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Initializes the multimedia files.
        /// </summary>
        private void InitializeMultiMediaFiles()
        {
            // Any failure is logged and swallowed, leaving _SoundFileList with whatever was added
            // before it.
            try
            {
                // Also overwrites _XmlPath with the data folder.
                this.ValidateXmlPath(DataFilesPath);

                // Trailing backslashes are trimmed so GetDirectoryName returns the parent of the
                // multimedia folder rather than the folder itself.
                string tempPath = MultiMediaFilePath.TrimEnd('\\');
                // For example, "root\media\" becomes "root\media" and then "root", so the sound
                // folder is looked up as a sibling of the multimedia folder.
                tempPath = Path.GetDirectoryName(tempPath);

                tempPath = Path.Combine(tempPath, MediaSoundFileFolder);
                DirectoryInfo fileDirectory = new DirectoryInfo(tempPath);
                if (fileDirectory.Exists)
                {
                    // Only files with the msnd extension are collected, by full path.
                    foreach (FileInfo file in fileDirectory.GetFiles(string.Format("*.{0}", "msnd")))
                    {
                        _SoundFileList.Add(file.FullName);
                    }
                }
                else
                {
                    // A missing sound folder is not an error; the list just stays unchanged.
                    CyveZoLogger.Instance.Log($"Directory Path = {fileDirectory.FullName} does not exists...", XPlatform.Logging.Interfaces.Category.Warning);
                }
            }
            catch (Exception ex)
            {
                // No rethrow, so startup continues without sound files.
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Loads SPD files from AppData folder
        /// </summary>
        private void LoadSpdFilesFromFolder(string datafolderPath, bool isPreviousVersion = true)
        {
            // For previous-version data a missing or invalid folder is logged and the method
            // returns. For current data the validation exception propagates to the caller.
            if (isPreviousVersion)
            {
                try
                {
                    ValidateXmlPath(datafolderPath);
                }
                catch (Exception ex)
                {
                    // Logged before the exception, to point at the missing older data folder.
                    CyveZoLogger.Instance.Log("================Build old Talrelio\\Solus or copy old UIData folder content to Talrelio\\Build\\Bin\\Framework\\Data===================================", XPlatform.Logging.Interfaces.Category.Info);
                    CyveZoLogger.Instance.LogException(ex);
                    return;
                }
            }
            else
            {
                // Sets _XmlPath to the validated folder, which the enumeration below reads.
                ValidateXmlPath(datafolderPath);
            }
            // Reads _XmlPath rather than the argument; ValidateXmlPath has just set it with a
            // trailing separator.
            DirectoryInfo fileDirectory = new DirectoryInfo(_XmlPath);
            CyveZoLogger.Instance.Log("Discovering SPD files in directory: " + fileDirectory.FullName, XPlatform.Logging.Interfaces.Category.Info);
            if (fileDirectory != null)
            {
                string spdExtension = string.Format(".{0}", FILE_EXT_SUPER_PRODUCT);
                // The extension check repeats the filter ignoring case, because a wildcard pattern
                // can also match longer extensions that begin with the same letters.
                IEnumerable<FileInfo> fileInfos = fileDirectory.GetFiles($"*{spdExtension}").Where(f => f.Extension.ToUpper() == spdExtension.ToUpper());
                foreach (FileInfo file in fileInfos)
                {
                    //Process AlgoPackages
                    CyveZoLogger.Instance.Log("SPD File Found: " + file.Name, XPlatform.Logging.Interfaces.Category.Info);
                    // Each file is opened and registered under its algo key; a load failure there
                    // propagates and stops discovery.
                    AddAlgoPackages(file.FullName, isPreviousVersion);
                }
                CyveZoLogger.Instance.Log("Discovery Complete.", XPlatform.Logging.Interfaces.Category.Info);
                // Only previous-version data loads products here; current data is loaded later per
                // algo through LoadCurrentSPDFile.
                if (isPreviousVersion)
                {
                    //Create an instance for the ConcurrentQueue Class
                    var exceptions = new ConcurrentQueue<Exception>();
                    //Load all the products that are defined in SPD files.
                    foreach (string algoName in _OldSWAlgoSpds.Keys)
                    {
                        // Errors per algo are queued instead of thrown, so one failing algo does
                        // not stop the others from loading.
                        Parallel.Invoke(() =>
                        {
                            //Within the parallel loop we need to Catch Exceptions
                            try
                            {
                                LoadProductData(algoName, _OldSWAlgoSpds[algoName]);
                            }
                            catch (Exception ex)
                            {
                                //and Store them for later use.
                                exceptions.Enqueue(ex);
                            }
                        });
                    }
                    //if there are any exceptions we're going to bubble them up
                    if (exceptions.Count > 0)
                    {
                        // All collected failures are raised together once every algo has been
                        // attempted.
                        throw new AggregateException(exceptions);
                    }
                }

            }

        }

        /// <summary>
        /// Adds the algo packages.
        /// </summary>
        private void AddAlgoPackages(string spdFileName, bool isPreviousVersion = true)
        {
            // Declared outside the try so the finally block can clear the parsed tree.
            XElement elemAlgoData = null;
            try
            {
                // A file that is not well-formed XML throws here and is rethrown after logging.
                elemAlgoData = System.Xml.Linq.XElement.Load(spdFileName);
                if (elemAlgoData != null)
                {
                    //Adding algo in key and spd name in data.
                    string sectionOne = isPreviousVersion ? elemAlgoData.Name.ToString() : elemAlgoData.Attribute(AlgoPackage)?.Value?.ToString();
                    // Previous-version files are keyed by their root element name; current files
                    // by the value of the attribute named by AlgoPackage. A current file without
                    // that attribute yields null and is skipped.
                    if (sectionOne != null)
                    {
                        //Check if current algo doesn't exist in dictionary collection
                        //return value = true, if the key is found
                        bool keyExists = isPreviousVersion ? _OldSWAlgoSpds.ContainsKey(sectionOne) : _SpdDataListCurrent.ContainsKey(sectionOne);
                        // The first file for a key creates its list; later files are appended, so
                        // each key maps to its files in discovery order. For example, two current
                        // files whose attribute value is P1 give _SpdDataListCurrent["P1"] =
                        // [first, second].
                        if (!keyExists)
                        {
                            //Create new string collection
                            List<string> spdList = new List<string>();
                            spdList.Add(spdFileName);
                            //Add key with algo name and value with its string collection
                            if (isPreviousVersion)
                            {
                                // Previous-version and current files go to separate dictionaries
                                // that never share keys or lists.
                                _OldSWAlgoSpds.Add(sectionOne, spdList);
                            }
                            else
                            {
                                _SpdDataListCurrent.Add(sectionOne, spdList);
                            }
                        }
                        else
                        {
                            //Get string collection using algo
                            List<string> spdList = isPreviousVersion ? _OldSWAlgoSpds[sectionOne] : _SpdDataListCurrent[sectionOne];
                            //Add spd file name in string collection
                            spdList.Add(spdFileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.Log("Unable to load Algo SPD " + spdFileName, XPlatform.Logging.Interfaces.Category.Error);
                CyveZoLogger.Instance.LogException(ex);
                // Rethrows with the original stack trace after logging.
                throw;
            }
            finally
            {
                // Only the file path is kept in the dictionary, so the parsed tree can be released
                // here.
                ClearXElementData(elemAlgoData);

            }
        }

        /// <summary>
        /// Clears the element data.
        /// </summary>
        /// <param name="elemAlgoData"></param>
        private void ClearXElementData(XElement elemAlgoData)
        {
            // Null input, such as a file that failed to load, is ignored.
            if (elemAlgoData != null)
            {
                // RemoveAll drops every child node and attribute of the element.
                elemAlgoData.RemoveAll();
                elemAlgoData = null;
            }
        }


        /// <summary>
        /// Validates the Xml path.
        /// </summary>
        /// <param name="path"></param>
        private DirectoryInfo ValidateXmlPath(string path)
        {
            // An empty string is rejected here; null passes this check, but Directory.Exists
            // returns false for it, so it ends in DirectoryNotFoundException.
            if (path != null && path.Length == 0)
            {
                throw new Exception("Xml file path cannot be empty.");
            }

            // The folder must already exist; it is not created.
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException($"The path specified [{path}] does not exists");
            }

            // Shared field: later calls overwrite it, and LoadSpdFilesFromFolder enumerates
            // whatever folder was validated last.
            _XmlPath = path;
            // Appends the platform separator only when missing, so "data" becomes "data" plus the
            // separator and an already terminated path is left alone.
            if (!_XmlPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
                _XmlPath = $"{_XmlPath}{Path.DirectorySeparatorChar}";

            DirectoryInfo directoryInfo = new DirectoryInfo(_XmlPath);
            if (directoryInfo == null)
            {
                throw new ArgumentNullException("info", $"The directory information for {_XmlPath} is null");
            }

            return directoryInfo;
        }
    }
}
