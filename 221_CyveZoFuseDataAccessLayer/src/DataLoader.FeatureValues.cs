/*
 * Fills feature values and program slots of the active product from the loaded product-data XML.
 * Each XML node is kept or dropped for the current product by the MatchesFF and MatchesPP filters.
 * LoadFeatureValues builds the value dictionary of an enum or toggle feature, setting each value's
 * properties by reflection through LoadObjectPropertyValue; other data types go to
 * SetFeaturePropertyValuesAndDefaults. LoadAccessoryPrograms builds one accessory slot per
 * matching program and gets its environment list from CreateEnvironmentList, which uses
 * GetEnvironments to turn bit masks into names of children of the root EV element. The reset and
 * factory-market loaders fill AvailablePrograms instead.
 */
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataAccessLayerInterface;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.IOUtils;
using CyveZo.Fuse.Support;
using System;

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;

namespace CyveZo.Fuse.DataAccessLayer
{
    /// <summary>
    /// This class implements the AL sequence interfaces.
    /// </summary>
    public sealed partial class DataLoader : IDataAccessLayer
    {
        /// <summary>
        /// Moves the default flag and the current Value from an id with the other ear's prefix to
        /// the id with this ear's prefix. Ids take the form "Side.Name": with Side LEFT_EAR, prefix
        /// is "Left" and otherPrefix "Right", so a default "Right.Forest" is cleared and
        /// "Left.Forest" is flagged instead. Ids that already carry this ear's prefix are left as
        /// they are.
        /// </summary>
        private void SwapNaturalSounds(Feature featureObj)
        {
            string strDefaultID;
            string strFeatureID;

            List<IFeatureValue> listValue = new List<IFeatureValue>(13);

            foreach (KeyValuePair<string, IFeatureValue> kv in featureObj.Values)
            {
                listValue.Add(kv.Value);
            }

            // With no values there is nothing to swap, so the method returns before any default is
            // looked up.
            if (listValue.Count() == 0)
                return;

            // The first default whose id is not "Off" is the one that may be moved to the other
            // side.
            IFeatureValue oldDefault = listValue.Where(ft => ft.IsDefault && ft.FeatureValueId != "Off").FirstOrDefault<IFeatureValue>();
            IFeatureValue newDefault = (IFeatureValue)featureObj.Value;


            string prefix = featureObj.Side == EarSide.LEFT_EAR ? "Left" : "Right";
            string otherPrefix = featureObj.Side == EarSide.RIGHT_EAR ? "Left" : "Right";

            // Takes the part after the first dot, e.g. "Right.Forest" gives "Forest"; an id with
            // no dot gives -1 here, so Substring(0) keeps the whole id.
            int end = oldDefault.FeatureValueId.IndexOf('.');
            string strID = oldDefault.FeatureValueId.Substring(end + 1);
            if (oldDefault.FeatureValueId.StartsWith(otherPrefix))
            {
                strDefaultID = prefix + "." + strID;
                oldDefault.IsDefault = false;
                // Single throws unless exactly one value has the same-side id.
                oldDefault = listValue.Where(ft => ft.FeatureValueId == strDefaultID).Single<IFeatureValue>();
                oldDefault.IsDefault = true;
            }

            end = newDefault.FeatureValueId.IndexOf('.');
            string strIDff = newDefault.FeatureValueId.Substring(end + 1);
            if (newDefault.FeatureValueId.StartsWith(otherPrefix))
            {
                strFeatureID = prefix + "." + strIDff;
                // First throws if no value has the same-side id; only Value changes here, not
                // DefaultFeatureValue.
                newDefault = listValue.Where(ft => ft.FeatureValueId == strFeatureID).First<IFeatureValue>();
                featureObj.Value = newDefault;
            }
        }

