/*
 * Builds feature and environment objects from the loader's product XML for the algo package chosen
 * through SetCurrentAlgoPackage. LoadFeaturesByType is the shared parser: it keeps the feature
 * elements whose supported-class values fit a filter, creates a typed Feature through
 * CreateFeatureofType and fills its properties and values.
 * LoadEnvironmentsAndItsFeaturesFromLatestAlgoPackage uses it to attach enum advanced features to
 * freshly loaded environments. LoadFeatureData runs LoadFeatureByType over program features and
 * then active-product features, registering each in the product's feature maps and cloning program
 * features into matching environments. LoadProgramEnvironmentIncludeExcludeList separately turns
 * Programs and AccessoryPrograms entries into include and exclude lists keyed by one running
 * index, and each public method selects the algo package before it reads RootElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DataAccessLayerInterface;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.DataAccessLayer
{
	public sealed partial class DataLoader : IDataAccessLayer
	{
		#region Public Methods
		
        /// <summary>
        /// Returns the loaded environments, each holding clones of the enum advanced features that
        /// apply to it, or null when the catalog is empty or no algo package name is found. An
        /// optional Product picks the package; without one, or when no Serenity product shares its
        /// package, the latest package name is used.
        /// </summary>
        public Object LoadEnvironmentsAndItsFeaturesFromLatestAlgoPackage(Object productObj = null)
		{
            List<Domain.Environment> envs = null;
            // An empty master list ends the call before any package is selected, so the caller
            // gets null rather than an empty list.
            if (ProductCatalog.Instance.MasterProductList.Count == 0)
                return null;

            Product product = productObj as Product;
            Product p = null;
            if (product != null)
            {
                p = _Catalog.MasterProductList.Where(prod =>
                                 prod.AidType == AidTypes.Serenity
                                   && prod.AlgoPackage == product.AlgoPackage).FirstOrDefault();
            }
            // The supplied product only decides the package when a Serenity entry with the same
            // AlgoPackage exists in the catalog.
            string algoPak = (p != null) ? p.AlgoPackage : GetLatestAlgoPackageName();
            if (!string.IsNullOrEmpty(algoPak))
            {
                SetCurrentAlgoPackage(algoPak);

                // The filter starts with the constructor's values and only takes lBR, lFF and lPP
                // from a product when one is found; otherwise those starting values filter the
                // environments and features.
                Filter f = new Filter(-1, 1, -1);
                // Product lookup falls back in order: the Serenity product for the chosen package,
                // then the first Serenity product with PediatricSupported set.
                if (p == null)
                {
                    p = _Catalog.MasterProductList.Where(prod =>
                                 prod.AidType == AidTypes.Serenity
                                   && prod.AlgoPackage == algoPak).FirstOrDefault();
                }
                if (p == null)
                {
                    p = _Catalog.MasterProductList.Where(prod =>
                                 prod.AidType == AidTypes.Serenity
                                   && prod.PediatricSupported).FirstOrDefault();
                }
                if (p != null)
                {
                    f.lBR = p.lBR;
                    f.lFF = p.lFF;
                    f.lPP = p.lPP;
                }

				// Load all environments
                envs = LoadEnvironments(algoPak, f);

                // Features are only read when at least one environment was loaded; otherwise the
                // null or empty result of LoadEnvironments is returned as it is.
                if (envs != null && envs.Count > 0)
                {
					// Load all ENV features
					XElement xEnvFeatures = RootElement.Element("ProductData").Element("ProgramFeatures");
                    List<Feature> features = LoadFeaturesByType(xEnvFeatures, f, true);

                    if (features != null && features.Count > 0)
                    {
						foreach (Feature featureObj in features)
						{
							// Skips EVFT and VolumeControl objects, anything outside the
							// AdvancedFeature UI category and the two named level features, so
							// only the remaining advanced features are copied per environment.
							if (featureObj is EVFT || featureObj is VolumeControl || featureObj.UICategory != "AdvancedFeature" || featureObj.ID == "BandsplitLevel" || featureObj.ID == "BeamWidthLevel")
							{
								continue;
							}

                            // Only features whose loaded DataType is exactly Enum continue past
                            // this check.
                            if (featureObj.DataType != "Enum")
                                continue;
                            string datatype = featureObj.DataType.ToString();

                            // Each environment that MatchesEV accepts for the feature gets a
                            // separate clone, which is then narrowed and given its own defaults.
                            foreach (Domain.Environment e in envs.Where(e => MatchesEV(featureObj, e.Number)))
                            {
                                Feature featureEnv = featureObj.Clone() as Feature;

                                // Values is replaced by a new dictionary holding only entries
                                // whose value MatchesEV accepts for this environment; if none
                                // match, List.Find below returns null for both defaults.
                                if (featureEnv.Values != null && featureEnv.Values.Count > 0)
                                {
                                    //select only values that matched to this environment number
                                    featureEnv.Values = featureEnv.Values.Where(fv => MatchesEV(fv.Value, e.Number)).ToDictionary(fv => fv.Key, fv => fv.Value);

                                    if (datatype == "Enum")
                                    {
                                        // Value and DefaultFeatureValue take the first entry
                                        // flagged IsDefault whose lIsDefaultEV matches the
                                        // environment; the factory default is picked the same way
                                        // from IsFactoryDefault and lIsFactoryDefaultEV, and Value
                                        // is not set from it.
                                        featureEnv.DefaultFeatureValue = featureEnv.Value = featureEnv.Values.Values.ToList().Find(val => val.IsDefault && FilterMatches(val.lIsDefaultEV,e.Number));
                                        featureEnv.DefaultFactoryFeatureValue = featureEnv.Values.Values.ToList().Find(val => val.IsFactoryDefault && FilterMatches(val.lIsFactoryDefaultEV, e.Number));
                                    }
                                    else if (featureEnv.Values.Values.Count == 1)
                                    {
                                        featureEnv.DefaultFeatureValue = featureEnv.Value = ParseStringToNumericFeatureValue(featureEnv.Values.Values.ToList().First().FeatureValueId, datatype);
                                        featureEnv.Values.Clear();
                                    }
                                    else
                                        throw new DFuseException("SPD Error: Numeric type default value for environment count is not one.");
                                }

                                // The clone is added even when no value matched this environment,
                                // in which case its enum defaults stay null.
                                e.Features.Add(featureEnv.ID, featureEnv);
                            }

						}
                    }
                }
            }

			// Returns null when no algo package name was found, since envs is only assigned inside
			// that branch.
			return envs;
		}

        /// <summary>
        /// Fills the two ref dictionaries, creating either one that is passed as null, with one
        /// entry per Programs or AccessoryPrograms element whose group is EXCLUDES or INCLUDES.
        /// Keys come from one counter shared by both loops, so with four programs they occupy keys
        /// 0 to 3 and the first accessory program gets key 4.
        /// </summary>
        public void LoadProgramEnvironmentIncludeExcludeList(ref Dictionary<short, List<String>> envExcludeList, ref Dictionary<short, List<String>> envIncludeList)
        {
            try
            {
                if (envExcludeList == null)
                {
                    envExcludeList = new Dictionary<short, List<String>>();
                }
                if (envIncludeList == null)
                {
                    envIncludeList = new Dictionary<short, List<String>>();
                }
                // Unlike the environment loader, this always uses the latest package name and
                // takes no caller-supplied product.
                string algoPak = GetLatestAlgoPackageName();
                if (!string.IsNullOrEmpty(algoPak))
                {
                    SetCurrentAlgoPackage(algoPak);
                    // Same starting filter as the environment loader; lBR, lFF and lPP are
                    // replaced only when a Serenity product for the package exists.
                    Filter f = new Filter(-1, 1, -1);
                    Product p = _Catalog.MasterProductList.Where(prod =>
                                 prod.AidType == AidTypes.Serenity
                                   && prod.AlgoPackage == algoPak).FirstOrDefault();
                    if (p != null)
                    {
                        f.lBR = p.lBR;
                        f.lFF = p.lFF;
                        f.lPP = p.lPP;

                    }

                    // Create Environment list and add to the dictionaries
                    List<XElement> EnvPrograms = RootElement.Element("ProductData").Element("Programs").Elements().ToList<XElement>();
                    Int16 index = 0;
                    foreach (XElement EnvProgram in EnvPrograms)
                    {
                        //EnvList contains the environment list and EnvGroup could be Excludes or Includes
                        string EnvGroup;
                        // CreateEnvironmentList returns the environment names and reports through
                        // EnvGroup which dictionary, if any, they belong in.
                        List<String> EnvList = CreateEnvironmentList(EnvProgram, f, out EnvGroup);

                        // A group other than EXCLUDES or INCLUDES is dropped, but index still
                        // advances, so keys stay aligned with element positions across both
                        // sections.
                        if (EnvGroup == "EXCLUDES")
                        {
                            // Dictionary.Add throws on a key already present, for example when the
                            // caller passes a dictionary that already holds this index; the catch
                            // below then takes over and later elements are not read.
                            envExcludeList.Add(index, EnvList);                            
                        }
                        if (EnvGroup == "INCLUDES")
                        {
                            envIncludeList.Add(index, EnvList);
                        }
                        index++;
                    }

                    //Same as above procedure but for the AccessoryPrograms
                    List<XElement> EnvAccesoryPrograms = RootElement.Element("ProductData").Element("AccessoryPrograms").Elements().ToList<XElement>();
                    // index is not reset here, so these keys follow on from the last program's
                    // key.
                    foreach (XElement EnvAccesoryProgram in EnvAccesoryPrograms)
                    {
                        string EnvGroup;
                        List<String> EnvList = CreateEnvironmentList(EnvAccesoryProgram, f, out EnvGroup);


                        if (EnvGroup == "EXCLUDES")
                        {
                            envExcludeList.Add(index, EnvList);
                        }
                        if (EnvGroup == "INCLUDES")
                        {
                            envIncludeList.Add(index, EnvList);
                        }
                        index++;
                    }
                }
            }
            catch (Exception err)
            {
                // Any failure, including a missing ProductData, Programs or AccessoryPrograms
                // element, goes to ExceptionHandler, and the dictionaries keep whatever was added
                // before it.
                ExceptionHandler.HandleException(err);
            }
        }

        /// <summary>
        /// Loads every feature for the ActiveProduct passed in the ref object, program features
        /// first and active-product features second, and returns true only if both passes finish
        /// without an exception. Anything thrown, including a cast failure when the object is not
        /// an ActiveProduct, goes to ExceptionHandler and can leave the product partly filled.
        /// </summary>
        public bool LoadFeatureData(ref Object ActiveProductObj)
		{
			bool bDataLoadSucceeded = false;

			try
			{
				ActiveProduct activeProdObj = (ActiveProduct)ActiveProductObj;
			
				// The product's own AlgoPackage is selected before either feature section is read.
				SetCurrentAlgoPackage(activeProdObj.ProductStore.AlgoPackage);

                XElement features = RootElement.Element("ProductData").Element("ProgramFeatures");
                // The true flag makes these program features, which LoadFeatureByType also clones
                // into each matching environment; the second pass with false registers them as HI
                // features instead.
                LoadFeatureByType(ref ActiveProductObj, features, true);

                features = RootElement.Element("ProductData").Element("ActiveProductFeatures");
                LoadFeatureByType(ref ActiveProductObj, features, false);

                bDataLoadSucceeded = true;
			
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e);
			}

			return bDataLoadSucceeded;
		}

		/// <summary>
		/// Maps the XML DataType text to a Feature subclass; matching is exact and case-sensitive,
		/// and both EVFT.PNR and EVFT.Volume produce an EVFTClassifier. Any other text, such as
		/// Enum, yields a plain Feature.
		/// </summary>
		private Feature CreateFeatureofType(string strFeatureDataType)
		{
			Feature featureObj = null;

			switch (strFeatureDataType)
			{
				case "ToggleButton":
					featureObj = new MultiButtonFeature();
					break;
				case "melody":
					featureObj = new MelodyFeature();
					break;
				case "Range":
					featureObj = new RangeValueFeature();
					break;
				case "HIVC":
					featureObj = new VolumeControl();
					break;
				case "EVFT":
					featureObj = new EVFT();
					break;
				case "EVFT.PNR":
                case "EVFT.Volume":
					featureObj = new EVFTClassifier();
					break;
				case "OnOffRange":
					featureObj = new OnOffRangeFeature();
					break;
				default:
					featureObj = new Feature();
					break;
			}
			return featureObj;
		}

        /// <summary>
        /// Parses each child of xFeatures that passes the filter into a typed Feature and returns
        /// them in document order. On any exception the handler is called and the features built
        /// before it are returned, so the list can be shorter than the set of matching elements.
        /// </summary>
        private List<Feature> LoadFeaturesByType(
                                XElement xFeatures,
                                IFilters filter,
                                bool bIsProgramFeature)
        {
            var features = new List<Feature>();
            try
			{
                // Each support check is a substring test on text: the element's value must occur
                // inside the filter value's string form, so a filter value whose text is 123
                // accepts elements holding 1, 2, 12 or 123. Channels passes if any one channel's
                // text contains the value, and a feature lacking any of the four elements throws
                // here.
                foreach (XElement elFeature in xFeatures.Elements().Where(e =>
                            filter.lBR.ToString().Contains(e.Element("BRClassesSupported").Value.ToString()) &&
                            filter.lFF.ToString().Contains(e.Element("FormFactorSupported").Value.ToString()) &&
                            filter.lPP.ToString().Contains(e.Element("PowerPlatformSupported").Value.ToString()) &&
                            filter.Channels.Any(chan => chan.ToString().Contains(e.Element("ChannelsSupported").Value.ToString()))
                        ))
                {
                    // The raw DataType text chooses the subclass; the same element is also loaded
                    // into the DataType property, which the later branches test.
                    var xDataType = elFeature.Element("DataType");

                    string strFeatureDataType = xDataType.Value;

                    // New Feature created
                    Feature featureObj = CreateFeatureofType(strFeatureDataType);

                    // The element name is the feature ID. JALLERIX-prefixed IDs become JALLERIX feature
                    // types, and the program/core split follows bIsProgramFeature.
                    featureObj.ID = elFeature.Name.ToString();

                    if (!string.IsNullOrEmpty(featureObj.ID))
                    {
                        string id = featureObj.ID.ToString();
                        if (id.StartsWith("JALLERIX"))
                        {
                            featureObj.FeatureType = bIsProgramFeature ? FeatureTypes.ProgramJALLERIX : FeatureTypes.CoreJALLERIX;
                        }
                        else if (id.Equals("VentConfiguration"))
                        {
                            featureObj.FeatureType = FeatureTypes.VentConfiguration;
                        }
                        else
                        {
                            featureObj.FeatureType = bIsProgramFeature ? FeatureTypes.Program : FeatureTypes.Instrument;
                        }
                    }

                    // Load Filter Values
                    LoadFilterValues(featureObj, elFeature);

                    // Load default values
                    Object loadObj = featureObj;
                    // loadObj starts as the same object as featureObj, so properties filled
                    // through it, such as DataType, UICategory and RatatoskID, are read back from
                    // featureObj further down.
                    LoadObjectPropertyValue(ref loadObj, xDataType, "DataType", "string", filter); 
                    LoadObjectPropertyValue(ref loadObj, elFeature.Element("UICategory"), "UICategory", "string", filter);
                    LoadObjectPropertyValue(ref loadObj, elFeature.Element("RatatoskID"), "RatatoskID", "string", filter);

                    // This check must follow the RatatoskID load and overrides the type chosen
                    // above, so a feature whose RatatoskID starts with FittingSoftwareData becomes
                    // a JALLERIX type even without a JALLERIX prefix. A null or empty RatatoskID
                    // becomes an empty string and does not match.
                    bool isFittingSWData = ((!string.IsNullOrEmpty(featureObj.RatatoskID)) ? featureObj.RatatoskID.ToString() : String.Empty).StartsWith("FittingSoftwareData");
                    if (isFittingSWData)
                    {
                        featureObj.FeatureType = bIsProgramFeature ? FeatureTypes.ProgramJALLERIX : FeatureTypes.CoreJALLERIX;
                    }
                    // "StringId" is actually "Name" for the internal feature object
                    LoadObjectPropertyValue(ref loadObj, elFeature.Element("StringId"), "Name", "ObjectName", filter);

                    LoadObjectPropertyValue(ref loadObj, elFeature.Element("NeedsBinaural"), "NeedsBinaural", "Boolean", filter);

                    // NavigationID and SupportsSurround are loaded only when present; the other
                    // elements here are passed on without a presence check.
                    if (elFeature.Element("NavigationID") != null)
                    {
                        LoadObjectPropertyValue(ref loadObj, elFeature.Element("NavigationID"), "NavigationId", "string", filter);
                    }

                    if (featureObj.DataType == "ToggleButton")
                    {
                        LoadObjectPropertyValue(ref loadObj, elFeature.Element("ImageResource"), "ImageResource", "string", filter);
                    }
                    else if (featureObj.DataType == "melody")
                    {
                        LoadObjectPropertyValue(ref loadObj, elFeature.Element("dBMax"), "DBMax", "Int32", filter);
                        LoadObjectPropertyValue(ref loadObj, elFeature.Element("dBMin"), "DBMin", "Int32", filter);
                        LoadObjectPropertyValue(ref loadObj, elFeature.Element("Command"), "Command", "string", filter);
                    }
                    else if (featureObj.DataType == "Range" || featureObj.DataType == "HIVC" ||
                                featureObj.DataType == "OnOffRange")
                    {
                        LoadObjectPropertyValue(ref loadObj, elFeature.Element("Max"), "Max", "Int32", filter);
                        LoadObjectPropertyValue(ref loadObj, elFeature.Element("Min"), "Min", "Int32", filter);
                        LoadObjectPropertyValue(ref loadObj, elFeature.Element("StepSize"), "StepSize", "Int32", filter);

                        // Load StepSpacing values
                        if (featureObj.DataType == "OnOffRange")
                        {
                            // OnOffRange needs On and Off child elements, each with Value and
                            // StringId; if either parent is absent, Element returns null, the next
                            // access throws and the catch ends the whole load.
                            LoadObjectPropertyValue(ref loadObj, elFeature.Element("On").Element("Value"), "OnValue", "Int32", filter);
                            LoadObjectPropertyValue(ref loadObj, elFeature.Element("Off").Element("Value"), "OffValue", "Int32", filter);

                            LoadObjectPropertyValue(ref loadObj, elFeature.Element("On").Element("StringId"), "OnId", "string", filter);
                            LoadObjectPropertyValue(ref loadObj, elFeature.Element("Off").Element("StringId"), "OffId", "string", filter);
                        }
                    }

                    if (elFeature.Element("SupportsSurround") != null)
                    {
                        LoadObjectPropertyValue(ref loadObj, elFeature.Element("SupportsSurround"), "SupportsSurround", "Boolean", filter);
                    }

                    LoadFeatureValues(ref featureObj, elFeature, strFeatureDataType, filter, bIsProgramFeature);

                    // ArrayIndex for the two EVFT classifier kinds is read only after the
                    // feature's values have been loaded.
                    if (featureObj.DataType == "EVFT.PNR" || featureObj.DataType == "EVFT.Volume")
                    {
                        EVFTClassifier classifier = featureObj as EVFTClassifier;
                        LoadObjectPropertyValue(ref loadObj,
                                                 elFeature.Element("ArrayIndex"), "ArrayIndex",
                                                 "Int32", filter);
                        featureObj = classifier;
                    }

                    features.Add(featureObj);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return features;
        }


        /// <summary>
        /// Registers the features parsed from xFeatures on the ActiveProduct, using its
        /// ProductStore as the filter. Exceptions are rethrown, so a failure here or in a nested
        /// call reaches the handler in LoadFeatureData.
        /// </summary>
        private void LoadFeatureByType(ref Object ActiveProductObj, XElement xFeatures, bool bIsProgramFeature)
        {
            try
            {
                ActiveProduct activeProdObj = (ActiveProduct)ActiveProductObj;


                // The as cast gives null when ProductStore does not implement IFilters.
                var filter = activeProdObj.ProductStore as IFilters;


                List<Feature> features = LoadFeaturesByType(xFeatures, filter, bIsProgramFeature);

                foreach (Feature featureObj in features)
                {
                    string strFeatureDataType = featureObj.DataType.ToString();
 					
					// Side
					featureObj.Side = activeProdObj.EarSide;

                    // for HI use
                    if (!bIsProgramFeature)
                    {
                        // Only instrument features get the product's FrameWorkController; among
                        // program features, TSG.NaturalSound is instead passed to
                        // SwapNaturalSounds.
                        featureObj.FrameWorkController = activeProdObj.FrameWorkController;
                    }
                    else if (featureObj.ID == "TSG.NaturalSound")
                    {
                        SwapNaturalSounds(featureObj);
                    }

                    // VolumeControl and EVFT features receive product context at load time: the
                    // available program slots and the current AllFeatures map respectively.
                    if (featureObj is VolumeControl)
                    {
                        (featureObj as VolumeControl).SetProgramSlots(activeProdObj.AvailablePrograms);
                    }

                    if (featureObj is EVFT)
                    {
                        (featureObj as EVFT).SetProductFeatures(activeProdObj.AllFeatures);
                    }

                    // A classifier is attached to the GainDepths EVFT of its kind, which must
                    // already be in AllFeatures: EVFT.PNR joins EVFT.PNR.GainDepths and
                    // EVFT.Volume joins EVFT.Volume.GainDepths. Otherwise the exception stops the
                    // load, so each classifier must be reached after its GainDepths feature is
                    // registered.
                    if (featureObj.DataType == "EVFT.PNR" || featureObj.DataType == "EVFT.Volume")
                    {
                        string gainDepthsID = (featureObj.DataType == "EVFT.PNR") ? 
                                                "EVFT.PNR.GainDepths" : "EVFT.Volume.GainDepths";
                        EVFTClassifier classifier = featureObj as EVFTClassifier;
                        if (activeProdObj.HasFeature(gainDepthsID))
                        {
                            (activeProdObj.AllFeatures[gainDepthsID] as EVFT).Classifiers.Add(classifier);
                        }
                        else
                        {
                            throw new DFuseException("EVFT Classifiers should come after GainDepths feature");
                        }
                    }

                    // AllFeatures and HIFeatures are created on first use, so the product needs no
                    // prepared maps for these adds.
                    if (activeProdObj.AllFeatures == null)
                    {
                        activeProdObj.AllFeatures = new Dictionary<string, Feature>();
                    }
                    if (activeProdObj.HIFeatures == null)
                    {
                        activeProdObj.HIFeatures = new Dictionary<string, Feature>();
                    }

                    // A GainDepths feature is registered once; a later one with the same ID is
                    // neither added nor expanded. After adding it, each element of xFeatures named
                    // with its ID becomes the container of a nested call, so the classifiers
                    // nested inside load as program features and attach through the branch above,
                    // before this feature is cloned for the environments below.
                    if (featureObj.ID == "EVFT.PNR.GainDepths" || featureObj.ID == "EVFT.Volume.GainDepths")
                    {
                        if (!activeProdObj.HasFeature(featureObj.ID)) //Check to avoid Add() crash.FB28004
                        {
                            activeProdObj.AllFeatures.Add(featureObj.ID, featureObj);

                            foreach (XElement element in xFeatures.Elements(featureObj.ID))
                            {
                                LoadFeatureByType(ref ActiveProductObj, element, true);
                            }
                        }
                    }
                    else if(featureObj.DataType != "EVFT.PNR" && featureObj.DataType != "EVFT.Volume")
                    {
                        // Add throws on a duplicate ID. LoadFeatureData's handler then stops
                        // loading the remaining features and reports false.
                        activeProdObj.AllFeatures.Add(featureObj.ID, featureObj);
                        if (!bIsProgramFeature)//Adding HI Features here, else with ProgramFeatures HIFeatures are added repeatedly for 4 time.
                            activeProdObj.HIFeatures.Add(featureObj.ID, featureObj);
                    }
                        
                    // Program Features only --- 
                    // Copy features to each environment for ease of data processing
                    if (bIsProgramFeature && featureObj.DataType != "EVFT.PNR" && featureObj.DataType != "EVFT.Volume")
                    {
                        // Classifiers never reach this copy and live only inside their GainDepths
                        // feature. Each environment that MatchesEV accepts gets a separate clone.
                        foreach (Domain.Environment e in activeProdObj.Environments.Values.Where(e => MatchesEV(featureObj, e.Number)))
                        {
                            Feature featureEnv = featureObj.Clone() as Feature;

                            // When filtering leaves zero or several values for a non-Enum feature,
                            // the exception below is thrown; with exactly one, its FeatureValueId
                            // is parsed into both Value and DefaultFeatureValue and Values is
                            // emptied.
                            if (featureEnv.Values != null && featureEnv.Values.Count > 0)
                            {
                                //select only values that matched to this environment number
                                featureEnv.Values = featureEnv.Values.Where(fv => MatchesEV(fv.Value, e.Number)).ToDictionary(fv => fv.Key, fv => fv.Value);

                                // The enum branch uses the type read before cloning. Like the
                                // environment list loader, it leaves Value as the environment
                                // default rather than the factory default.
                                if (strFeatureDataType == "Enum")
                                {
                                    //select the value that is default for this environment
                                    featureEnv.DefaultFeatureValue = featureEnv.Value = featureEnv.Values.Values.ToList().Find(p => p.IsDefault && FilterMatches(p.lIsDefaultEV, e.Number));

                                    //select the value that is factory default for this environment
                                    featureEnv.DefaultFactoryFeatureValue = featureEnv.Values.Values.ToList().Find(p => p.IsFactoryDefault && FilterMatches(p.lIsFactoryDefaultEV, e.Number));
                                }
                                else if (featureEnv.Values.Values.Count == 1)
                                {
                                    // If value was specified in feature use that.
                                    featureEnv.DefaultFeatureValue = featureEnv.Value = ParseStringToNumericFeatureValue(featureEnv.Values.Values.First().FeatureValueId, strFeatureDataType);
                                    //DefaultFeatureValue will still be set to override since we don't have default and min values
                                    featureEnv.Values.Clear();
                                }
                                else
                                    throw new DFuseException("SPD Error: Numeric type default value for environment count is not one.");
                            }

                            // An environment keeps the first GainDepths clone for each ID, with
                            // its Classifiers list cut down to those whose MatchesEV check passes
                            // for that environment; any other feature is added directly.
                            if (featureEnv.ID == "EVFT.PNR.GainDepths" || featureEnv.ID == "EVFT.Volume.GainDepths")
                            {
                                if (!e.Features.ContainsKey(featureEnv.ID))
                                {
                                    EVFT gainDepths = featureEnv as EVFT;
                                    if (gainDepths != null)
                                    {
                                        List<EVFTClassifier> gainDepthsClassifiers = gainDepths.Classifiers.Where(c => MatchesEV(c, e.Number)).ToList();
                                        gainDepths.Classifiers.Clear();
                                        gainDepths.Classifiers.AddRange(gainDepthsClassifiers);
                                    }
                                    e.Features.Add(featureEnv.ID, featureEnv);
                                }
                            }
                            else
                            {
                                e.Features.Add(featureEnv.ID, featureEnv);
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Rethrowing with a bare throw keeps the original stack trace for the caller's
                // handler.
                throw;
            }

        }
        #endregion
    }
}
