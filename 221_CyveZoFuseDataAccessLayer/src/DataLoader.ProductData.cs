using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Windows;

using CyveZo.Fuse.Support;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.IOUtils;

namespace CyveZo.Fuse.DataAccessLayer
{
    /// <summary>
    /// Implementation of IDataManager, used to load the session data in current session
    /// </summary>
    public sealed partial class DataLoader: CyveZo.Fuse.DataAccessLayerInterface.IDataAccessLayer
    {
        private void GetPreferencesElement(ref XElement preferencesElement, SourcePreference source)
        {
            List<Preference> filteredPreferences;

            // Takes a preference when it belongs to this source, has a source-specific default, or
            // is an enum with at least one value from this source. The cast assumes every
            // Enum-typed preference is a PreferenceEnum.
            filteredPreferences = Session.Instance.Preferences.FindAll(pref => pref.Source == source || pref.DefaultValues.ContainsKey(source) || (pref.Type == PreferenceDataType.ENUM && (pref as PreferenceEnum).Values.Find(prefv => prefv.Source == source) != null));

            // The caller's element is cleared and refilled, so any earlier children and attributes
            // are lost. It is passed by ref, but the method never replaces the reference.
            preferencesElement.RemoveAll();

            foreach (Preference pref in filteredPreferences)
            {
                try
                {
                    // Builds one <Pref> with ID, Type and DefaultValue. The default for this
                    // source is used when present, otherwise the general default. Booleans are
                    // written as "1"/"0", enums as the value ID, and other types with ToString. A
                    // Name child is added only when the preference has no Prescribing or Sales
                    // default. A type outside the four listed gives a null Type value, which makes
                    // the XAttribute constructor throw. A missing default or a non-PreferenceValue
                    // enum default throws NullReferenceException, which the catch below reports.
                    XElement prefElem = new XElement("Pref", new XAttribute("ID", pref.ID), new XAttribute("Type", pref.Type == PreferenceDataType.ENUM ? "Enum" : (pref.Type == PreferenceDataType.BOOL ? "Boolean" : (pref.Type == PreferenceDataType.INT ? "Int" : (pref.Type == PreferenceDataType.STRING ? "String" : null)))), pref.DefaultValues.ContainsKey(source) ? (new XAttribute("DefaultValue", (pref.Type == PreferenceDataType.BOOL ? Convert.ToBoolean(pref.DefaultValues[source] , System.Globalization.CultureInfo.InvariantCulture) ? "1" : "0" : pref.Type == PreferenceDataType.ENUM ? (pref.DefaultValues[source] as PreferenceValue).ID : pref.DefaultValues[source].ToString()))) : new XAttribute("DefaultValue", (pref.Type == PreferenceDataType.BOOL ? Convert.ToBoolean(pref.DefaultValue , System.Globalization.CultureInfo.InvariantCulture) ? "1" : "0" : pref.Type == PreferenceDataType.ENUM ? (pref.DefaultValue as PreferenceValue).ID : pref.DefaultValue.ToString())), !pref.DefaultValues.ContainsKey(SourcePreference.Prescribing) && !pref.DefaultValues.ContainsKey(SourcePreference.Sales) ? new XElement("Name", pref.Name.StringID > 0 ? new XAttribute("ID", pref.Name.StringID) : new XAttribute("DefaultValue", pref.Name.StringValue)) : null);

                    if (pref.Type == PreferenceDataType.ENUM)
                    {
                        PreferenceEnum enumPref = pref as PreferenceEnum;

                        // The <Values> block is written only for enums that have values from this
                        // source. Values from other sources are left out even when the preference
                        // itself is exported.
                        if (enumPref.Values.Exists(pv => pv.Source == source))
                        {
                            XElement valuesElem = new XElement("Values");

                            foreach (PreferenceValue value in enumPref.Values.Where(pv => pv.Source == source).ToList())
                            {
                                XElement valueElem = new XElement("Value", new XAttribute("ID", value.ID), new XElement("Name", value.Name.StringID > 0 ? new XAttribute("ID", value.Name.StringID) : new XAttribute("DefaultValue", value.Name.StringValue)));

                                // This is an exact type check, so subclasses of
                                // RulePreferenceValue do not get the rule attributes.
                                if (value.GetType() == typeof(RulePreferenceValue))
                                {
                                    RulePreferenceValue rpv = value as RulePreferenceValue;

                                    // Rule values also carry their base type and, when offsets
                                    // exist, one <Offset> per input level holding the curve pairs
                                    // as text.
                                    valueElem.Add(new XAttribute("Type", "RulePreference"), new XAttribute("BaseType", rpv.Type), rpv.Offsets != null ? new XElement("BaseOffset", rpv.Offsets.Select(offset => new XElement("Offset", new XAttribute("IL", offset.SoundInputLevel), GetString(offset.Pairs.ToCurvePairs())))) : null);
                                }

                                valuesElem.Add(valueElem);
                            }

                            prefElem.Add(valuesElem);
                        }
                    }

                    preferencesElement.Add(prefElem);
                }
                catch (NullReferenceException e)
                {
                    // Adds the preference ID to the exception source so the report shows which
                    // preference failed. The loop then goes on with the next preference, so one
                    // bad entry does not stop the export.
                    e.Source = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, Preference: {1} ", e.Source, pref.ID);

                    ExceptionHandler.HandleException(e);
                }
            }
        }
        private void RemoveApplicationClassAutoCreatedFolder()
        {
            try
            {
#pragma warning disable
                // Both folders are deleted recursively, and only if they exist. Any IO failure is
                // reported, not thrown.
                System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(DONOTUSEFOLDERPATH);
                if (info.Exists)
                {
                    info.Delete(true);
                }

                System.IO.DirectoryInfo info2 = new System.IO.DirectoryInfo(DONOTUSEFOLDERPATH2);
                if (info2.Exists)
                {
                    info2.Delete(true);
                }
#pragma warning disable
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #region IDataAccessLayer Members

        /// <summary>
        /// Gets/Sets a XElement to the root node of the data file
        /// </summary>
        /// <example>
        /// <code language="XML">
        /// <![CDATA[
        /// <ResponseOffsets BR="H" UL="H" SGrpType="H">
        ///    <SpeechWeightedNoise>
        ///        <StringId ID="3955">Speech Weighted Noise</StringId>
        ///        <Offsets>
        ///            <Block BL="0">
        ///                <Offset IL="50">        <Pair FR="0.25" MOD="0"/>...
        ///]]></code></example>
        public XElement xEleRORoot
        {
            get;
            set;
        }
        /// <summary>
        /// Returns true only when at least one response-offset file is listed and no exception
        /// escaped. With several files, each one overwrites xEleRORoot and the result, so the last
        /// file wins. The parameter is assigned by ref, but whatever LoadResponseOffsets caught
        /// internally is not reflected in the return value.
        /// </summary>
        public bool LoadResponseOffsetData(ref object ResponseOffsetObj, object filters)
        {
            bool result = false;
            IFilters productProfile = filters as IFilters;
            ResponseOffset responseOffsetObj = (ResponseOffset)ResponseOffsetObj;
            try
            {
                // An empty file list counts as an error. It is reported through the handler and
                // the method returns false.
                if (_DataList["ResponseOffsetData"].Count() != 0)
                {
                    foreach (string file in _DataList["ResponseOffsetData"])
                    {
                        xEleRORoot = XElement.Load(file);
                        ResponseOffsetObj = LoadResponseOffsets(productProfile);
                    }
                }
                else
                {
                    throw new DFuseException("Response Offset file missing", ExceptionSeverity.Intermediate);
                }
                result = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        private ResponseOffset LoadResponseOffsets(IFilters product)
        {

            ResponseOffset responseOffsetObj = new ResponseOffset();
            try
            {
                // Picks ResponseOffsets blocks whose BR filter matches the product's brand. The
                // query is deferred, so Count and First each evaluate it again.
                var brandRelated = from c in xEleRORoot.Elements("ResponseOffsets") where MatchesFilter(c, product.lBR, "BR") select new ResponseOffset { SpeechWeightedNoise = GetSpeechWeightedNoise(c.Element("SpeechWeightedNoise"), product) };

                // Exactly one brand block must match. Zero matches also throws, even though the
                // message only mentions more than one. After the error is handled, an empty
                // ResponseOffset is returned.
                if (brandRelated.Count() != 1)
                {
                    throw new DFuseException("ResponseOffset file error, more than one set of data exist for the current brand", ExceptionSeverity.Intermediate);
                }
                return brandRelated.First();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return responseOffsetObj;
        }


        private SpeechWeightedNoise GetSpeechWeightedNoise(XElement xEleSWN, IFilters product)
        {
            SpeechWeightedNoise retVal = null;
            try
            {
                // A missing StringId or Offsets element throws. The error is handled and this
                // returns null.
                retVal = new SpeechWeightedNoise()
                {
                    SpeechWeightedNoiseName = GetObjectName(xEleSWN.Element("StringId").Value),
                    Offsets = GetOffsets(xEleSWN.Element("Offsets"), "ResponseOffsetData", product)
                };
            }
            catch (Exception ex) { ExceptionHandler.HandleException(ex); }

            return retVal;

        }
        /// <summary>
        /// Returns false when the file is missing or parsing fails. Both cases are logged or
        /// handled, not thrown. NameId, MeasId, MeasUnitId, SpecType and Value are required
        /// attributes. The three flags default to false, and bool.Parse rejects anything other than
        /// true or false.
        /// </summary>
        public bool LoadSpecifications(object productObj)
        {
            Product currentProduct = productObj as Product;
            try
            {

                if (File.Exists(currentProduct.SpecificationFile))
                {
                    // The query is deferred, so parsing actually happens inside the foreach below,
                    // still within this try block.
                    IEnumerable<Specification> specifications = from specification in XDocument.Load(currentProduct.SpecificationFile).Root.Descendants("Specification")
                                                                select new Specification(specification.Attribute("NameId").Value,
                                                                                        specification.Attribute("MeasId").Value,
                                                                                        specification.Attribute("MeasUnitId").Value,
                                                                                        specification.Attribute("SpecType").Value,
                                                                                        specification.Attribute("Value").Value,
                                                                                        specification.Attribute("IsMaxMPO") != null ? bool.Parse(specification.Attribute("IsMaxMPO").Value) : false,
                                                                                        specification.Attribute("IsTestModeSpec") != null ? bool.Parse(specification.Attribute("IsTestModeSpec").Value) : false,
                                                                                        specification.Attribute("IsWirelessSpec") != null ? bool.Parse(specification.Attribute("IsWirelessSpec").Value) : false);


                    // Replaces any specifications loaded earlier for this product.
                    currentProduct.Specifications = new Specifications();
                    // Note: Bypassing filters properties Brands and ModelType as per spec: Specification Filter bypass
                    bool foundNotWirelessSpec =false, foundWirelessSpec=false;
                    foreach (var specification in specifications)
                    {
                        if(specification.Name != null)
                        { 
                            // Tracks whether string ID 3827 shows up in both a wireless and a
                            // non-wireless variant.
                            if (specification.Name.StringID.ToString() == "3827")
                            {
                                if (specification.IsWirelessSpec)
                                {
                                    foundWirelessSpec = true;
                                }
                                else
                                {
                                    foundNotWirelessSpec = true;
                                }
                            }
                        }
                        currentProduct.Specifications.Add(specification);
                    }
                    // Duplicates are pruned only when both variants exist. This keeps the one that
                    // matches the product's IsWireless. If only one variant exists, it is kept
                    // whatever the product type.
                    if(foundNotWirelessSpec && foundWirelessSpec)
                    {
                        // Remove any spec Max over MPO that doesn't match what processing requires.
                        currentProduct.Specifications.RemoveAll(p => p.IsWirelessSpec != currentProduct.IsWireless && p.Name != null && p.Name.StringID.ToString() == "3827");

                    }
                }
                else
                {
                    Logger.LogData("spec file doesn't exist " + currentProduct.SpecificationFile);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Gets the current algo package.
        /// </summary>
        /// <value>A string value representing the current algo package the data loader is working with.</value>
        private string CurrentAlgoPackage { get { return _CurrentAlgoPackage; } }

        /// <summary>
        /// Gets the root element of the data file currently being processed.
        /// </summary>
        /// <value>The root element of the data file currently being processed.</value>
        private XElement RootElement { get { return _RootElement; } }

        /// <summary>
        /// Adds a new algo package to the collection.
        /// </summary>
        /// <param name="data">The algo package to add.</param>
        /// <param name="spdFileName">Algo package configuration file name.</param>
        public void AddAlgoPackage(XElement data, string spdFileName)
        {

            // A null configuration node is ignored silently.
            if (data == null)
            {
                return;
            }

            // The key is the root element name, with any non-empty FileId appended. For example,
            // root "Pkg" with FileId "2" is registered as "Pkg2". This lets one data file serve
            // several package definitions.
            string algoPackageName = data.Name.ToString();
            bool addToExtended = false;

            // This section of code has to do with supporting one set of data file to be shared between multiple algo package definitions.
            // A non-empty FileId attribute on the configuration file node makes the package name unique and marks it as an extended package.
            XAttribute fileIdAttribute = data.Attribute("FileId");

            if (fileIdAttribute != null)
            {
                string fileIdValue = string.Empty;
                fileIdValue = fileIdAttribute.Value;
                if (!string.IsNullOrEmpty(fileIdValue))
                {
                    algoPackageName = algoPackageName + fileIdValue;
                    addToExtended = true;
                }
            }

            // Registering the same name again replaces the file path. The last registration wins.
            if (_AlgoPackages.ContainsKey(algoPackageName))
            {
                _AlgoPackages.Remove(algoPackageName);
            }

            _AlgoPackages.Add(algoPackageName, spdFileName);
            // Extended packages are also tracked separately so bulk loading can skip them.
            if (addToExtended)
            {
                if (_ExtendedAlgoPackages.ContainsKey(algoPackageName))
                {
                    _ExtendedAlgoPackages.Remove(algoPackageName);
                }
                _ExtendedAlgoPackages.Add(algoPackageName, spdFileName);
            }
        }

        public List<long> GetProgramFeaturesByProduct(object productObj)
        {
            Product currentProduct = productObj as Product;
            if (currentProduct == null)
            {
                return new List<long>();
            }

            // Switches packages only when the product's package is registered. Otherwise it reads
            // whatever package is current. It assumes a package has already been loaded, because a
            // null RootElement throws here.
            if (RootElement.Name != currentProduct.AlgoPackage && _AlgoPackages.ContainsKey(currentProduct.AlgoPackage))
            {
                SetCurrentAlgoPackage(currentProduct.AlgoPackage);
            }

            List<XElement> programFeaturesElements = RootElement.Descendants("ProgramFeatures").ToList();
            List<long> progamFeatureIds = new List<long>();

            // Looks at every direct child of every ProgramFeatures element. Children that match no
            // filter return long.MinValue and are left out.
            foreach (XElement subElement in programFeaturesElements.Elements())
            {
                long pfId = GetStringIdByFilter(subElement, currentProduct.lPP, currentProduct.lFF);
                if (pfId != long.MinValue)
                {
                    progamFeatureIds.Add(pfId);
                }
            }
            return progamFeatureIds;
        }

        /// <summary>
        /// long.MinValue means not found. With no PP or FF attribute on the element, the StringId
        /// text is used directly. Otherwise each StringId child is tested, and the last one that
        /// matches both filters wins. A missing StringId or non-numeric text throws.
        /// </summary>
        public long GetStringIdByFilter(XElement xSubEle, System.Numerics.BigInteger pp, System.Numerics.BigInteger ff)
        {
            long id = long.MinValue;

            if (xSubEle.Attribute("PP") == null && xSubEle.Attribute("FF") == null)
            {
                id = long.Parse(xSubEle.Element("StringId").Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                foreach (XElement elem in xSubEle.Element("StringId").Elements())
                {
                    if (MatchesFF(elem, ff) && MatchesPP(elem, pp))
                    {
                        id = long.Parse(elem.Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Sets the current algo package for use.
        /// </summary>
        /// <param name="name">The name of the root element representing the algo package to be set.</param>
        /// <remarks>
        /// This method checks to ensure that the named algo package exists in the collection and then sets that the root element, by name (<i>name</i>), as the current project to work with.
        /// </remarks>
        private void SetCurrentAlgoPackage(string name)
        {
            // Null, blank, or the name already current do nothing, so repeated calls do not reload
            // the file. An unregistered name throws KeyNotFoundException from the dictionary. By
            // then _CurrentAlgoPackage has already changed and the old root has been cleared.
            if (!string.IsNullOrWhiteSpace(name) && _CurrentAlgoPackage != name)
            {
                // Release Current.
                if (_RootElement != null)
                {
                    // Empties the old tree in place rather than dropping the reference. Any
                    // element taken from it earlier becomes empty as well.
                    ClearXElementData(_RootElement);
                }

                _CurrentAlgoPackage = name;

                // load new
                string algoPackageFile = _AlgoPackages[_CurrentAlgoPackage];
                // XElement.Load throws on a bad file rather than returning null.
                _RootElement = XElement.Load(algoPackageFile);

                if (RootElement == null)
                {
                    throw new DFuseException(string.Format("Unable to Find the SuperData Element for the " +
                                                           "specified algo package [{0}]", name), ExceptionSeverity.Intermediate);
                }
            }
        }

        private void ClearXElementData(XElement elemAlgoData)
        {
            // all uses acquire through method accessor, don't change existing references
            if (elemAlgoData != null)
            {
                elemAlgoData.RemoveAll();
                // This only clears the local parameter. The caller's field still points to the
                // now-empty element.
                elemAlgoData = null;
            }
        }

        /// <summary>
        /// Helper method used to load the less-resource intensive load configuration options.
        /// </summary>
        /// <remarks>
        /// These options include:
        /// <list type="bullet">
        /// <item>Cable type</item>
        /// <item>Battery Type</item>
        /// <item>Driver Type</item>
        /// <item>Boolean flags such as Product Support for Pediatric and E2E processing</item>
        /// <item>FormFactor Base and Type</item>
        /// <item>Boolean flags such as Product wireless capabilities and type of wireless supported</item>
        /// <item>Product canvas picture references</item>
        /// <item>Product option values for primary/alternate pin numbers</item>
        /// <item>Product specification file location</item>
        /// <item>Accelerometer orientation references</item>
        /// <item>Icon reference values</item>
        /// <item>Control handle minimum/middle/maximum values</item>
        /// </list>
        /// In addition to the provided options, this method also loads calibration settings.
        /// </remarks>
        private void LoadPartialInitData()
        {
            // This runs in the same order as LoadInitData but leaves out accessories and marketing
            // features. Those are loaded on request through LoadProductData. Every step assumes
            // RootElement has a ProductData element.
            LoadSimpleObjectType("FormFactorType", "CORFIG");
            LoadSimpleObjectType("Cable", "Cable");
            LoadSimpleObjectType("Battery", "Battery");
            LoadPropertyType("PediatricSupported", "PediatricSupported");
            LoadPropertyType("E2ESupported", "E2ESupported");
            LoadPropertyType("Driver", "Driver");
            LoadPropertyType("FormFactorBase", "AidType");
            LoadPropertyType("FormFactorType", "FormFactorType");
            LoadPropertyType("NeedBattery", "NeedBattery");
            LoadPropertyType("MainPicturePath", "MainPicturePath");
            LoadPropertyType("InEarPicturePath", "InEarPicturePath");
            LoadDeviceCalibrationSetup();
            LoadProductOptions();
            LoadPropertyType("GainHandleMax", "GainHandleMax");
            LoadPropertyType("GainHandleMid", "GainHandleMid");
            LoadPropertyType("GainHandleMin", "GainHandleMin");
            LoadPropertyType("ClassifierHandles", "ClassifierHandles");
            LoadPropertyType("ProductSpecs", "SpecificationFile");
            LoadAnimations();
            LoadPropertyType("IsWireless", "IsWireless");
            LoadPropertyType("MSGGainClampingOffset", "MSGGainClampingOffset");
            LoadPropertyType("MFISupportLevel", "MFISupportLevel");
            LoadPropertyType("ShellType", "ShellType");
            LoadPropertyType("InSituEnabled", "InSituEnabled");
            LoadPropertyType("SafeFitMPOEnabled", "SafeFitMPO");
            LoadPropertyType("ShouldValidateVent", "ShouldValidateVent");

            LoadDaiDisableAutoJumpInfo(); // DST-157
        }

        /// <summary>
        /// Helper method used to load the configuration options upon initial load of the algo package file.
        /// </summary>
        /// <remarks>
        /// These options include:
        /// <list type="bullet">
        /// <item>Cable type</item>
        /// <item>Battery Type</item>
        /// <item>Driver Type</item>
        /// <item>FormFactor Base and Type</item>
        /// <item>Boolean flags such as Product Support for Pediatric and E2E processing</item>
        /// <item>Boolean flags such as Product wireless capabilities and type of wireless supported</item>
        /// <item>Product canvas picture references</item>
        /// <item>Product option values for primary/alternate pin numbers</item>
        /// <item>Product specification file location</item>
        /// <item>Accelerometer orientation references</item>
        /// <item>Icon reference values</item>
        /// <item>Control handle minimum/middle/maximum values</item>
        /// </list>
        /// In addition to the provided options, this method also loads the supported accessories, supported market features, and calibration settings.
        /// </remarks>
        private void LoadInitData()
        {
            // A failure in any step skips all the steps after it. The whole call is wrapped,
            // unlike LoadPartialInitData.
            try
            {
                LoadSimpleObjectType("FormFactorType", "CORFIG");
                LoadSimpleObjectType("Cable", "Cable");
                LoadSimpleObjectType("Battery", "Battery");
                LoadPropertyType("Driver", "Driver");
                LoadPropertyType("FormFactorBase","AidType");
                LoadPropertyType("FormFactorType", "FormFactorType");
                LoadPropertyType("NeedBattery", "NeedBattery");
                LoadPropertyType("MainPicturePath", "MainPicturePath");
                LoadPropertyType("InEarPicturePath", "InEarPicturePath");

                LoadDeviceCalibrationSetup();
                LoadProductOptions();
                LoadPropertyType("GainHandleMax", "GainHandleMax");
                LoadPropertyType("GainHandleMid", "GainHandleMid");
                LoadPropertyType("GainHandleMin", "GainHandleMin");
                LoadPropertyType("ClassifierHandles", "ClassifierHandles");
                LoadPropertyType("ProductSpecs", "SpecificationFile");
                LoadAnimations();
                LoadPropertyType("IsWireless", "IsWireless");
                LoadPropertyType("MSGGainClampingOffset", "MSGGainClampingOffset");
                LoadPropertyType("MFISupportLevel", "MFISupportLevel");
                LoadPropertyType("ShellType", "ShellType");
                LoadPropertyType("InSituEnabled", "InSituEnabled");
                LoadPropertyType("PediatricSupported", "PediatricSupported");
                LoadPropertyType("E2ESupported", "E2ESupported");
                LoadPropertyType("SafeFitMPOEnabled", "SafeFitMPO");                
                LoadPropertyType("ShouldValidateVent", "ShouldValidateVent");
                LoadSupportedAccessories(null);
                LoadMarketingFeatures(null);         
                LoadDaiDisableAutoJumpInfo(); // DST-157
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }


        /// <summary>
        /// Method to load upon request the Open vs. Closed Fitting Range data.
        /// </summary>
        /// <param name="productObj">An object representing an instance of the current product.</param>
        /// <param name="isClosed">Value representing if closed fitting range is set.</param>
        /// <remarks>
        /// This method is added to support lazy load scenarios for Fitting Range data and to ensure that all property values are properly set.
        /// </remarks>
        public void LoadFittingRangeValues(object productObj, bool isClosed)
        {
            Product currentProduct = productObj as Product;

            // Does nothing for a null product or a blank package name. Otherwise it first makes
            // the product's package current, which can reload the package file.
            if (currentProduct != null && !string.IsNullOrWhiteSpace(currentProduct.AlgoPackage))
            {
                SetCurrentAlgoPackage(currentProduct.AlgoPackage);

                if (isClosed)
                {
                    // Assumes ProductData and FittingRange both exist. Either one missing throws
                    // NullReferenceException.
                    if (RootElement.Element("ProductData").Element("FittingRange").Element("ClosedFittingRange") != null)
                    {
                        LoadPropertyType("ClosedFittingRange", "ClosedFittingRangeValues", currentProduct);
                    }
                }
                else
                {
                    if (RootElement.Element("ProductData").Element("FittingRange").Element("OpenFittingRange") != null)
                    {
                        // An OpenFittingRange element with empty text is treated as absent.
                        if (!String.IsNullOrEmpty(RootElement.Element("ProductData").Element("FittingRange").Element("OpenFittingRange").Value))
                        {
                            LoadPropertyType("OpenFittingRange", "OpenFittingRangeValues", currentProduct);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to load upon request a specific item or element
        /// </summary>
        /// <param name="productObj">An object representing an instance of the current product.</param>
        /// <param name="xmlEleName">The element node name to load.</param>
        /// <param name="productProperty">The property to use when setting the value in the product object.</param>
        public void LoadProductData(object productObj, string xmlEleName, string productProperty)
        {
            Product currentProduct = productObj as Product;

            if (currentProduct != null && !string.IsNullOrWhiteSpace(currentProduct.AlgoPackage))
            {
                SetCurrentAlgoPackage(currentProduct.AlgoPackage);

                switch (xmlEleName)
                {
                    case "SupportedAccessories":
                        LoadSupportedAccessories(currentProduct);
                        break;

                    case "MarketingFeatures":
                        LoadMarketingFeatures(currentProduct);
                        break;

                    default:
                        LoadPropertyType(xmlEleName, productProperty, currentProduct);
                        break;
                }
            }
        }

        /// <summary>
        /// Helper method used to load the fitting range node elements Open vs. Closed.
        /// </summary>
        private void LoadFittingRangeData()
        {
            // Applies to all products, unlike LoadFittingRangeValues, which targets one product.
            // It has the same structural assumptions about ProductData and FittingRange.
            if (RootElement.Element("ProductData").Element("FittingRange").Element("ClosedFittingRange") != null)
            {
                LoadPropertyType("ClosedFittingRange", "ClosedFittingRangeValues");
            }
            if (RootElement.Element("ProductData").Element("FittingRange").Element("OpenFittingRange") != null)
            {
                if (!String.IsNullOrEmpty(RootElement.Element("ProductData").Element("FittingRange").Element("OpenFittingRange").Value))
                {
                    LoadPropertyType("OpenFittingRange", "OpenFittingRangeValues");
                }
            }
        }

        /// <summary>
        /// Loads data for the current algo package.
        /// </summary>
        /// <remarks>
        /// This method sets the current algo-package, loads the available product options, calls the method to load the default set of product data,
        ///  and adds the algo-package identification to a list of loaded items.
        /// </remarks>
        private void LoadAlgoProductData(string algoPackage)
        {
            Logger.LogTimeStudyStart("LoadAlgoProductData");
            // Each registered package loads at most once. Unregistered packages are ignored. A
            // package with no ProductData still has its filter loaded and is marked as loaded.
            if (_AlgoPackages.ContainsKey(algoPackage) && !_LoadedAlgoPackages.ContainsKey(algoPackage))
            {
                SetCurrentAlgoPackage(algoPackage);
                LoadProductsFilter();
                if (RootElement.Element("ProductData") != null)
                {
                    LoadPartialInitData();
                }
                // Key and value are the same. The dictionary is used only for lookups.
                _LoadedAlgoPackages.Add(algoPackage, algoPackage);
            }
            Logger.LogTimeStudyEnd("LoadAlgoProductData" , "initial product data load time For Algo Package." + algoPackage);
        }

        /// <summary>
        /// Loads data by updating all available algo packages in the collection.
        /// </summary>
        /// <returns>True if all algo packages are successfully loaded.</returns>
        /// <remarks>
        /// This method loops through the algo package list and calls the method to LoadAlgoProductData. True is returned upon success.
        /// </remarks>
        private bool LoadAlgoProductData()
        {
            Logger.LogData("### Loading Algo product data");

            try
            {
                // Goes through packages in reverse order of enumeration. ToList takes a snapshot,
                // so loading cannot change the sequence while it runs. Extended packages are
                // skipped because their data is shared with a base package.
                foreach (var item in _AlgoPackages.Reverse().ToList())
                {
                    if (_ExtendedAlgoPackages.ContainsKey(item.Key))
                    {
                        continue;
                    }
                    LoadAlgoProductData(item.Key);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            // Always returns true. A failure is only reported, and any packages after the failing
            // one stay unloaded.
            return true;
        }

        /// <summary>
        /// Gets data ObjectName object for the value provided.
        /// </summary>
        /// <param name="value">The string id value to look for.</param>
        /// <returns>A <c>ObjectName</c> object set with the string id and text value retrieved from the string service.</returns>
        public ObjectName GetObjectName(string value)
        {
            return strManager.GetString(value);
        }

        /// <summary>
        /// Gets a delimited string of names retrieved from the string service.
        /// </summary>
        /// <param name="value">A semi-colon separated list of string id values.</param>
        /// <returns>A string of the related values retrieved from the string service.</returns>
        public string GetDeliminatedName(string value)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(value))
            {
                // Empty segments are skipped and spaces around IDs are trimmed. For example, "12;
                // 34;" gives the names for 12 and 34 joined as "name12;name34".
                foreach (string strId in value.Split(';').ToList())
                {
                    if (!string.IsNullOrEmpty(strId))
                    {
                        result = result + GetObjectName(strId.Trim(' ')) + ";";
                    }
                }
                // Also trims semicolons belonging to the names themselves at either end.
                result = result.Trim(';');
            }

            return result;
        }

        /// <summary>
        /// Gets the XML attribute value for the node specified.
        /// </summary>
        /// <param name="xmlElement">The specified node to look for the iteration count attribute related to the test-book wizard test.</param>
        /// <returns>The iteration count value for the specified node.</returns>
        public int GetTBWRunTimeFilterType(XElement xmlElement)
        {
            // A missing element or attribute, or text that is not an integer, all give 0.
            if (xmlElement == null ||
                xmlElement.Attribute("RunTimeFilter") == null ||
                xmlElement.Attribute("RunTimeFilter").Value == null)
            {
                return 0;
            }

            int type;

            if (!int.TryParse(xmlElement.Attribute("RunTimeFilter").Value, out type))
            {
                return 0;
            }

            return type;
        }

        /// <summary>
        /// Helper method used to perform SimpleObject data load for the provided element and product property.
        /// </summary>
        /// <param name="xmlEleName">The element node name to load.</param>
        /// <param name="ProductProperty">The property to use when setting the value in the product object.</param>
        private void LoadSimpleObjectType(string xmlEleName, string ProductProperty , Product p = null)
        {
            XElement elem = RootElement.Element("ProductData").Element(xmlEleName);
            // Elements() never returns null, so only a missing element leads to the early return.
            // A missing ProductData throws before this point.
            if ((elem == null) || (elem.Elements() == null))
            {
                return;
            }
            try
            {
                foreach (XElement subEle in elem.Elements())
                {
                    // The FF filter picks which products receive this entry. PP is used only to
                    // choose the string ID.
                    System.Numerics.BigInteger ff = GetFilterValue(subEle, "FF");

                    ObjectName objName = null;
                    if (subEle.Element("StringId") != null)
                    {
                        System.Numerics.BigInteger pp = GetFilterValue(subEle, "PP");
                        long id = GetStringIdByFilter(subEle, pp, ff);

                        if (id != long.MinValue)
                        {
                            // objName stays null when there is no StringId or no filter matched,
                            // so the target property is then set to null.
                            objName = GetObjectName(id.ToString());
                        }
                    }
                   
                        // Later entries overwrite earlier ones for products they share.
                        foreach (Product product in GetProductsList(ff, -1))
                        {
                            if (ProductProperty == "CORFIG")
                            {
                                product.CORFIG = new HIStyle
                                {
                                    ID = subEle.Name.ToString(),
                                    Name = objName
                                };
                            }
                            else
                            {
                                // Uses reflection, so ProductProperty must name a settable public
                                // property that accepts an ObjectName. Otherwise this throws and
                                // the remaining entries are skipped.
                                product.GetType().GetProperty(ProductProperty).SetValue(product, objName, null);
                            }
                        }                    
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Helper method used to perform SimpleObject data load for the provided element and product property of a known product.
        /// </summary>
        /// <param name="xmlEleName">The element node name to load.</param>
        /// <param name="ProductProperty">The property to use when setting the value in the product object.</param>
        /// <param name="p">The specified product object to use when setting the properties.</param>
        private void LoadPropertyType(string xmlEleName, string ProductProperty, Product p)
        {
            string filters = string.Empty;
            XElement elem = GetPropertyElement(xmlEleName, out filters);

            if ((elem == null) || (elem.Elements() == null))
            {
                return;
            }
            try
            {
                foreach (XElement subEle in elem.Elements())
                {
                    System.Numerics.BigInteger pp = GetFilterValue(subEle, "PP");
                    System.Numerics.BigInteger ff = GetFilterValue(subEle, "FF");

                    // Only entries whose FF and PP filters match this product are applied. Other
                    // element names are ignored in this overload.
                    if (MatchesFF(p, ff) && MatchesPP(p, pp))
                    {                        
                        switch (xmlEleName)
                        {
                            case "ClosedFittingRange":
                            case "OpenFittingRange":
                                // The whole parent element is passed in, not the matching child.
                                SetFittingRange(xmlEleName, elem, p);
                                break;

                            case "Conversions":
                                SetConversionProperties(subEle, p);
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Helper method used to perform SimpleObject data load for the provided element and product property.
        /// </summary>
        /// <param name="xmlEleName">The element node name to load.</param>
        /// <param name="ProductProperty">The property to use when setting the value in the product object.</param>
        private void LoadPropertyType(string xmlEleName, string ProductProperty)
        {
            string filters = string.Empty;
            XElement elem = GetPropertyElement(xmlEleName, out filters);

            if ((elem == null) || (elem.Elements() == null))
            {
                return;
            }
            try
            {
                foreach (XElement subEle in elem.Elements())
                {
                    System.Numerics.BigInteger pp = GetFilterValue(subEle, "PP");
                    System.Numerics.BigInteger ff = GetFilterValue(subEle, "FF");

                    // Conversions are applied without a product. Other entries go to every product
                    // that the entry's FF and PP filters select.
                    if (xmlEleName == "Conversions")
                    {
                        SetConversionProperties(subEle, null);
                    }
                    else
                    {
                        foreach (Product product in GetProductsList(ff, pp))
                        {
                            switch (xmlEleName)
                            {
                                case "ClosedFittingRange":
                                case "OpenFittingRange":
                                    // Runs once for each matching child and product, each time
                                    // with the whole parent element.
                                    SetFittingRange(xmlEleName, elem, product);
                                    break;

                                default:
                                    SetBasicPropertyInfo(xmlEleName, ProductProperty, product, subEle, filters);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }
        #endregion
    }
}
