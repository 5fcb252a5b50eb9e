/*
 * Builds an active product's runtime data from the current algo package's XML tree.
 * LoadActiveProductData drives it, calling loaders in a fixed order (DAI slots, input levels,
 * environments, features, programs, accessory programs, ADL data, in-situ dome type) that each
 * read "ProductData" children and keep only elements that match the product's PP and FF filters.
 * Every loader first calls SetCurrentAlgoPackage, so RootElement always points at the product's
 * package before it is read. Most methods catch their own exceptions, pass them to
 * ExceptionHandler and return a false flag or a partly filled result rather than throwing. Static
 * helpers build wizard feature changes, parse typed feature values and fill in missing
 * fitting-range frequencies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainFeatures;
using System.Globalization;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.DataAccessLayerInterface;
using CyveZo.Fuse.Library.IOUtils;
using System.Xml.Linq;
using System.Xml.XPath;
using CyveZo.Fuse.TextBaseWizard;

namespace CyveZo.Fuse.DataAccessLayer
{
    public sealed partial class DataLoader : IDataAccessLayer
    {
        #region Private Methods
        /// <summary>
        /// Maps the given fitting ranges onto a fixed grid of nine frequencies and returns them in
        /// grid order. Entries at other frequencies, such as 800, are dropped. A missing grid
        /// frequency is filled only when its two neighbours agree on both limits. Example: 500 (min
        /// 10, max 40) and 1000 (min 10, max 40) with no 750 gives a 750 entry with 10/40, but if
        /// 1000 had max 50 then 750 would be left out.
        /// </summary>
        static List<FittingRangeValue> ExtrapolateFittingRange(List<FittingRangeValue> lsFV)
        {
            long[] lsFrequencies = new long[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };
            List<FittingRangeValue> lsExtraFV = new List<FittingRangeValue>();

            

            foreach (long freq in lsFrequencies)
            {
                // A Frequency of 0 marks "nothing to add"; it stays 0 unless a value is found or
                // filled in, and the check at the end of the loop drops it.
                FittingRangeValue frNew = new FittingRangeValue() { Frequency = 0 };

                if (!lsFV.Any(p => p.Frequency == freq))
                {
                    try
                    {
                        // The lowest and highest grid frequencies (250 and 6000) have only one
                        // neighbour, so when they are missing they are never filled in.
                        if (freq != lsFrequencies.Min() && freq != lsFrequencies.Max())
                        {
                            // If there is no value for the frequency, the nearest lower and the nearest higher neighbour are looked up.
                            // When both neighbours have the same min and max, a new value is inserted for the frequency
                            // with those min and max values.
                            var vOneLessThanSearchedFrequency = lsFV.FindLast(p => p.Frequency < freq);
                            // FindLast and First give the nearest neighbours only when lsFV is
                            // sorted by ascending Frequency. If no entry lies above, First throws,
                            // and the catch skips this frequency.
                            var vOneHigherThanSearchedFrequency = lsFV.First(p => p.Frequency > freq);
                            if (vOneLessThanSearchedFrequency.MinValue == vOneHigherThanSearchedFrequency.MinValue
                                    && vOneLessThanSearchedFrequency.MaxValue == vOneHigherThanSearchedFrequency.MaxValue)
                            {
                                frNew.Frequency = freq;
                                frNew.MinValue = vOneLessThanSearchedFrequency.MinValue;
                                frNew.MaxValue = vOneLessThanSearchedFrequency.MaxValue;
                            }
                        }
                    }
                    catch
                    {
                        // Any failure while looking up neighbours only drops this grid frequency;
                        // the remaining frequencies are still processed.
                        continue;
                    }
                }
                else
                {
                    // An existing value is taken as is. If the input has duplicates at this
                    // frequency, the first one wins.
                    frNew = lsFV.First(p => p.Frequency == freq);
                }

                if (frNew.Frequency != 0) { lsExtraFV.Add(frNew); }
            }
            return lsExtraFV;
        }
        #endregion

        #region DataAccessLayerService Members
        /// <summary>
        /// Loads the active product data.
        /// </summary>
        /// <param name="ActiveProductObj">The active product obj.</param>
        /// <returns></returns>
        public bool LoadActiveProductData(ref Object ActiveProductObj)
        {
            // Starts true and turns false only when an exception reaches this method. The
            // sub-loaders' bool results are not checked, and the shown ones catch their own
            // exceptions.
            bool bSuccess = true;
            string timeStudyName = string.Empty;
            ActiveProduct activeProductObj = null;
            try
            {
                activeProductObj = ActiveProductObj as ActiveProduct;
                if (activeProductObj != null)
                {
                    // The time-study key ends with the ear side, so left and right loads are timed
                    // under separate names. The same key must be passed to LogTimeStudyEnd.
                    timeStudyName = this.NoSpaces("Active product data load time") + (activeProductObj.EarSide == EarSide.LEFT_EAR ? "Left Side" : "Right Side");
                    Logger.LogTimeStudyStart(timeStudyName);
                    // The order matters for later steps. For example, DAI slot config writes into
                    // AvailablePrograms, and environments are in place before features and
                    // programs are loaded.
                    this.LoadDAISlotsConfigurationData(ref ActiveProductObj);
                    this.LoadInputLevelData(ref ActiveProductObj);
                    this.LoadEnvironmentData(ref ActiveProductObj);
                    this.LoadFeatureData(ref ActiveProductObj);
                    this.LoadProgramData(ref ActiveProductObj);
                    this.LoadAccessoryPrograms(ref ActiveProductObj);
                    this.LoadADLData(ref ActiveProductObj);
                    this.LoadInSituDomeType(ref ActiveProductObj);
                }
            }
            catch (Exception e)
            {
                bSuccess = false;
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                // Runs on success and on failure alike, so the HI dirty flags are cleared even
                // after a partial load.
                Session.Instance.ClearAllDirtyFlags(DirtyFlag.HI);
                // The end of the time study is logged only when a start was logged, which happens
                // only when the object was an ActiveProduct.
                if (activeProductObj != null)
                {
                    Logger.LogTimeStudyEnd(timeStudyName, "Active product data load time");
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Loads the input level data.
        /// </summary>
        /// <param name="ActiveProductObj">The active product obj.</param>
        /// <returns></returns>
        public bool LoadInputLevelData(ref Object ActiveProductObj)
        {
            bool bSuccess = false;
            // A non-ActiveProduct argument becomes null here. The first dereference then throws
            // inside the try, and the method returns false.
            ActiveProduct activeProductObj = ActiveProductObj as ActiveProduct;

            try
            {
                this.SetCurrentAlgoPackage(activeProductObj.ProductStore.AlgoPackage);
                XElement vElement = RootElement.Element("ProductData").Element("InputLevels");
                // The list is reset before filling, so a reload replaces the levels instead of
                // adding to them.
                if (activeProductObj.InputLevels == null)
                {
                    activeProductObj.InputLevels = new List<InputLevels>();
                }
                else
                {
                    activeProductObj.InputLevels.Clear();
                }
                foreach (XElement entry in vElement.Elements().Where((XElement e) => MatchesFF(e, activeProductObj.ProductStore) && MatchesPP(e, activeProductObj.ProductStore)))
                {
                    // Enum.Parse needs an exact InputLevels member name. An unknown value throws,
                    // the method returns false, and the list keeps only the levels parsed before
                    // it.
                    InputLevels vInputLevel = (InputLevels)Enum.Parse(typeof(InputLevels), entry.Value);
                    activeProductObj.InputLevels.Add(vInputLevel);
                }
                bSuccess = true;
            }
            catch (Exception exceptionObj)
            {
                ExceptionHandler.HandleException(exceptionObj);
            }
            return bSuccess;
        }

        /// <summary>
        /// Loads the DAI slots config data.
        /// </summary>
        /// <param name="ActiveProductObj">The active product obj.</param>
        /// <returns></returns>
        public bool LoadDAISlotsConfigurationData(ref Object ActiveProductObj)
        {
            // A hard cast: a non-ActiveProduct argument throws InvalidCastException here, outside
            // the try, so the exception reaches the caller.
            ActiveProduct activeProductObj = (ActiveProduct)ActiveProductObj;

            bool bSucess = false;
            try
            {
                this.SetCurrentAlgoPackage(activeProductObj.ProductStore.AlgoPackage);
                XElement vElement = RootElement.Element("ProductData").Element("DAIProperties").Element("DAISlotsConfig");
                IEnumerable<XElement> filterElements = vElement.Elements().Where((XElement e) => MatchesFF(e, activeProductObj.ProductStore) && MatchesPP(e, activeProductObj.ProductStore));
                // Each matching element overwrites the same property, so when several elements
                // match, the last one decides the DAISlotConfig.
                foreach (XElement item in filterElements)
                {
                    var availableProgram = activeProductObj.AvailablePrograms;
                    var prop = availableProgram.GetType().GetProperty("DAISlotConfig");
                    // The property is found by name at run time. If AvailablePrograms has no
                    // DAISlotConfig property, prop is null, SetValue throws, and the method
                    // returns false.
                    prop.SetValue(availableProgram, (DAILimit)Int32.Parse(item.Value, CultureInfo.InvariantCulture), null);
                }
                bSucess = true;
            }
            catch (Exception exceptionObj)
            {
                ExceptionHandler.HandleException(exceptionObj);
            }

            return bSucess;
        }

        /// <summary>
        /// Loads the defeatured product values.
        /// </summary>
        /// <param name="ActiveProductObj">The active product obj.</param>
        /// <returns>Dictionary[string, Dictionary[string, string]]</returns>
        public Dictionary<string, Dictionary<string, string>> LoadDefeaturedProductValues(ref Object ActiveProductObj)
        {
            // Reads the product-level feature section. Only this section honours the
            // factory-preset switch in LoadDefeaturedValues.
            return this.LoadDefeaturedValues("ActiveProductFeatures", ref ActiveProductObj);
        }
        /// <summary>
        /// Loads the defeatured program values.
        /// </summary>
        /// <param name="ActiveProductObj">The active product obj.</param>
        /// <returns>Dictionary[string, Dictionary[string, string]]</returns>
        public Dictionary<string, Dictionary<string, string>> LoadDefeaturedProgramValues(ref Object ActiveProductObj)
        {
            // Reads the per-program feature section, which always uses OffValue.
            return this.LoadDefeaturedValues("ProgramFeatures", ref ActiveProductObj);
        }
        /// <summary>
        /// Loads the defeatured values of the given feature element.
        /// </summary>
        /// <param name="elementName">Name of the feature element.</param>
        /// <param name="ActiveProductObj">The active product obj.</param>
        /// <returns>Dictionary[string, Dictionary[string, string]]</returns>
        public Dictionary<string, Dictionary<string, string>> LoadDefeaturedValues(string elementName, ref Object ActiveProductObj)
        {
            // Maps each feature element name to a one-entry dictionary of its RatatoskID and its
            // off (or factory default) value as a string.
            Dictionary<string, Dictionary<string, string>> dictionary = new Dictionary<string, Dictionary<string, string>>();
            // A hard cast outside the try: a wrong argument type throws to the caller instead of
            // returning an empty dictionary.
            ActiveProduct activeProductObj = (ActiveProduct)ActiveProductObj;

            try
            {
                this.SetCurrentAlgoPackage(activeProductObj.ProductStore.AlgoPackage);
                foreach (XElement childElement in RootElement.Element("ProductData").Element(elementName).Elements())
                {
                    // A feature element without RatatoskID/V throws here. That ends the whole
                    // loop, and the method returns the features gathered so far.
                    string strRatatoskID = childElement.Element("RatatoskID").Element("V").Value;
                    string strFeatureName = childElement.Name.LocalName;

                    // IDs that contain "FittingSoftwareData" are skipped, so those features never
                    // get an off value.
                    if (strRatatoskID != null && strRatatoskID.Length > 0 && !strRatatoskID.Contains("FittingSoftwareData"))
                    {
                        XElement offValueElement = null;
                        // With factory presets on, a product feature's DefaultFactoryValue wins.
                        // When a feature has none, the code falls back to OffValue below.
                        if (Session.Instance.LoadFactoryPresets && elementName == "ActiveProductFeatures")
                        {
                            offValueElement = childElement.Element("DefaultFactoryValue");
                        }
                        if (offValueElement == null)
                        {
                            offValueElement = childElement.Element("OffValue");
                        }
                        // Features with neither element are left out of the result.
                        if (offValueElement != null)
                        {
                            string strDataType = childElement.Element("DataType").Value;

                            string strOffValue = offValueElement.Element("V").Value;

                            // Only the "Boolean" type is converted. "1" becomes "True" and any
                            // other text becomes "False"; the "bool" type and all numeric types
                            // keep their raw XML text.
                            if (!string.IsNullOrEmpty(strDataType) && strDataType == "Boolean")
                            {
                                strOffValue = ParseStringToNumericFeatureValue(strOffValue, strDataType).ToString();
                            }

                            Dictionary<string, string> dicFeatureProperty = new Dictionary<string, string>();
                            dicFeatureProperty.Add(strRatatoskID, strOffValue);

                            // Element names are dictionary keys. A duplicate name throws, which
                            // ends the loop with a partial result.
                            dictionary.Add(strFeatureName, dicFeatureProperty);
                        }
                    }
                }
            }
            catch (Exception exceptionObj)
            {
                ExceptionHandler.HandleException(exceptionObj);
            }

            return dictionary;
        }

        /// <summary>
        /// Gets the feature changes.
        /// </summary>
        /// <param name="xSolutionEle">The solution element.</param>
        /// <param name="product">The product filter.</param>
        /// <returns></returns>
        public static TextWizardSolutionFeatureChanges GetFeatureChanges(XElement xSolutionEle, IFilters product)
        {
            // On any failure, the result holds what was added before the exception, which may be
            // nothing.
            TextWizardSolutionFeatureChanges sortedFeatureChanges = new TextWizardSolutionFeatureChanges();

            try
            {
                // A missing FeatureChanges element makes vElement null. The next call then throws
                // and the result is empty.
                XElement vElement = xSolutionEle.Element("FeatureChanges");
                IEnumerable<XElement> filterElements = vElement.Elements().Where((XElement e) => { return MatchesPP(e, product) && MatchesFF(e, product); });
                // ToList builds every change before any is added. A bad Type attribute in any
                // element therefore throws before the first Add, and the result stays empty.
                foreach (FeatureChange fChange in filterElements.Select(e => GetFeatureChangeFromElement(e)).ToList())
                {
                    sortedFeatureChanges.Add(fChange.ID, fChange);
                }
            }
            catch (Exception exceptionObj)
            {
                ExceptionHandler.HandleException(exceptionObj);
            }

            return sortedFeatureChanges;
        }

        /// <summary>
        /// One feature change of a wizard solution, from the attributes the next generation's
        /// wizard data names (ID, Type, Value, Limit, Indexes); the change is keyed by its feature.
        /// </summary>
        private static FeatureChange GetFeatureChangeFromElement(XElement element)
        {
            // ID and FeatureID both come from the ID attribute. A missing attribute casts to null,
            // except Type, where Enum.Parse of null throws.
            return new FeatureChange
            {
                ID = (string)element.Attribute("ID"),
                FeatureID = (string)element.Attribute("ID"),
                Type = (FeatureChangeType)Enum.Parse(typeof(FeatureChangeType), (string)element.Attribute("Type")),
                Value = (string)element.Attribute("Value"),
                Limit = (string)element.Attribute("Limit"),
                Indexes = (string)element.Attribute("Indexes")
            };
        }

        /// <summary>
        /// Loads the tool program data.
        /// </summary>
        /// <param name="activeProductObj">The active product obj.</param>
        private static void LoadToolProgramData(ref ActiveProduct activeProductObj)
        {
            try
            {
                // Uses the minimum slot count unless the Program4 bit is set in AvailableOptions,
                // which raises it to the maximum.
                UInt16 maxSlot = DomainConstants.MinimumSlotCount;
                if ((activeProductObj.ProductStore.AvailableOptions & (long)DeviceOptions.Program4) > 0)
                {
                    maxSlot = DomainConstants.MaximumSlotCount;
                }
                activeProductObj.AvailablePrograms.MaxSlots = maxSlot;
                activeProductObj.MaximumPrograms = maxSlot;

                // Slots are numbered from 1, so slot i + 1 sits at index i.
                for (int i = 0; i < maxSlot; i++)
                {
                    ProgramSlot slot = new ProgramSlot(i + 1, activeProductObj, activeProductObj.FrameWorkController) { DefaultEnvironmentName = DefaultRestoreEnvName };
                    activeProductObj.AvailablePrograms.Add(slot);
                }

                // Add empty slots up to the maximum
                for (int i = activeProductObj.AvailablePrograms.ActiveCount; i < activeProductObj.MaximumPrograms; i++)
                {
                    activeProductObj.AvailablePrograms.Add(new ProgramSlot(i + 1, activeProductObj.AvailablePrograms.Environments.Values, null, activeProductObj.FrameWorkController));
                }
            }
            catch (Exception exceptionObj)
            {
                ExceptionHandler.HandleException(exceptionObj);
            }

        }

        #region Support Functions

        /// <summary>
        /// Parses the string to numeric feature value.
        /// </summary>
        /// <param name="strValue">The STR value.</param>
        /// <param name="strDataType">Type of the STR data.</param>
        /// <returns>object</returns>
        private static object ParseStringToNumericFeatureValue(string strValue, string strDataType)
        {
            try
            {
                // "Int16" and "short" both produce a 16-bit integer, and "Int32", "int" and "EVFT"
                // all produce an Int32. All numbers are parsed with the invariant culture, so
                // "1.5" is read the same in any locale.
                switch (strDataType)
                {
                    case "Int16":
                        {
                            return Int16.Parse(strValue, CultureInfo.InvariantCulture);
                        }
                    case "Int32":
                    case "int":
                    case "EVFT":
                        {
                            return Int32.Parse(strValue, CultureInfo.InvariantCulture);
                        }
                    case "Single":
                        {
                            return float.Parse(strValue, CultureInfo.InvariantCulture);
                        }
                    case "short":
                        {
                            return short.Parse(strValue, CultureInfo.InvariantCulture);
                        }
                    case "bool":
                    case "Boolean":
                        // Only the exact text "1" is true. "true", "True" and "0" all give false.
                        return (strValue == "1") ? true : false;
                }
            }
            catch (Exception exceptionObj)
            {
                // A parse failure, such as "abc" for Int32, is reported here and then falls
                // through to the plain Object return below.
                ExceptionHandler.HandleException(exceptionObj);
            }

            //No Match - return a generic object so the application doesn't crash
            return new Object();
        }

        /// <summary>
        /// Sets the type of the feature property values and defaults.
        /// </summary>
        /// <param name="featureobject">The featureobject.</param>
        /// <param name="xEleProperty">The STR property.</param>
        /// <param name="strDataType">Type of the STR data.</param>
        /// <param name="product">The product filter.</param>
        /// <param name="isFactoryDefault">Whether the factory default value is set.</param>
        private static void SetFeaturePropertyValuesAndDefaults(ref Feature featureobject, XElement xEleProperty, string strDataType, IFilters product, bool isFactoryDefault)
        {
            XElement vElement = xEleProperty;
            try
            {

                // Keeps only the child values that match both the product's PP and FF filters.
                IEnumerable<XElement> filterElements = vElement.Elements().Where((XElement e) => { return (MatchesPP(e, product) && MatchesFF(e, product)); });

                // When no value matches, a critical DFuseException is thrown. The catch below
                // passes it to ExceptionHandler, and the feature is left unchanged.
                if (filterElements.Count() < 1)
                {
                    throw new CyveZo.Fuse.Support.DFuseException("Error Load SPD, check if Feature has invalid default value", ExceptionSeverity.Critical, 0);
                }
                else if (filterElements.Count() == 1)
                {
                    // A single match sets the factory default only, or else sets both the default
                    // and the current value to the same parsed object.
                    if (isFactoryDefault)
                    {
                        featureobject.DefaultFactoryFeatureValue = ParseStringToNumericFeatureValue(filterElements.First().Value.ToString(), strDataType);
                    }
                    else
                    {
                        featureobject.DefaultFeatureValue = featureobject.Value = ParseStringToNumericFeatureValue(filterElements.First().Value.ToString(), strDataType);
                    }
                    // if it is EVFT feature set feature value to Empty array
                    if(featureobject.DataType == "EVFT")
                    {
                        if (isFactoryDefault)
                        {
                            featureobject.DefaultFactoryFeatureValue = new int[7];                        
                        }
                        else
                        {
                            featureobject.DefaultFeatureValue = featureobject.Value = new int[7];
                        }
                    }
                }
                else
                {
                    // Several matches form a value list keyed by each element's text. A duplicate
                    // text throws on Add, and the values added before it are kept.
                    if (featureobject.Values == null)
                    {
                        featureobject.Values = new Dictionary<string, CyveZo.Fuse.DomainFeature.Interfaces.IFeatureValue>();
                    }

                    foreach (XElement filteredElement in filterElements)
                    {
                        FeatureValue value = new FeatureValue() { FeatureValueId = filteredElement.Value };
                        LoadFilterValues(value, filteredElement);
                        featureobject.Values.Add(value.FeatureValueId, value);
                    }
                }
            }
            catch (Exception exceptionObj)
            {
                ExceptionHandler.HandleException(exceptionObj);
            }
        }

        #endregion

        #region Private Data Methods

        /// <summary>
        /// LoadEnvironments data
        /// </summary>
        /// <param name="AlgoPackageName"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private List<Domain.Environment> LoadEnvironments(string AlgoPackageName, IFilters filter)
        {
            List<Domain.Environment> environmentnames = new List<Domain.Environment>();

            try
            {
                // Must come before RootElement is read, because it selects which package tree
                // RootElement refers to.
                this.SetCurrentAlgoPackage(AlgoPackageName);

                IEnumerable<XElement> xEnvironments = RootElement.Element("ProductData").Element("Environments").Elements().Where(
                        (XElement e) =>
                        {
                            return MatchesPP(e, filter) && MatchesFF(e, filter);
                        }
                    );
                PreferenceBool preferenceBool = Session.Instance.FindPreference("UseFactorySettings") as PreferenceBool;
                // True when the UseFactorySettings preference is missing or false. In that case,
                // every environment's FactoryGainType comes from the ResetGain preference instead
                // of the XML.
                bool useFilterTypes = preferenceBool == null || !preferenceBool.Value;
                FactoryGainTypes filterFacGainTypeValue = FactoryGainTypes.UnKnown;

                if (useFilterTypes)
                {
                    PreferenceString preferenceStr = Session.Instance.FindPreference("ResetGain") as PreferenceString;
                    if (preferenceStr != null)
                    {
                        // Without a ResetGain preference, the value stays UnKnown.
                        filterFacGainTypeValue = (FactoryGainTypes)Enum.Parse(typeof(FactoryGainTypes), preferenceStr.Value);
                    }
                }


                foreach (XElement element in xEnvironments)
                {
                    bool bRequiredFeatureMissing = false;

                    IEnumerable<string> strReqFeatureNames = element.Element("RequiredFeatures").Elements().Select((XElement e) => e.Value);
                    foreach (string featureName in strReqFeatureNames)
                    {
                        // A required feature that has no ProgramFeatures element always drops the
                        // environment.
                        if (RootElement.Element("ProductData").Element("ProgramFeatures").Element(featureName) == null)
                        {
                            bRequiredFeatureMissing = true;
                        }
                        else
                        {
                            XElement requiredFeature = RootElement.Element("ProductData").Element("ProgramFeatures").Element(featureName);
                            // Once set, the flag stays set, so any missing required feature
                            // drops the environment. The feature
                            // counts as missing only when it fails all three filters.
                            bRequiredFeatureMissing |= (!MatchesPP(requiredFeature, filter) && !MatchesFF(requiredFeature, filter) && !MatchesEV(requiredFeature, filter));
                        }
                    }
                    if (!bRequiredFeatureMissing)
                    {
                        string strRCAppName = string.Empty;
                        // When several app entries match the filters, the last match wins. With
                        // none, the name stays empty.
                        if (element.Element("RemoteCtrlAppStringID") != null && element.Element("RemoteCtrlAppStringID").Value != null)
                        {
                            foreach (XElement xEnvApp in element.Element("RemoteCtrlAppStringID").Elements())
                            {
                                if (MatchesFF(xEnvApp, filter.lFF) && MatchesPP(xEnvApp, filter.lPP))
                                {
                                    strRCAppName = xEnvApp.Value;
                                }
                            }
                        }

                        // The numeric environment value comes from the EV section's element with
                        // the same name. A missing entry throws, ending the whole environment
                        // list.
                        Domain.Environment env = new Domain.Environment(Int64.Parse(RootElement.Element("EV").Element(element.Name.LocalName).Value, CultureInfo.InvariantCulture))
                        {
                            ID = element.Name.ToString(),
                            Description = GetObjectName(element.Element("Desc").Value),
                            RemoteControlAppName = GetDeliminatedName(strRCAppName),
                            AlternateEnviromentID = (element.Element("AlternateEnvironment") != null) ? element.Element("AlternateEnvironment").Value : string.Empty,
                            FactoryGainType = useFilterTypes ? filterFacGainTypeValue : ((element.Element("FactoryGainType") != null) ? (FactoryGainTypes)Enum.Parse(typeof(FactoryGainTypes), element.Element("FactoryGainType").Value.ToString(), false) : 0),
                            RequiredFeatureNames = strReqFeatureNames.ToList(),
                            EnvironmentOffsetGroups = LoadEnvOffsetGroups(element, filter),
                            BinauralOnly = ((element.Element("BinauralOnly") != null) ? short.Parse(element.Element("BinauralOnly").Value) : (short)0)
                        };

                        long nStringId = GetStringIdByFilter(element, filter.lPP, filter.lFF);
                        env.Name = GetObjectName(nStringId.ToString());
                        // The auto program type is looked up with this environment's own EV filter
                        // value added to the product's PP and FF.
                        env.AutoProgramType = GetAutoProgramType(filter, GetLongFilterValue(element, "EV"));
                        environmentnames.Add(env);
                    }
                }

            }
            catch (Exception exceptionObj)
            {
                ExceptionHandler.HandleException(exceptionObj);
            }

            return environmentnames;
        }

        /// <summary>
        /// Loads the environment data.
        /// </summary>
        /// <param name="ActiveProductObj">The active product obj.</param>
        /// <returns></returns>
        public bool LoadEnvironmentData(ref Object ActiveProductObj)
        {
            bool bSuccess = false;
            try
            {
                ActiveProduct activeProductObj = (ActiveProduct)ActiveProductObj;
                string algoPackageName = activeProductObj.ProductStore.AlgoPackage;
                IFilters filter = activeProductObj.ProductStore;
                // LoadEnvironments catches its own errors and returns the environments built
                // before a failure, so a partial list can still be added here.
                List<Domain.Environment> environments = this.LoadEnvironments(algoPackageName, filter);
                if (environments != null)
                {
                    if (activeProductObj.Environments == null)
                    {
                        activeProductObj.Environments = new SortedList<string, Domain.Environment>();
                    }
                    // Environment IDs are SortedList keys. A duplicate ID, including one already
                    // loaded by an earlier call, throws, stops adding, and makes the method return
                    // false.
                    foreach (Domain.Environment env in environments)
                    {
                        activeProductObj.Environments.Add(env.ID, env);
                    }
                }
                bSuccess = true;
            }
            catch (Exception exceptionObj)
            {
                ExceptionHandler.HandleException(exceptionObj);
            }
            return bSuccess;
        }

        /// <summary>
        /// Returns the name of the first AutoProgramType child that matches PP, FF and the given EV
        /// value, or an empty string when none matches.
        /// </summary>
        private string GetAutoProgramType(IFilters product, long evFilter)
        {
            XElement autoProgramType = RootElement.Element("ProductData").Element("AutoProgramType").Elements().Where(
                       (XElement e) => { return MatchesPP(e, product.lPP) && MatchesFF(e, product.lFF) && MatchesEV(e, evFilter); }
                      ).FirstOrDefault();
            if (autoProgramType != null)
            {
                return autoProgramType.Name.LocalName;
            }

            return string.Empty;
        }
        /// <summary>
        /// Builds one offset group per matching child of EnvironmentOffSetGroups. An absent or
        /// empty section gives an empty list, as does a failure before the first group.
        /// </summary>
        private List<EnvironmentOffsetGroup> LoadEnvOffsetGroups(XElement vElement, IFilters product)
        {
            List<EnvironmentOffsetGroup> environmentOffsetGroups = new List<EnvironmentOffsetGroup>();
            try
            {
                if (vElement.Element("EnvironmentOffSetGroups") != null && vElement.Element("EnvironmentOffSetGroups").Elements().Count() > 0)
                {
                    foreach (XElement element in vElement.Element("EnvironmentOffSetGroups").Elements().Where(
                        (XElement el) => { return MatchesPP(el, product) && MatchesFF(el, product); }))
                    {
                        environmentOffsetGroups.Add(new EnvironmentOffsetGroup 
                        { 
                            Offsets = GetOffsets(element, "SuperProductData", product) 
                        });
                    }
                }
            }
            catch (Exception exceptionObj)
            {
                ExceptionHandler.HandleException(exceptionObj);
            }

            return environmentOffsetGroups;
        }
        /// <summary>
        /// Returns the package with the highest AlgoRelease. Ties keep the first one seen, and a
        /// release of 0 or less is never chosen, so the result can be empty. Example: releases 3,
        /// 5, 5 select the second package.
        /// </summary>
        private string GetLatestAlgoPackageName()
        {
            string result = string.Empty;
            int num = 0;
            foreach (string text in this._AlgoPackages.Keys)
            {
                // A side effect: after the loop, the current algo package is the last key
                // iterated, not the result.
                SetCurrentAlgoPackage(text);
                if (RootElement != null)
                {
                    XAttribute xAttribute = RootElement.Attribute("AlgoRelease");
                    if (xAttribute != null && xAttribute.Value != null)
                    {
                        // A non-numeric AlgoRelease throws here, and nothing in this method
                        // catches it.
                        int num2 = (int)short.Parse(xAttribute.Value.ToString());
                        if (num2 > num)
                        {
                            num = num2;
                            result = text;
                        }
                    }
                }
            }
            return result;
        }

        public object LoadPhysicalPropertiesList(object productObj)
        {
            object result = null;
            if (productObj != null)
            {
                Product selectedCSProduct = productObj as Product;
                // RootElement is checked before the product's package is selected, so the check
                // applies to whichever package was current before this call.
                if (selectedCSProduct != null && RootElement != null)
                {
                    SetCurrentAlgoPackage(selectedCSProduct.AlgoPackage);
                    XElement productDataElement = RootElement.Element("ProductData");
                    if (productDataElement != null)
                    {
                        XElement productFeaturesElement = productDataElement.Element("ActiveProductFeatures");

                        if (productFeaturesElement != null)
                        {
                            // The constructor values are then overwritten for BR, FF and PP. Only
                            // the middle argument is kept as passed.
                            Filter filter = new Filter(-1, 1, -1);
                            filter.lBR = selectedCSProduct.lBR;
                            filter.lFF = selectedCSProduct.lFF;
                            filter.lPP = selectedCSProduct.lPP;

                            IEnumerable<Feature> loadFeaturesByTypeResult = this.LoadFeaturesByType(productFeaturesElement, filter, false);
                            // Where is deferred, so the UICategory filter runs only when the
                            // caller enumerates. The method returns null when any of the guards
                            // above fails.
                            result = loadFeaturesByTypeResult.Where(
                                        (Feature f) => { return (f.UICategory == PHYSICAL_PROPERTY_FEATURE); });
                        }
                    }
                }
            }
            return result;
        }

        #endregion
        #endregion
    }
}