        /// <summary>
        /// Method to Load the  values of a feature from the xml
        /// </summary>
        /// <param name="featureObj"></param>
        /// <param name="xFeatureEle"></param>
        /// <param name="strDataType"></param>
        private void LoadFeatureValues(ref Feature featureObj, XElement xFeatureEle, string strDataType, CyveZo.Fuse.Common.IFilters product, bool bIsProgramFeature)
        {
            // Any exception goes to ExceptionHandler, so Values may be left holding only the
            // entries added before the failure.
            try
            {
                // The test reads the strDataType argument for "Enum" but the feature's own
                // DataType for "ToggleButton"; either one selects the discrete-value path.
                if (strDataType == "Enum" || featureObj.DataType == "ToggleButton")
                {

                    // A fresh dictionary replaces any values loaded earlier for this feature.
                    featureObj.Values = new Dictionary<string, IFeatureValue>();

                    #region GETTING ALL VALUES FOR THE FEATURE

                    // Every child of the feature element that passes both product filters becomes
                    // one value, keyed by the child's element name.
                    foreach
                    (
                        XElement xValueElement in xFeatureEle
                                                .Elements()
                                                .Where(x => MatchesFF(x, product) && MatchesPP(x, product))
                    )
                    {
                        IFeatureValue fValueObj = new FeatureValue();
                        fValueObj.FeatureValueId = xValueElement.Name.ToString();
                        LoadFilterValues(fValueObj, xValueElement);

                        // Boxed as object because LoadObjectPropertyValue takes a ref object and
                        // sets properties by reflection on its runtime type.
                        object objToLoad = fValueObj;

                        // Each optional child is loaded only when ElementHasValue approves it. The
                        // property names passed as strings must match properties of FeatureValue,
                        // or GetProperty returns null and SetValue fails inside
                        // LoadObjectPropertyValue.
                        if (ElementHasValue(xValueElement.Element("RatatoskID")))
                        {
                            LoadObjectPropertyValue(ref objToLoad, xValueElement.Element("RatatoskID"), "RatatoskID", "string", product);
                        }
                        if (ElementHasValue(xValueElement.Element("StringId")))
                        {
                            LoadObjectPropertyValue(ref objToLoad, xValueElement.Element("StringId"), "FeatureValueName", "ObjectName", product);
                        }
                        if (ElementHasValue(xValueElement.Element("NeedsBinaural")))
                        {
                            LoadObjectPropertyValue(ref objToLoad, xValueElement.Element("NeedsBinaural"), "NeedsBinaural", "Boolean", product);
                        }

                        if (ElementHasValue(xValueElement.Element("RealTimeNameStringId")))
                        {
                            LoadObjectPropertyValue(ref objToLoad, xValueElement.Element("RealTimeNameStringId"), "FeatureValueRealTimeName", "ObjectName", product);
                        }

                        if (ElementHasValue(xValueElement.Element("DefaultStringId")))
                        {
                            LoadObjectPropertyValue(ref objToLoad, xValueElement.Element("DefaultStringId"), "FeatureValueDefaultName", "ObjectName", product);
                        }

                        if (ElementHasValue(xValueElement.Element("IsDefault")))
                        {
                            LoadObjectPropertyValue(ref objToLoad, xValueElement.Element("IsDefault"), "IsDefault", "bool", product);
                        }

                        if (ElementHasValue(xValueElement.Element("IsFactoryDefault")))
                        {
                            LoadObjectPropertyValue(ref objToLoad, xValueElement.Element("IsFactoryDefault"), "IsFactoryDefault", "bool", product);
                        }

                        if (ElementHasValue(xValueElement.Element("PicturePath")))
                        {
                            LoadObjectPropertyValue(ref objToLoad, xValueElement.Element("PicturePath"), "PicturePath", "string", product);

                            // The picture path is prefixed with ImagePath only when GetPath is set
                            // and both strings are non-empty; e.g. ImagePath "images" and "a.png"
                            // combine to "images\a.png" on Windows.
                            if (GetPath != null)
                            {
                                IFeatureValue obj = (IFeatureValue)objToLoad;
                                if (!String.IsNullOrEmpty(ImagePath) && !String.IsNullOrEmpty(obj.PicturePath))
                                {
                                    obj.PicturePath = Path.Combine(ImagePath, obj.PicturePath);
                                }

                            }
                        }

                        // Each V child of IsDefault that has a PP or FF attribute and matches the
                        // product writes its EV value into lIsDefaultEV, so the last matching V
                        // wins.
                        if ((xValueElement.Element("IsDefault") != null) && (xValueElement.Element("IsDefault").Elements("V") != null))
                        {
                            foreach
                            (
                                XElement xV in xValueElement.Element("IsDefault")
                                                            .Elements("V")
                                                            .Where(e => e.Attribute("PP") != null || e.Attribute("FF") != null)
                            )
                            {
                                BigInteger visibleValue = GetFilterValue(xV, "FF");
                                BigInteger audienceValue = GetFilterValue(xV, "PP");

                                if (MatchesPP(product, audienceValue) &&
                                    MatchesFF(product, visibleValue))
                                {
                                    fValueObj.lIsDefaultEV = GetLongFilterValue(xV, "EV");
                                }
                            }
                        }
                        // Same rule for the factory default: the last matching V sets
                        // lIsFactoryDefaultEV.
                        if ((xValueElement.Element("IsFactoryDefault") != null) && (xValueElement.Element("IsFactoryDefault").Elements("V") != null))
                        {
                            foreach (XElement xV in xValueElement.Element("IsFactoryDefault").Elements("V").Where(e => e.Attribute("PP") != null || e.Attribute("FF") != null))
                            {
                                BigInteger visibleValue = GetFilterValue(xV, "FF");
                                BigInteger audienceValue = GetFilterValue(xV, "PP");

                                if (MatchesFF(product, visibleValue) &&
                                    MatchesPP(product, audienceValue))
                                {
                                    fValueObj.lIsFactoryDefaultEV = GetLongFilterValue(xV, "EV");
                                }
                            }
                        }

                        // Dictionary.Add throws on a duplicate element name; the outer catch then
                        // stops loading the remaining values.
                        featureObj.Values.Add(fValueObj.FeatureValueId, fValueObj);

                    }

                    // Current and default value are both the first value flagged IsDefault in
                    // dictionary enumeration, or null when none is flagged.
                    featureObj.Value = featureObj.DefaultFeatureValue = (IFeatureValue)featureObj.Values.Values.FirstOrDefault(fv => fv.IsDefault);
                    featureObj.DefaultFactoryFeatureValue = (IFeatureValue)featureObj.Values.Values.FirstOrDefault(fv => fv.IsFactoryDefault);
                    #endregion
                }
                else
                {
                    // These data types are loaded as Int32 whatever strDataType says; e.g. a
                    // DataType containing "EVFT.PNR" gives "Int32".
                    string correctDataType = (featureObj.DataType == "melody" || featureObj.DataType == "Range" || featureObj.DataType == "OnOffRange" || featureObj.DataType  == "HIVC" || featureObj.DataType.Contains("EVFT.PNR") || featureObj.DataType.Contains("EVFT.Volume")) ? "Int32" : strDataType;
                    // DefaultValue feeds the normal default (last argument false) and, when no
                    // DefaultFactoryValue exists, the factory default too (true). When
                    // DefaultFactoryValue is present, it alone sets the factory default.
                    if (xFeatureEle.Element("DefaultValue") != null)
                    {
                        SetFeaturePropertyValuesAndDefaults(ref featureObj, xFeatureEle.Element("DefaultValue"), correctDataType, product, false);
                        if (xFeatureEle.Element("DefaultFactoryValue") == null)
                        {
                            SetFeaturePropertyValuesAndDefaults(ref featureObj, xFeatureEle.Element("DefaultValue"), correctDataType, product, true);
                        }
                    }
                    if (xFeatureEle.Element("DefaultFactoryValue") != null)
                    {
                        SetFeaturePropertyValuesAndDefaults(ref featureObj, xFeatureEle.Element("DefaultFactoryValue"), correctDataType, product, true);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Method to Load Value of an Object Property
        /// </summary>
        /// <param name="ObjectToLoad"></param>
        /// <param name="xEleProperty"></param>
        /// <param name="strPropertyName"></param>
        /// <param name="strDataType"></param>
        private void LoadObjectPropertyValue(ref object ObjectToLoad, XElement xEleProperty, string strPropertyName, string strDataType, CyveZo.Fuse.Common.IFilters product)
        {
            // pe is lazy, so the filter runs again at each ToList, Count and Contains below.
            try
            {
                String dataType = strDataType;
                IEnumerable<String> pe = Enumerable.Cast<XElement>(xEleProperty.Elements().Where(e => MatchesFF(e, product) && MatchesPP(e, product)))
                         .Select(xSubEle => xSubEle.Value);

                // True when no child carries an EV attribute and the element is not IsDefault. In
                // that case exactly one child must match the product, or a Critical DFuseException
                // is raised. The catch below handles it, so the property stays unset.
                // IsFactoryDefault is not exempt.
                bool multipleVWithoutAttr = (!xEleProperty.Elements().ToList().Exists(e => e.Attribute("EV") != null) &&
                                                xEleProperty.Name.ToString() != "IsDefault");

                if ((multipleVWithoutAttr) && (pe.ToList().Count != 1))
                {
                    throw new DFuseException("Check SPD file for Error, Error may be neg Node: " + xEleProperty.Parent.Name.ToString()
                        + "\\" + xEleProperty.Name.ToString(), ExceptionSeverity.Critical);
                }

                // With no matching child, nothing is set and the property keeps its previous
                // value.
                if (pe.Count<String>() > 0)
                {

                    string val = pe.ToList().First().ToString();


                    // For the two default flags, any matching "1" beats the first value: pe
                    // ["0","1"] gives val "1".
                    if (xEleProperty.Name.ToString() == "IsDefault" && pe.Contains("1"))
                        val = pe.FirstOrDefault(v => v == "1");

                    if (xEleProperty.Name.ToString() == "IsFactoryDefault" && pe.Contains("1"))
                        val = pe.FirstOrDefault(v => v == "1");

                    // Unlisted data type strings fall through the switch, and no property is set.
                    switch (dataType)
                    {
                        case "string":

                            ObjectToLoad.GetType().GetProperty(strPropertyName).SetValue(ObjectToLoad, val, null);
                            break;

                        case "bool":
                        case "Boolean":
                            // "False".ToLower() is "false", so only "0", "false", "1" and "true"
                            // are accepted, case-sensitively. A value such as "True" leaves the
                            // property unchanged.
                            if (val == "0" || val == "False".ToLower())
                            {
                                ObjectToLoad.GetType().GetProperty(strPropertyName).SetValue(ObjectToLoad, false, null);
                            }
                            else
                            {
                                if (val == "1" || val == "True".ToLower())
                                {
                                    ObjectToLoad.GetType().GetProperty(strPropertyName).SetValue(ObjectToLoad, true, null);
                                }
                            }
                            break;

                        case "melody":
                        case "Single":
                        case "HIVC":
                        case "int":
                        case "Int32":
                        case "Range":
                        case "Int16":
                        case "Int64":
                        case "short":
                        case "EVFT.Volume":
                        case "EVFT.PNR":
                            // Every numeric case parses the text as a long with the invariant
                            // culture and then converts it to the property's own type. So "1.5"
                            // fails to parse even for a Single property, and "70000" into an Int16
                            // property raises OverflowException.
                            object convertedObj = Convert.ChangeType(long.Parse(val,CultureInfo.InvariantCulture), ObjectToLoad.GetType().GetProperty(strPropertyName).PropertyType, CultureInfo.InvariantCulture);
                            ObjectToLoad.GetType().GetProperty(strPropertyName).SetValue(ObjectToLoad, convertedObj, null);
                            break;
                        case "ADLSupportLevels":
                            // The parsed integer is cast straight to the enum, with no check that
                            // the number is a defined member.
                            ADLSupportLevels ob = (ADLSupportLevels)int.Parse(val, CultureInfo.InvariantCulture);
                            ObjectToLoad.GetType().GetProperty(strPropertyName).SetValue(ObjectToLoad, ob, null);
                            break;
                        case "ObjectName":
                            ObjectName oj = GetObjectName(val);
                            ObjectToLoad.GetType().GetProperty(strPropertyName).SetValue(ObjectToLoad, oj, null);
                            break;
                        case "frequencies":
                            List<double> freq = new List<double>();
                            // Values are split on single spaces, and Double.Parse uses the current
                            // culture; two spaces in a row give an empty item that fails to parse.
                            var strList = val.Split(' ');
                            foreach (var stritem in strList)
                            {
                                freq.Add(Double.Parse(stritem));
                            }
                            ObjectToLoad.GetType().GetProperty(strPropertyName).SetValue(ObjectToLoad, freq, null);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // All failures here, the Critical exception above among them, end in
                // ExceptionHandler; the method itself does not rethrow.
                ExceptionHandler.HandleException(e);
            }
        }

        #region IDataAccessLayer Methods

        /// <summary>
        /// Loads the accessory programs.
        /// </summary>
        /// <param name="ActiveProductObj">The active product obj.</param>
        /// <returns>true if data was successfully loaded; false otherwise.</returns>
        public bool LoadAccessoryPrograms(ref object ActiveProductObj)
        {
            try
            {
                // A non-ActiveProduct argument makes the cast throw, which the catch turns into
                // false; null returns false directly.
                ActiveProduct ap = (ActiveProduct)ActiveProductObj;
                if (ap == null)
                    return false;

                IFilters  product = ap.ProductStore;
                this.SetCurrentAlgoPackage(ap.ProductStore.AlgoPackage);

                // Keeps matching programs whose T attribute is "O" in any case; a program without
                // T throws while the loop enumerates, which the catch below turns into false.
                IEnumerable<XElement> progs = RootElement
                                                .Element("ProductData")
                                                .Element("AccessoryPrograms")
                                                .Elements()
                                                .Where(e => MatchesFF(e, product) && MatchesPP(e, product) && e.Attribute("T").Value.ToUpper() == "O");

                // Accessory slots are numbered from 5 upward: the first program gets 5, the second
                // 6.
                var index = 5;
                foreach (XElement xC in progs)
                {
                    var program = new ProgramSlot(index++, ap.FrameWorkController);
                    string listType;
                    List<string> environments = CreateEnvironmentList(xC, ap.ProductStore, out listType);
                    // When CreateEnvironmentList returns null, listType stays "EXCLUDES", so
                    // EnvironmentExcludes is set to null.
                    if (listType == "EXCLUDES")
                        program.EnvironmentExcludes = environments;

                    if (listType == "INCLUDES")
                        program.EnvironmentIncludes = environments;

                    program.DefaultEnvironmentName = GetDefaultProgramEnvironment(xC, ap.ProductStore);
                    program.AutoProgramType = GetAutoProgramType(xC, ap.ProductStore);
                    program.IsAvailable = MatchesPP(xC, ap.ProductStore) && MatchesFF(xC, ap.ProductStore);

                    ap.AccessoryPrograms.Add(program);
                }

                // MaxSlots equals the number of accessory programs just added.
                ap.AccessoryPrograms.MaxSlots = (ushort)ap.AccessoryPrograms.Count();
            }
            catch
            {
                // Unlike the other loaders, the exception is dropped without reaching
                // ExceptionHandler; only the false result reports it.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the environment list.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="listType">Type of the list.</param>
        /// <returns></returns>
        public List<string> CreateEnvironmentList(XElement program, IFilters product, out string listType)
        {
            // listType defaults to "EXCLUDES". Only the first PPEnvs child matching PP and the
            // first FFEnvs child matching FF are used; each element's text is its list type and
            // its EV attribute a bit mask of environments.
            List<string> environments = new List<string>();
            listType = "EXCLUDES";
            XElement xPPEnv = program.Elements().Where(e => e.Name != null && e.Name.LocalName == "PPEnvs" && MatchesPP(e, product)).FirstOrDefault<XElement>();
            XElement xFFEnv = program.Elements().Where(e => e.Name != null && e.Name.LocalName == "FFEnvs" && MatchesFF(e, product)).FirstOrDefault<XElement>();
            // With neither list present, null is returned and listType stays "EXCLUDES".
            if ((xPPEnv == null) && (xFFEnv == null))
            {
                return null;
            }
            else if (xPPEnv == null)
            {
                // With one list only, its text becomes listType unchecked, and callers act only on
                // "EXCLUDES" or "INCLUDES".
                listType = xFFEnv.Value;
                return this.GetEnvironments(GetFilterValue(xFFEnv, "EV"));
            }
            else if (xFFEnv == null)
            {
                listType = xPPEnv.Value;
                return this.GetEnvironments(GetFilterValue(xPPEnv, "EV"));
            }


            
            string xPPType = xPPEnv.Value;
            string xFFType = xFFEnv.Value;
            // The FF list is held in excludes and the PP list in includes whatever their types;
            // the branches below combine them.
            List<string> excludes = this.GetEnvironments(GetFilterValue(xFFEnv, "EV"));
            List<string> includes = this.GetEnvironments(GetFilterValue(xPPEnv, "EV"));

            if (xPPType == "EXCLUDES" && xFFType == "EXCLUDES")
            {
                // Both lists exclude, so the result is their union in FF order, then new PP items:
                // FF {A,B} and PP {B,C} give {A,B,C}.
                environments = excludes.ToList();
                foreach (string s in includes)
                {
                    if (!environments.Contains(s))
                        environments.Add(s);
                }
                listType = "EXCLUDES";
                return environments;
            }
            else if (xPPType == "EXCLUDES" && xFFType == "INCLUDES")
            {
                //mixed list, one is excludes and the other is an include list, therefore the eliminations that are missing from the excludes be subtracted from the includes gives the output
                environments = excludes.ToList();
                // Here excludes holds the FF include list and includes the PP exclude list: FF
                // {A,B,C} minus PP {B} gives INCLUDES {A,C}.
                foreach (string s in includes)
                {
                    if (environments.Contains(s))
                        environments.Remove(s);
                }
                listType = "INCLUDES";
                return environments;
            }
            else if (xPPType == "INCLUDES" && xFFType == "EXCLUDES")
            {
                //mixed list, one is excludes and the other is an include list, therefore the eliminations that are missing from the excludes be subtracted from the includes gives the output
                environments = includes.ToList();
                // PP include list minus FF exclude list: PP {A,B} and FF {B} give INCLUDES {A}.
                foreach (string s in excludes)
                {
                    if (environments.Contains(s))
                        environments.Remove(s);
                }
                listType = "INCLUDES";
                return environments;
            }
            else if (xPPType == "INCLUDES" && xFFType == "INCLUDES")
            {
                // Both include, so the result is their intersection in PP order: PP {A,B} and FF
                // {B,C} give {B}. An item repeated in either list is added once per matching pair.
                foreach (string item1 in includes)
                    foreach (string item2 in excludes)
                    {
                        if (item1.Equals(item2))
                            environments.Add(item1);
                    }
                listType = "INCLUDES";
                return environments;
            }

            // Reached when both lists are present and either text is neither "EXCLUDES" nor
            // "INCLUDES".
            throw new DFuseException("Unknown List Type");
        }

        /// <summary>
        /// Returns, in document order, the names of the root EV children whose BitInx bit is set in
        /// evVal: mask 5 (binary 101) selects BitInx 0 and 2. A child without BitInx makes the int
        /// conversion of the null attribute throw ArgumentNullException.
        /// </summary>
        private List<string> GetEnvironments(BigInteger evVal)
        {
            List<string> environments = new List<string>();

            // loop through EV Element to find matching environments
            foreach (XElement xEV in RootElement.Element("EV").Elements().Where(e => (evVal & (BigInteger.One << (int)e.Attribute("BitInx"))) != 0))
            {
                environments.Add(xEV.Name.LocalName);
            }

            return environments;
        }

        /// <summary>
        /// Returns the first matching, non-empty AutoProgramType child text when it is Magnet, DAI,
        /// BTP or SAS, and an empty string otherwise.
        /// </summary>
        private string GetAutoProgramType(XElement programElement, IFilters product)
        {
            string autoProgType = String.Empty;

            if (programElement == null)
                return autoProgType;

            // A program without an AutoProgramType element throws here; no catch exists in this
            // method, so the caller's handler decides the outcome.
            XElement xC = programElement.Element("AutoProgramType").Elements().Where(e => MatchesFF(e, product) && MatchesPP(e, product) && ElementHasValue(e)).FirstOrDefault<XElement>();
            if (xC == null)
                return autoProgType;

            string strEnabled = xC.Value;
            if (strEnabled == "Magnet" || strEnabled == "DAI" || strEnabled == "BTP" || strEnabled == "SAS")
            {
                autoProgType = xC.Value;
            }
            else
            {
                autoProgType = String.Empty;
            }

            return autoProgType;
        }

        /// <summary>
        /// Reads the first matching DefaultEnvs child as a bit mask and returns the first
        /// environment, in EV document order, whose bit is set. E.g. "6" selects BitInx 1 and 2,
        /// whichever comes first. Non-numeric text or no set bit gives an empty string.
        /// </summary>
        private string GetDefaultProgramEnvironment(XElement programElement, IFilters product)
        {
            if (programElement == null)
                return String.Empty;

            // As with AutoProgramType, a missing DefaultEnvs element throws to the caller.
            XElement xC = programElement.Element("DefaultEnvs").Elements().Where(e => MatchesFF(e, product) && MatchesPP(e, product) && ElementHasValue(e)).FirstOrDefault<XElement>();

            if (xC == null)
                return String.Empty;

            BigInteger id;
            if (BigInteger.TryParse(xC.Value, out id))
            {
                List<string> valList = GetEnvironments(id);
                if (valList == null || valList.Count==0)
                    return String.Empty;

                return valList[0];
            }

            return String.Empty;
        }

        /// <summary>
        /// Loads the reset program data.
        /// </summary>
        /// <param name="activeProductObj">The active product obj.</param>
        /// <returns></returns>
        private bool LoadResetProgramData(ref ActiveProduct activeProductObj, string productID)
        {
            // Adds a single slot numbered 1 and sets MaxSlots and MaximumPrograms to the product's
            // MaxProgramCount, cast to ushort. A null product or store raises DFuseException,
            // which is handled and returns false.
            try
            {
                if (activeProductObj != null && activeProductObj.ProductStore != null)
                {
                    ProgramSlot restoreProgram = new ProgramSlot(1, activeProductObj.FrameWorkController);
                    // The session preference "ResetEnvironment" names the slot's environment when
                    // it is a PreferenceString; otherwise DefaultRestoreEnvName is used.
                    PreferenceString resetEnvName = Session.Instance.FindPreference("ResetEnvironment") as PreferenceString;
                    if (resetEnvName != null)
                        restoreProgram.DefaultEnvironmentName = resetEnvName.Value;
                    else
                        restoreProgram.DefaultEnvironmentName = DefaultRestoreEnvName;
                    activeProductObj.AvailablePrograms.Add(restoreProgram);
                    activeProductObj.AvailablePrograms.MaxSlots = activeProductObj.MaximumPrograms = (ushort)activeProductObj.ProductStore.MaxProgramCount;
                }
                else
                {
                    throw new DFuseException("LoadResetProgramData:ActiveProduct cannot be Null");
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the factorymarket program data.
        /// </summary>
        /// <param name="activeProductObj">The active product obj.</param>
        /// <param name="productID">The product ID.</param>
        /// <returns></returns>
        private bool LoadFactorymarketProgramData(ref ActiveProduct activeProductObj, string productID)
        {
            try
            {
                // A missing or malformed FactoryMarket.mkt makes Load throw; the catch reports it
                // and returns false.
                XElement xEle = XElement.Load(System.IO.Path.Combine(this.MarketFilesPath, "FactoryMarket.mkt"));

                if (xEle != null && xEle.Element("Families") != null)
                {
                    XElement xFamEle = xEle.Element("Families");
                    if (xFamEle != null)
                    {
                        // Matches products whose ID attribute contains productID as a substring,
                        // so "12" matches both "A12" and "120".
                        List<XElement> temp = xFamEle
                                                .DescendantsAndSelf("Product")
                                                .Where(p => p.Attribute("ID").Value.Contains(productID))
                                                .ToList();
                        // One or two matches are accepted, and only the first is used.
                        if (temp.Count() < 1 || temp.Count() > 2)
                        {
                            throw new DFuseException("Can't find matching Active product or too many active products are found from factory market file.");
                        }
                        XElement actProgInfo = temp.First();

                        if (actProgInfo.Element("Programs") == null
                                || actProgInfo.Element("Programs").Attributes().Count() < 1)
                        {
                            throw new DFuseException("Product Programs info is not available from Factory Market file.");
                        }

                        int iIndex = 1;
                        // Each non-empty attribute of Programs becomes a slot numbered 1, 2, and
                        // so on in attribute order; empty values are skipped and take no number.
                        foreach
                        (
                            XAttribute lTuple in
                            actProgInfo.Element("Programs")
                                .Attributes()
                        )
                        {
                            if (!String.IsNullOrEmpty(lTuple.Value))
                            {
                                ProgramSlot ps = new ProgramSlot(iIndex++, activeProductObj.FrameWorkController);
                                ps.DefaultEnvironmentName = lTuple.Value;
                                activeProductObj.AvailablePrograms.Add(ps);
                            }
                        }
                        // MaxProgramNumber is parsed as a UInt16, with the invariant culture,
                        // after trimming; a missing attribute or bad number throws into the catch.
                        activeProductObj.AvailablePrograms.MaxSlots = activeProductObj.MaximumPrograms = Convert.ToUInt16(actProgInfo.Attribute("MaxProgramNumber").Value.Trim(), CultureInfo.InvariantCulture);
                        // Pads with unnamed slots up to the maximum: 3 named programs and a
                        // maximum of 6 add slots 4, 5 and 6; with more named programs than the
                        // maximum nothing is added.
                        for (int i = activeProductObj.AvailablePrograms.Count(); i < activeProductObj.MaximumPrograms; i++)
                            activeProductObj.AvailablePrograms.Add(new ProgramSlot(i + 1, activeProductObj.FrameWorkController));
                    }
                    else
                    {
                        throw new DFuseException("Factory Market file is not loaded");
                    }
                }
                else
                {
                    throw new DFuseException("No Program Information found in the  Factory Market file for the selected Product");
                }

            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
                return false;
            }
            return true;
        }
        #endregion
    }
}
