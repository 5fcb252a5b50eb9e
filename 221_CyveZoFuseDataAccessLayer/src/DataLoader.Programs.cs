using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.TextBaseWizard;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataAccessLayerInterface;

namespace CyveZo.Fuse.DataAccessLayer
{
    public sealed partial class DataLoader : IDataAccessLayer
    {
        #region Fields

        private static object _LockObject = new object();

        #endregion Fields

        #region Private Methods

        /// <summary>
        /// Creates the program slots of the active product from its default environments and fills them up to the maximum program count.
        /// For replaced products the default environments and the max program count are taken from the product with the alternate ID.
        /// </summary>
        /// <param name="activeProductObj"></param>
        /// <param name="alternateID"></param>
        private void LoadMarketProgramData(ref ActiveProduct activeProductObj, string alternateID)
        {
            try
            {
                // Sets up the number of available programs based on the specified default environments for the product.
                if (activeProductObj.ProductStore.IsReplaced)
                {
                    //have to replace the default environments and the max program count from the replacing product to the replaced product
                    Product replacingProduct = Product.GetProductById(alternateID);
                    //settings only need to be copied if we found a replacing product
                    if (replacingProduct != null)
                    {
                        // The list is cloned so that edits to this product's environments do not
                        // reach the replacing product. If Clone returns something other than a
                        // List<string>, the "as" cast leaves null, and the foreach below throws.
                        activeProductObj.ProductStore.DefaultEnvironments = Utils.Clone(replacingProduct.DefaultEnvironments) as List<string>;
                        activeProductObj.ProductStore.MaxProgramCount = replacingProduct.MaxProgramCount;
                    }
                }
                // Slot numbers start at 1. Default environments fill the first slots in file
                // order.
                int slot = 1;
                foreach (string envName in activeProductObj.ProductStore.DefaultEnvironments)
                {
                    Logger.LogTimeStudyStart("NewCreateProgramSlotTime");
                    ProgramSlot availableProgram = new ProgramSlot(slot++, activeProductObj.FrameWorkController);
                    Logger.LogTimeStudyEnd("NewCreateProgramSlotTime", "Instrument program create time");
                    availableProgram.DefaultEnvironmentName = envName;
                    activeProductObj.AvailablePrograms.Add(availableProgram);
                }

                // Sets Available Program count and creates extra program slots.
                activeProductObj.AvailablePrograms.MaxSlots = activeProductObj.MaximumPrograms = (ushort)activeProductObj.ProductStore.MaxProgramCount;

                // Creates the rest of the empty program slots to fill up to the maximum allowed.
                for (int i = activeProductObj.AvailablePrograms.Count(); i < activeProductObj.MaximumPrograms; i++)
                {
                    activeProductObj.AvailablePrograms.Add(new ProgramSlot(i + 1, activeProductObj.FrameWorkController));
                }
            }
            catch (Exception ex)
            {
                // Suppress
                ExceptionHandler.HandleException(ex);
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Loads the data of a new program into the active product object.
        /// These programs will contain all of the feature items that are flagged to be included in a new programs creation.
        /// </summary>
        /// <param name="ActiveProductObj">Object that contains information about the product formed from the active tabs.</param>
        /// <returns>bool : True if the data was loaded successfully, false otherwise.</returns>
        public bool LoadProgramData(ref object ActiveProductObj)
        {
            ActiveProduct activeProductObj = (ActiveProduct)ActiveProductObj;
            bool loaded = false;
            string eventName = string.Empty;
            try
            {
                eventName = activeProductObj.EarSide == EarSide.RIGHT_EAR ? "NewMarketProgramLoadTimeRight" : "NewMarketProgramLoadTimeLeft";
                Logger.LogTimeStudyStart(eventName);

                string baseID;
                string prodID = baseID = activeProductObj.ProductStore.ProductID;
                string altID = string.Empty;
                if (activeProductObj.ProductStore.IsPrivateLabel)
                {
                    if (activeProductObj.ProductStore.AlgoPackage == "P14")
                    {
                        // Private-label IDs carry a suffix that is cut back to the base ID: ".PL"
                        // for the P14 package and ".P" for the others. If the suffix is missing,
                        // LastIndexOf returns -1 and Substring throws, so nothing is loaded and
                        // false is returned.
                        baseID = prodID.Substring(0, prodID.LastIndexOf(".PL"));
                    }
                    else
                    {
                        baseID = prodID.Substring(0, prodID.LastIndexOf(".P"));
                    }
                }

                //get alternate id for replaced products
                if (activeProductObj.ProductStore.IsReplaced)
                {
                    //get the old product id (the one that got replaced)
                    altID = ProductCatalog.Instance.UpgradesList[baseID];

                    //if it's a private label, add the .P
                    if (activeProductObj.ProductStore.IsPrivateLabel)
                        prodID = string.Format("{0}{1}", altID, ".P");
                    else //use the product id as is
                        prodID = altID;
                }
                else
                {
                    // When a product is not replaced, altID is the base ID without any
                    // private-label suffix, and that is the ID used for factory and reset presets.
                    altID = baseID;
                }

                // Loads from XML file into product model.
                if (_Catalog.MasterProductList.Exists(p => p.ProductID == prodID))
                {
                    bool alreadyLoaded = false;

                    // The preset loaders report whether they already filled the slots. Only when
                    // they did not are the market defaults built, so slots are never created
                    // twice.
                    if (Session.Instance.LoadFactoryPresets)
                    {
                        //Load factory presets when the "UseFactorySettings" preference is set
                        PreferenceBool pref = Session.Instance.FindPreference("UseFactorySettings") as PreferenceBool;
                        if ((pref != null) && pref.Value)
                        {
                            //load factory presets if present
                            alreadyLoaded = LoadFactorymarketProgramData(ref activeProductObj, altID);
                        }
                        else
                        {
                            alreadyLoaded = LoadResetProgramData(ref activeProductObj, altID);
                        }
                    }

                    // If the program data is not already loaded, load the program defaults in from the market data.
                    if (!alreadyLoaded)
                    {
                        // The market loader receives the product ID, which for a replaced product
                        // is the old one. Inside, it then looks up the replacing product by that
                        // ID.
                        LoadMarketProgramData(ref activeProductObj, prodID);
                    }
                }
                else
                {
                    // Loads the Tool standard program data.
                    LoadToolProgramData(ref activeProductObj);
                }

                // Loads all the program data from the XML file into the product model.
                for (int i = 0; i < activeProductObj.AvailablePrograms.MaxSlots; i++)
                {
                    LoadProgramData(ref ActiveProductObj, i);
                }

                // Unfitted devices keep their current program. A fitted device is switched to slot
                // 0's program, which needs at least one slot to exist.
                if (activeProductObj.IsFitted && activeProductObj.AvailablePrograms.Count > 0)
                {
                    activeProductObj.CurrentProgram = activeProductObj.AvailablePrograms[0].Program;
                }
                loaded = true;
            }
            catch (Exception ex)
            {
                // Suppress
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // This runs in finally, so the timing event is closed even after a failure. If the
                // failure happened before the event name was set, the name is empty here.
                Logger.LogTimeStudyEnd(eventName, "New Market Program Load Time.");
            }
            return loaded;
        }

        /// <summary>
        /// Loads data into a particular Program Slot.  This method assumes a certain structure of the XML file.  As the structure changes, this method may need to be revised.
        /// </summary>
        /// <param name="ActiveProductObj">Active Product holds an Available Programs collection, along with many other Fuse objects and lookup services</param>
        /// <param name="index">integer representing an Environment Program Slot</param>
        public void LoadProgramData(ref object ActiveProductObj, int index)
        {
            // Loads data into a particular Program Slot.
            // This method assumes a certain structure of the XML file.  As the structure changes, this method may need to be revised.
            try
            {
                ActiveProduct activeProductObj = (ActiveProduct)ActiveProductObj;

                //Set Algo Package type
                SetCurrentAlgoPackage(activeProductObj.ProductStore.AlgoPackage);

                // Gets a list of Program features from the data file.
                List<XElement> listsPrograms = RootElement.Element("ProductData").Element("Programs").Elements().Where(e => MatchesPP(e, activeProductObj.ProductStore) && MatchesFF(e, activeProductObj.ProductStore)).ToList();

                // Program elements are matched by the suffix of their name, so slot index 0 looks
                // for names ending in "1". Names ending in "11" also end in "1", and Find returns
                // the first match in document order, so the element order decides which one slot 1
                // gets.
                if (listsPrograms.Exists(p => p.Name.LocalName.EndsWith((index + 1).ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase)))
                {
                    XElement currentProgramElements = listsPrograms.Find(p => p.Name.LocalName.EndsWith((index + 1).ToString(CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase));

                    // Skips the further programs for products without this option and without a remote control
                    if ((activeProductObj.ProductStore.AvailableOptions & 8) == 0 && index > 0 && !(activeProductObj.ProductStore.HasRemoteControl))
                        return;

                    ProgramSlot programSlotObj = null;
                    Program programObj = null;

                    // Checks to match the list with all the available programs.
                    if (activeProductObj.AvailablePrograms.Count <= index)
                        return;

                    programSlotObj = activeProductObj.AvailablePrograms[index];
                    programObj = activeProductObj.AvailablePrograms[index].Program;

                    // Sets the Program Slot Environment list.
                    string includesOrExcludes;
                    List<string> environmentNames = CreateEnvironmentList(currentProgramElements, activeProductObj.ProductStore, out includesOrExcludes);

                    // Assigns the environment name (list of environments) to the excludes or includes
                    if (includesOrExcludes == "EXCLUDES")
                    {
                        programSlotObj.EnvironmentExcludes = environmentNames;
                    }

                    if (includesOrExcludes == "INCLUDES")
                    {
                        programSlotObj.EnvironmentIncludes = environmentNames;
                    }

                    // Sets the Startup environment of the program.
                    if (string.IsNullOrEmpty(programSlotObj.DefaultEnvironmentName))
                    {
                        programSlotObj.DefaultEnvironmentName = GetDefaultProgramEnvironment(currentProgramElements, activeProductObj.ProductStore);
                    }

                    // Sets the Program Limit according to the market data.
                    // Exactly one matching limit is expected.
                    if (currentProgramElements.Element("Limits").Elements().Count() > 0)
                    {
                        IEnumerable<string> limits = currentProgramElements.Element("Limits").Elements().Where(e => MatchesPP(e, activeProductObj.ProductStore) && MatchesFF(e, activeProductObj.ProductStore) && ElementHasValue(e)).Select(e => e.Value);

                        // After filtering by product and dropping empty values, zero or several
                        // remaining limits are treated as a data error. The throw is caught below,
                        // so the slot keeps its previous limit and the caller is not told.
                        if (limits.Count() != 1)
                        {
                            throw new DFuseException(@"Program Limits from SPD file error", ExceptionSeverity.Critical, 0);
                        }

                        if (programObj != null)
                        {
                            // The limit must parse as a short (-32768 to 32767). Anything else
                            // throws and is handled by the same catch.
                            programObj.Limits = short.Parse(limits.First().ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Suppress
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Gets the available Programs associated with the given product.
        /// </summary>
        /// <param name="ActiveProductObj"> Object that contains information about the product formed from the active tabs.</param>
        /// <returns>integer : value representing the count of available programs for the active product</returns>
        public int GetAvailableProgramCount(object ActiveProductObj)
        {
            int count = 0;
            try
            {
                ActiveProduct activeProductObj = (ActiveProduct)ActiveProductObj;
                if (activeProductObj != null)
                {
                    if (activeProductObj.ProductStore != null)
                    {
                        count = activeProductObj.ProductStore.DefaultProgramCount;
                    }
                }
            }
            catch (Exception ex)
            {
                // Suppress
                ExceptionHandler.HandleException(ex);
            }
            return count;
        }

        #region TextBaseWizard
        
        /// <summary>
        /// Loads the Text Base Wizard Category Data (Problems and Solutions) from the product file and stores it under the given ActiveProduct object.
        /// </summary>
        /// <param name="ActiveProductObj"> Object that contains information about the product formed from the active tabs.</param>
        /// <returns>bool : True if the data was loaded successfully, false otherwise.</returns>
        public bool LoadTBWCategoryData(ref object ActiveProductObj)
        {
            ActiveProduct Ap = (ActiveProduct)ActiveProductObj;
            bool bAnswer = false;

            try
            {

                //Set Algo Package type
                SetCurrentAlgoPackage(Ap.ProductStore.AlgoPackage);

                // Create the Text Wizard Categories if necessary.
                if (Ap.TBWCategories == null)
                {
                    Ap.TBWCategories = new TextWizardCategories();
                }

                // The collection is cleared on every call so that loading twice does not leave
                // stale categories. Add keyed by ID throws on a repeated StringId, which abandons
                // the rest of the categories while keeping those already added.
                Ap.TBWCategories.Clear();

                foreach (XElement xEleCategory in RootElement.Element("ProductData").Element("TBWCategories").Elements().Where(e => MatchesPP(e, Ap.ProductStore) && MatchesFF(e, Ap.ProductStore)))
                {
                    TextWizardCategory category = new TextWizardCategory
                    {
                        ID = long.Parse(xEleCategory.Element("StringId").Value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
                        Name = GetObjectName(xEleCategory.Element("StringId").Value.ToString())
                    };

                    category.RunTimeFilter = this.GetTBWRunTimeFilterType(xEleCategory);
                    category.Problems = this.GetTextWizardProblems(xEleCategory, Ap.ProductStore);

                    Ap.TBWCategories.Add(category.ID, category);
                }

                bAnswer = true;
            }
            catch (Exception ex)
            {
                // Suppress
                ExceptionHandler.HandleException(ex);
            }

            return bAnswer;
        }

        /// <summary>
        /// Returns the text wizard problems (recommendations) for the given problems element
        /// </summary>
        /// <param name="xEleProblems">The problems element from the xml to get the problems from.</param>
        /// <param name="product">Product filters</param>
        /// <returns>A Text Wizard Problems containing the recommendations for the given problems element.</returns>
        public TextWizardProblems GetTextWizardProblems(XElement xEleProblems, IFilters product)
        {
            TextWizardProblems problems = new TextWizardProblems();

            try
            {
                foreach (XElement xEleProblem in xEleProblems.Elements("Prb").Where(e => MatchesFF(e, product) && MatchesPP(e, product)))
                {
                    TextWizardProblem problem = new TextWizardProblem
                    {
                        ID = long.Parse(xEleProblem.Element("StringId").Value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
                        Name = GetObjectName(xEleProblem.Element("StringId").Value.ToString())
                    };

                    problem.RunTimeFilter = this.GetTBWRunTimeFilterType(xEleProblem);
                    problem.Solutions = this.GetTextWizardSolutions(xEleProblem, product);

                    // A repeated problem StringId throws inside this try. The caller then gets
                    // only the problems added before it, and its own load still counts as
                    // successful.
                    problems.Add(problem.ID, problem);
                }

            }
            catch (Exception ex)
            {
                // Suppress
                ExceptionHandler.HandleException(ex);
            }

            return problems;
        }

        /// <summary>
        /// Returns the text wizard solutions (recommendations) for the given solutions element
        /// </summary>
        /// <param name="xEleSolutions">The solutions element from the xml to get the solutions from.</param>
        /// <param name="product">Product filters</param>
        /// <returns>A Text Wizard Solutions containing the recommendations for the given solutions element.</returns>
        public TextWizardSolutions GetTextWizardSolutions(XElement xEleSolutions, IFilters product)
        {
            TextWizardSolutions solutions = new TextWizardSolutions();
            try
            {
                foreach (XElement xEleSolution in xEleSolutions.Elements("Sol").Where(e => MatchesFF(e, product) && MatchesPP(e, product)))
                {
                    TextWizardSolution solution = new TextWizardSolution
                    {
                        ID = long.Parse(xEleSolution.Element("StringId").Value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
                        Name = GetObjectName(xEleSolution.Element("StringId").Value.ToString())
                    };

                    solution.RunTimeFilter = this.GetTBWRunTimeFilterType(xEleSolution);
                    // Solutions without a FeatureChanges or Offsets element get null rather than
                    // an empty collection, so consumers must check for null.
                    solution.FeatureChanges = xEleSolution.Element("FeatureChanges") == null ? null : GetFeatureChanges(xEleSolution, product);
                    // Wizard offsets are read as "SuperProductData", so their curves start Unknown
                    // and become sub or frame curves by input level.
                    solution.Offsets = xEleSolution.Element("Offsets") == null ? null : this.GetOffsets(xEleSolution.Element("Offsets"), "SuperProductData", product);

                    solutions.Add(solution.ID, solution);
                }

            }
            catch (Exception ex)
            {
                // Suppress
                ExceptionHandler.HandleException(ex);
            }

            return solutions;
        }

        #endregion TextBaseWizard

        #region TailoredSound/Form-Graphs

        /// <summary>
        /// Retrieves a collection of Sys curves based on an xml element structure
        /// </summary>
        /// <param name="xEleOffsets">The offsets from the xml file to get the sys curves from.</param>
        /// <param name="strFileType">the type of xml file that we are processing</param>
        /// <param name="product">Product filters</param>
        /// <returns></returns>
        public CurveCollection GetOffsets(XElement xEleOffsets, string strFileType, IFilters product)
        {
            CurveCollection curves = new CurveCollection();

            //determine the curve type
            CurveTypes type = (strFileType == "ResponseOffsetData" ? CurveTypes.Form : CurveTypes.Undefined);
            try
            {
                IEnumerable<XElement> xEleCollection = xEleOffsets.Elements().Where(e => MatchesBR(e, product) && MatchesPP(e, product) && MatchesFF(e, product));

                List<int> valuesInputLvl = Enum.GetValues(typeof(InputLevels)).Cast<int>().ToList();

                //Process the offsets section to populate the curves information...
                foreach (XElement xEle1 in xEleCollection)
                {
                    SysCurve curve = new SysCurve(type);

                    // A missing IL element throws here and ends the loop, so every later offset is
                    // dropped as well. A number that is not an InputLevels value is not an error;
                    // it becomes None.
                    int checkInputLvl = int.Parse(xEle1.Element("IL").Value, CultureInfo.InvariantCulture);
                    if (valuesInputLvl.Contains(checkInputLvl))
                    {
                        //for suitable values save them
                        curve.SoundInputLevel = (InputLevels)Enum.Parse(typeof(InputLevels), checkInputLvl.ToString());
                    }
                    else
                    {
                        //unknown values are converted to None
                        curve.SoundInputLevel = InputLevels.Undefined;
                    }

                    //curves without a sound input level become sub curves, the others frame curves
                    if (curve.Type == CurveTypes.Undefined)
                    {
                        if (curve.SoundInputLevel == InputLevels.Undefined)
                        {
                            curve.Type = CurveTypes.FormSub;
                        }
                        else
                        {
                            curve.Type = CurveTypes.FormFrames;
                        }
                    }

                    //split the string of points into individual points
                    List<string> strPoints = xEle1.Element("Frqs").Element("V").Value.ToString().Split(')').ToList();

                    // The last element after Split(')') is whatever follows the final ')', usually
                    // empty, so it is skipped. A string with no ')' at all therefore produces a
                    // curve with no points.
                    for (int i = 0; i < strPoints.Count - 1; i++)
                    {
                        // Each chunk left by splitting on ')' is expected to start with two
                        // characters before the x value, so a point written as "(x y)" followed by
                        // one separator yields "x y" here. A chunk shorter than two characters
                        // throws, and the catch below ends the whole offsets section, returning
                        // only the curves finished before it.
                        string xy = strPoints[i].Substring(2);
                        double xValue = double.Parse(xy.Split(' ')[0].Trim(), CultureInfo.InvariantCulture);
                        double yValue = double.Parse(xy.Split(' ')[1].Trim(), CultureInfo.InvariantCulture);
                        // Pairs is keyed by the x value, so two points with the same frequency in
                        // one curve depend on how Pairs handles a duplicate key. If it throws, the
                        // rest of the offsets section is lost.
                        curve.Pairs.Add(xValue, new SysCurvePoint(xValue, yValue));
                    }

                    // Add the curve to the response curves.
                    curves.Add(new SysCurve(curve.Pairs, curve.Type, curve.SoundInputLevel));
                }
            }
            catch (Exception ex)
            {
                // Suppress
                ExceptionHandler.HandleException(ex);
            }
            return curves;
        }

        #endregion TailoredSound/Form-Graphs

        #region ADL

        /// <summary>
        /// Loads the ADL data from the assigned XML file.
        /// </summary>
        /// <param name="ActiveProductObj"> Object that contains information about the product formed from the active tabs.</param>
        /// <returns>bool : True if the data was loaded successfully, false otherwise.</returns>
        public bool LoadADLData(ref object ActiveProductObj)
        {
            ActiveProduct ap = (ActiveProduct)ActiveProductObj;
            bool loaded = false;

            try
            {
                //Set Algo Package type
                SetCurrentAlgoPackage(ap.ProductStore.AlgoPackage);

                //Load the ADL object from XML
                XElement ADLData = RootElement.Element("ProductData").Element("ADL");
                // A product whose packages do not match the ADL section counts as loaded, and
                // ap.ADL is left unchanged.
                if (!MatchesPP(ADLData, ap.ProductStore))
                    return true;

                ap.ADL = new CyveZo.Fuse.Domain.ADL((ISession)Session.Instance, strManager);

                //Create ADL from XML file
                object o = ap.ADL;
                XElement element = ADLData.Element("ADLSupportLevel");
                this.LoadObjectPropertyValue(ref o, element, "SupportLevel", "ADLSupportLevels", ap.ProductStore);

                // A disabled support level skips colours and parameters entirely, leaving them
                // unset.
                if (ap.ADL.SupportLevel == ADLSupportLevels.None)
                {
                    ap.ADL.LoggingState = ADLLoggingStates.Disabled;
                }
                else
                {
                    ap.ADL.LoggingState = ADLLoggingStates.Off;

                    IEnumerable<XElement> ieDataPointColors = ADLData.Element("ADLColors").Elements().Where(e => MatchesPP(e, ap.ProductStore) && MatchesFF(e, ap.ProductStore));

                    ap.ADL.DataPointColors = new List<System.Windows.Media.Color>();

                    foreach (XElement xElement in ieDataPointColors)
                    {
                        ap.ADL.DataPointColors.Add((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(xElement.Element("V").Value));
                    }

                    IEnumerable<XElement> ieADLParameters = ADLData.Element("ADLParameters").Elements().Where(e => MatchesPP(e, ap.ProductStore) && MatchesFF(e, ap.ProductStore) && MatchesBR(e, ap.ProductStore));
                    int i;
                    foreach (XElement parameterElement in ieADLParameters)
                    {
                        ADLParameter parameter = new ADLParameter { ID = parameterElement.Name.ToString() };
                        // The parameter is added under its element name before its properties are
                        // loaded. A repeated name throws and ends the loading of the whole ADL.
                        ap.ADL.DemoData.Parameters.Add(parameter.ID, parameter);
                        parameter.ADLDataPoints = new ADLDataPoints();

                        // ADL Parameter Data
                        object instance = parameter;
                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("UICategory"), "UICategory", "string", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("DataType"), "DataType", "string", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("RatatoskID"), "RatatoskID", "string", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("RatatoskIntervalsID"), "RatatoskIntervalsID", "string", ap.ProductStore);

                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("YMin"), "YMin", "int", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("YMax"), "YMax", "int", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("YTicks"), "YTicks", "int", ap.ProductStore);

                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("IsPerPreset"), "IsPerPreset", "bool", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("StringId"), "Name", "ObjectName", ap.ProductStore);

                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("YLabel").Element("StringId"), "YLabel", "ObjectName", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref instance, parameterElement.Element("XLabel").Element("StringId"), "XLabel", "ObjectName", ap.ProductStore);


                        // ADL DataPoint
                        IEnumerable<XElement> ieADLDataPoints = parameterElement.Element("Points").Elements().Where(e => MatchesBR(e, ap.ProductStore));

                        // The colour index restarts for each parameter, so the nth point of every
                        // parameter gets the nth colour. Points beyond the colour list are drawn
                        // black.
                        i = 0;
                        foreach (XElement dataPointElement in ieADLDataPoints)
                        {
                            ADLDataPoint dataPoint = new ADLDataPoint()
                            {
                                ID = dataPointElement.Name.ToString(),
                                Name = this.GetObjectName(dataPointElement.Element("StringId").Value),
                                XValue = int.Parse(dataPointElement.Element("X").Value, CultureInfo.InvariantCulture),
                                YValue = int.Parse(dataPointElement.Element("Y").Value, CultureInfo.InvariantCulture),
                                Color = i < ap.ADL.DataPointColors.Count ? ap.ADL.DataPointColors[i] : System.Windows.Media.Colors.Black
                            };

                            parameter.ADLDataPoints.Add(dataPoint);
                            i ++;

                        }
                    }
                }
               
                

                loaded = true;
            }
            catch (Exception ex)
            {
                // Suppress
                ExceptionHandler.HandleException(ex);
            }
            return loaded;
        }

        #endregion ADL

        /// <summary>
        /// Gets the url for the video of placing the receiver in the custom mould
        /// </summary>
        /// <param name="productObj">An product containing filters</param>
        public void LoadVideoLinks(object productObj)
        {
            Product prod = (Product)productObj;

            if (prod != null)
            {
                try
                {
                    //Set Algo Package type
                    SetCurrentAlgoPackage(prod.AlgoPackage);

                    string maleVideo = string.Empty;
                    string femaleVideo = string.Empty;

                    // Descendants searches the whole document, not only ProductData. All matching
                    // path elements are pooled, and the first child matching this product wins.
                    IEnumerable<XElement> elements = RootElement.Descendants("MaleEarVideoPath");
                    maleVideo = GetVideoLink(prod, elements);

                    elements = RootElement.Descendants("FemaleEarVideoPath");
                    femaleVideo = GetVideoLink(prod, elements);

                    prod.VideoLinks = new ProductVideoLinks(maleVideo, femaleVideo);
                }
                catch (System.Exception exc)
                {
                    ExceptionHandler.HandleException(exc);
                }
            }
        }

        /// <summary>
        /// Pulls the video link from the xml element for the product        
        /// </summary>
        /// <param name="ap">An product containing filters</param>
        /// <param name="element">The video path elements</param>
        /// <returns>The url of the video for the product</returns>
        private string GetVideoLink(Product ap, IEnumerable<XElement> element)
        {
            string videoPath = string.Empty;

            if (element != null)
            {
                // When no matching element is found, the path is left empty rather than null.
                XElement pathElement = element.Elements().Where(e => MatchesPP(e, ap) && MatchesFF(e, ap)).FirstOrDefault();

                if (pathElement != null)
                {
                    videoPath = pathElement.Value;
                }
            }

            return videoPath;
        }

        /// <summary>
        /// MarketDataLoader - Loads the InSituDomeTypes from XML.
        /// </summary>
        /// <param name="ActiveProductObj"></param>
        /// <returns></returns>
        public bool LoadInSituDomeType(ref object ActiveProductObj)
        {
            bool loaded = true;
            try
            {
                CyveZo.Fuse.Domain.ActiveProduct ap = ActiveProductObj as CyveZo.Fuse.Domain.ActiveProduct;
                //Set Algo Package type
                SetCurrentAlgoPackage(ap.ProductStore.AlgoPackage);

                //Check if elements are a match and pull out the parent element
                XElement xEle = RootElement.Element("ProductData").Element("InSituDomeTypes");
                // The dome section is optional. Without it, or when it does not match this
                // product, ap.InSituDomeTypes is left as it was and the method still returns true.
                if (xEle != null && MatchesFF(xEle, ap.ProductStore) && MatchesPP(xEle, ap.ProductStore))
                {
                    CyveZo.Fuse.DomainSupport.InSituDomeTypes domeTypes = new InSituDomeTypes();
                    domeTypes.ID = xEle.Name.ToString();
                    object dummyObject = domeTypes;

                    //load property values from the product file
                    this.LoadObjectPropertyValue(ref dummyObject, xEle.Element("StringId"), "Name", "ObjectName", ap.ProductStore);

                    //Load Options for possible dome opening types
                    IEnumerable<XElement> xEleCollection = xEle.Elements().Where(e => MatchesPP(e, ap.ProductStore) && MatchesFF(e, ap.ProductStore) && e.Attribute("T").Value.ToUpper() == "O");

                    List<InSituDomeTypeValue> values = new List<InSituDomeTypeValue>();
                    // The same object variable is reused because LoadObjectPropertyValue takes it
                    // by ref. A new value object is created for each option.
                    foreach (XElement xElement in xEleCollection)
                    {
                        dummyObject = new InSituDomeTypeValue();
                        this.LoadObjectPropertyValue(ref dummyObject, xElement.Element("StringId"), "Name", "ObjectName", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref dummyObject, xElement.Element("Description"), "Description", "ObjectName", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref dummyObject, xElement.Element("Frequencies"), "Frequencies", "frequencies", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref dummyObject, xElement.Element("IsRecommended"), "IsRecommended", "bool", ap.ProductStore);
                        this.LoadObjectPropertyValue(ref dummyObject, xElement.Element("VentImagePath"), "VentImagePath", "string", ap.ProductStore);
                        values.Add(dummyObject as InSituDomeTypeValue);
                    }

                    domeTypes.Values = values;
                    ap.InSituDomeTypes = domeTypes;
                }
            }
            catch (Exception ex)
            {
                loaded = false;
                ExceptionHandler.HandleException(ex);
            }
            return loaded;
        }

        /// <summary>
        /// Removes spaces from the given value
        /// </summary>
        /// <param name="value">the value to remove spaces from.</param>
        private string NoSpaces(string value)
        {
            return value.Replace(" ", string.Empty);
        }

        #endregion Public Methods
    }
}
