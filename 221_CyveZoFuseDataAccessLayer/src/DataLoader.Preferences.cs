/*
 * Loads layered preference files into the session's preference list and writes them back to disk.
 * LoadPreferenceData turns a SourcePreference flag mask into a sorted list of sources. For each
 * source, LoadPrefFiles reads the file, keeps the parsed tree in a per-source field, checks its
 * version and hands the tree to LoadPreference. LoadPreference creates a preference the first time
 * its ID appears and lets later sources overwrite it through OverwritePref. SavePreferenceData
 * builds one document per requested source from a version element, that source's preferences and
 * the machine file's print settings, so saving market or print data relies on trees kept by an
 * earlier load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataAccessLayerInterface;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using System.Globalization;

namespace CyveZo.Fuse.DataAccessLayer
{
    /// <summary>
    ///  Business Interaction Layer Class.
    /// </summary>
    public sealed partial class DataLoader : IDataAccessLayer
    {
        /// <summary>
        /// Loads pediatric defaults from a fixed file in the common application data folder. The
        /// first call creates the session object and later calls reload the existing one.
        /// </summary>
        public void LoadPediatricPreferenceData()
        {
            // The folder and file name are joined by plain formatting, which inserts no path
            // separator, so CommonAppData has to end with one for the file to sit inside that
            // folder.
            var filePath = string.Format(CultureInfo.InvariantCulture, "{0}{1}", CommonAppData, "PediatricsDefault.pref");
            // Reusing the existing object on later calls keeps any reference to it pointing at the
            // same instance and leaves the reload to its LoadPreferences method.
            if (CyveZo.Fuse.Domain.Session.Instance.PediatricsPreferences == null)
            {
                CyveZo.Fuse.Domain.Session.Instance.PediatricsPreferences = new PediatricsPreferences(filePath);
            }
            else
            {
                CyveZo.Fuse.Domain.Session.Instance.PediatricsPreferences.LoadPreferences(filePath);
            }
        }

        /// <summary>
        /// This functon loads the preferences from all available sources
        /// </summary>
        public bool LoadPreferenceData()
        {
            //This remove unwanted appdata folder created by machine config app, need to remove entire folder
            RemoveApplicationClassAutoCreatedFolder();
            // All five sources are requested here. The overload below sorts them, so the order
            // written in this expression has no effect on the order in which they are applied.
            return LoadPreferenceData(SourcePreference.User | SourcePreference.Machine | SourcePreference.Market | SourcePreference.Brand | SourcePreference.Platform);
        }

        /// <summary>
        /// This functon loads the preferences from sources as per the input parameter
        /// </summary>
        /// <param name="sourcepreference">SourcePreference enums</param>
        public bool LoadPreferenceData(object sourcepreference)
        {
            // Starts true and is ANDed with each source's result, so one failing source makes the
            // whole load report false. The non-short-circuit &= still loads every remaining
            // source.
            bool bRetVal = true;
            var sources = new List<SourcePreference>();
            // The argument is unboxed straight to int, so it has to be a boxed SourcePreference or
            // int. Any other boxed type throws InvalidCastException before anything loads.
            int Sourcepref = (int)sourcepreference;
            Array values = Enum.GetValues(typeof(SourcePreference));
            for (int i = 0; i < values.Length; i++)
            {
                int Value = (int)values.GetValue(i);
                // Keeps every enum member whose bits are all present in the mask, combined members
                // included. For example, a mask of 5 (binary 101) admits members valued 1, 4 and 5
                // but not 2 or 3.
                if ((Value & Sourcepref) == Value)
                {
                    sources.Add((SourcePreference)values.GetValue(i));
                }
            }
            // Sorting by enum value fixes the load order: sources with higher values load later
            // and, through OverwritePref, replace the defaults set by lower ones.
            sources.Sort();
            Logger.LogTimeStudyStart("LoadPreferenceData load time");

            // The session list is emptied first, so preferences are rebuilt only from the files
            // loaded below and nothing survives from a previous load.
            CyveZo.Fuse.Domain.Session.Instance.Preferences.Clear();

            foreach (SourcePreference pref in sources)
            {
                bRetVal &= LoadPrefFiles(pref);
            }
            Logger.LogTimeStudyEnd("LoadPreferenceData load time", "Preference data load time.");
            return bRetVal;
        }

        /// <summary>
        /// Writes one file per source named in the flag mask. Returns true once the loop finishes,
        /// even if a write was refused for lack of access, and false when any other exception
        /// reaches the outer handler.
        /// </summary>
        public bool SavePreferenceData(object sourcepreference)
        {
            string filePath = null;
            bool retVal = false;

            try
            {
                var sources = new List<SourcePreference>();
                int Sourcepref = (int)sourcepreference;
                // Same mask filter as in LoadPreferenceData. No sort is needed because
                // Enum.GetValues already returns members ordered by value.
                Array values = Enum.GetValues(typeof(SourcePreference));
                for (int i = 0; i < values.Length; i++)
                {
                    int Value = (int)values.GetValue(i);
                    if ((Value & Sourcepref) == Value)
                    {
                        sources.Add((SourcePreference)values.GetValue(i));
                    }
                }

                foreach (SourcePreference pref in sources)
                {
                    XElement xPref = new XElement("Preferences");
                    // GetPreferencesElement supplies the Preferences element for this source
                    // through the ref parameter. If it has no child elements, the check further
                    // down skips writing the file.
                    GetPreferencesElement(ref xPref, pref);
                    XDocument xDoc = new XDocument();
                    // The root always holds Version, Preferences and Print in this order. For the
                    // Market source this document is replaced in the switch below.
                    xDoc.Add(new XElement("Root",
                        GetCurrentVersion(),
                        xPref,
                        GetPrintPref()
                        )
                    );

                    switch (pref)
                    {
                        case SourcePreference.Platform:
                            // Platform and Brand files go back into the XmlPath folder that
                            // LoadPrefFiles reads from. Here the parts are joined by formatting
                            // rather than Path.Combine, so XmlPath needs a trailing separator.
                            filePath = string.Format(CultureInfo.InvariantCulture, "{0}{1}", XmlPath, "Preferences.pref");
                            break;
                        case SourcePreference.Brand:
                            filePath = string.Format(CultureInfo.InvariantCulture, "{0}{1}", XmlPath, string.Format("{0}.pref", BrandName));
                            break;
                        case SourcePreference.User:
                            filePath = string.Format(CultureInfo.InvariantCulture, "{0}{1}", userAppData, "User.pref");
                            break;
                        case SourcePreference.Machine:
                            filePath = string.Format(CultureInfo.InstalledUICulture, "{0}{1}", CommonAppData, "Machine.pref");
                            break;
                        // A combined Brand|Platform member passes the mask filter when both bits
                        // are set, but it maps to no file of its own.
                        case SourcePreference.Brand | SourcePreference.Platform:
                            break;
                        case SourcePreference.Market:
                            // The market file keeps everything else in the loaded market tree, and
                            // only its Preferences child is swapped for the one just built. This
                            // needs the market source to have been loaded first; a tree without a
                            // Preferences element throws, and the method returns false.
                            xDoc = new XDocument(xmlMktPref);
                            xDoc.Elements().First().Element("Preferences").ReplaceWith(xPref);
                            // Saved to the same market file the layer is loaded from.
                            filePath = GetSlPMarketPref(MarketFilesPath, CommonAppData, BrandName) ?? Path.Combine(MarketFilesPath, "Market.pref");
                            break;
                    }
                    // Nothing is written when the source produced no preference elements, so an
                    // empty preference set never overwrites an existing file.
                    if (xDoc != null && filePath != null && xPref.HasElements)
                    {
                        // Creating the folder first lets the save succeed where the target folder
                        // does not exist yet.
                        if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                        }
                        try
                        {
                            xDoc.Save(filePath);
                        }
                        catch (UnauthorizedAccessException ua)
                        {
                            // A refused write is only logged: the loop moves on to the next source
                            // and the method still returns true.
                            Logger.LogData(ua.Message, false);
                        }
                    }
                }
                retVal = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Returns Currrent Application version
        /// </summary>
        private XElement GetCurrentVersion()
        {
            var fuseVerArr = CurrentVersion.ToString().Split('.');
            var currMajorVerionNo = int.Parse(fuseVerArr[0], CultureInfo.InvariantCulture);
            var currMinorVersionNo = fuseVerArr.Length > 1 ? int.Parse(fuseVerArr[1], CultureInfo.InvariantCulture) : 0;
            return new XElement("Version", new XAttribute("Major", currMajorVerionNo), new XAttribute("Minor", currMinorVersionNo));
        }

        /// <summary>
        /// Returns print pereference from machine pref file
        /// </summary>
        private XElement GetPrintPref()
        {
            XElement ePrntpref = new XElement("Print");
            // The machine file's Print element is used only when that file was loaded and has
            // child elements; otherwise an empty Print element is written. If the file has
            // children but no Print element, null is returned, and XElement construction ignores
            // null content, so the saved root then has no Print element.
            if (xmlMachinePref != null && xmlMachinePref.Elements() != null && xmlMachinePref.Elements().Count() > 0)
            {
                ePrntpref = xmlMachinePref.Element("Print");
            }
            return ePrntpref;
        }

        /// <summary>
        /// This method loads the preference element if file path is valid
        /// </summary>
        /// <param name="source">SourcePreference enum</param>
        private bool LoadPrefFiles(SourcePreference source)
        {
            // Only the CheckVersion result decides the return value. It stays false when an
            // optional file is absent or any exception is caught.
            bool isValidPref = false;
            bool mandatory = false;
            string strPrefFile = string.Empty;
            XElement xPrefFile = null;

            try
            {
                switch (source)
                {
                    // Platform, Brand and Market are mandatory and loaded without an existence
                    // check. Machine and User are optional and skipped when their file is absent.
                    case SourcePreference.Platform:
                        mandatory = true;
                        strPrefFile = Path.Combine(XmlPath, "Preferences.pref");
                        // Each parsed tree is also kept in a per-source field, such as xmlMainPref
                        // here, that other members read. Saving uses xmlMktPref for the market
                        // file and xmlMachinePref for the print element.
                        xPrefFile = xmlMainPref = XElement.Load(strPrefFile);
                        break;
                    case SourcePreference.Brand:
                        mandatory = true;
                        strPrefFile = Path.Combine(XmlPath, String.Format("{0}.pref", BrandName));
                        xPrefFile = xmlBrandPref = XElement.Load(strPrefFile);
                        break;
                    case SourcePreference.Market:
                        {
                            mandatory = true;
                            // The shared Market.pref is loaded first and then replaced by a
                            // market-specific file when GetSlPMarketPref finds one. The shared
                            // file therefore has to exist even when a specific one is used.
                            strPrefFile = Path.Combine(MarketFilesPath, "Market.pref");
                            xPrefFile = xmlMktPref = XElement.Load(strPrefFile);
                            string matketPrefPath = GetSlPMarketPref(MarketFilesPath, CommonAppData, BrandName);
                            if (matketPrefPath != null)
                            {
                                strPrefFile = matketPrefPath;
                                xPrefFile = xmlMktPref = XElement.Load(strPrefFile);
                            }
                        }
                        break;
                    case SourcePreference.Machine:
                        strPrefFile = Path.Combine(CommonAppData, "Machine.pref");
                        if (File.Exists(strPrefFile))
                        {
                            xPrefFile = xmlMachinePref = XElement.Load(strPrefFile);
                        }
                        break;
                    case SourcePreference.User:
                        strPrefFile = Path.Combine(userAppData, "User.pref");
                        if (File.Exists(strPrefFile))
                        {
                            xPrefFile = xmlUserPref = XElement.Load(strPrefFile);
                        }
                        break;
                    // A combined Brand|Platform member loads nothing. strPrefFile stays empty, so
                    // the checks below skip it.
                    case SourcePreference.Brand | SourcePreference.Platform:
                        break;
                }

                // XElement.Load already throws FileNotFoundException for a missing mandatory file,
                // so both paths end in the same handler. That handler logs the message and passes
                // it to ExceptionHandler, and the method then returns false.
                if (mandatory && !File.Exists(strPrefFile))
                {
                    throw new FileNotFoundException(string.Format("{0} is missing", strPrefFile));
                }
                if (!string.IsNullOrEmpty(strPrefFile) && File.Exists(strPrefFile))
                {
                    // The tree is applied even when CheckVersion reports false. The version result
                    // only affects what this method returns.
                    isValidPref = CheckVersion(xPrefFile, strPrefFile);
                    LoadPreference(source, xPrefFile);
                }

            }
            catch (FileNotFoundException fe)
            {
                Logger.LogData(fe.Message, false);
                ExceptionHandler.HandleException(fe);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return isValidPref;
        }

        /// <summary>
        /// return market preference file path
        /// </summary>
        /// <param name="marketFolderPath">Market folder path</param>
        /// <param name="tagPath">common app folder path</param>
        /// <param name="tagExtension">abbreviation</param>
        /// <returns>Market preference file path</returns>
        private string GetSlPMarketPref(string marketFolderPath, string tagPath, string tagExtension)
        {
            // Searches the top level of tagPath for files whose extension is tagExtension, and
            // treats each file name without its extension as a market subfolder name. For example,
            // a file Alpha.ext leads to marketFolderPath\Alpha\Market.pref. The first match in the
            // order Directory.GetFiles returns wins; each folder lacking Market.pref is logged and
            // skipped, and null means none matched.
            string[] files = Directory.GetFiles(tagPath, string.Format("*.{0}", tagExtension), SearchOption.TopDirectoryOnly);
            if (files.Length > 0)
            {
                string fileName, filePath;
                foreach (string file in files)
                {
                    fileName = Path.GetFileNameWithoutExtension(file);

                    filePath = Path.Combine(marketFolderPath, fileName);
                    if (Directory.Exists(filePath) && File.Exists(Path.Combine(filePath, "Market.pref")))
                        return Path.Combine(filePath, "Market.pref");
                    Logger.LogData(string.Format("File \"{0}\\{1}\" is not exist", filePath, "Market.pref"), false);
                }
            }
            return null;
        }

        /// <summary>
        /// This method loads the preference element
        /// </summary>
        /// <param name="elePref">Preference element</param>
        private void LoadNewPreference(XElement elePref)
        {
            // ID and Type are read outside the try block. LoadPreference has already checked that
            // ID and DefaultValue exist before calling here.
            string strPrefID = elePref.Attribute("ID").Value;
            string strType = elePref.Attribute("Type").Value;
            try
            {
                // Each case builds the preference with Value equal to DefaultValue and records
                // Platform as its Source, whichever source file introduced it.
                switch (strType)
                {
                    case "Boolean":
                        // Only the text 1 means true; any other DefaultValue, such as true or 0,
                        // gives false.
                        Session.Instance.Preferences.Add(new PreferenceBool { ID = strPrefID, Type = PreferenceDataType.BOOL, Name = GetObjectNameNew(elePref, "Name"), DefaultValue = elePref.Attribute("DefaultValue").Value.ToString() == "1" ? true : false, Value = elePref.Attribute("DefaultValue").Value.ToString() == "1" ? true : false, Source = SourcePreference.Platform });
                        break;
                    case "Int":
                        // Int values are parsed as Int64 with the invariant culture, so a
                        // non-numeric DefaultValue throws and the preference is not added.
                        Session.Instance.Preferences.Add(new PreferenceNumber { ID = strPrefID, Type = PreferenceDataType.INT, Name = GetObjectNameNew(elePref, "Name"), DefaultValue = Int64.Parse(elePref.Attribute("DefaultValue").Value.ToString(), CultureInfo.InvariantCulture), Value = Int64.Parse(elePref.Attribute("DefaultValue").Value.ToString(), CultureInfo.InvariantCulture), Source = SourcePreference.Platform });
                        break;
                    case "String":
                        Session.Instance.Preferences.Add(new PreferenceString { ID = strPrefID, Type = PreferenceDataType.STRING, Name = GetObjectNameNew(elePref, "Name"), DefaultValue = elePref.Attribute("DefaultValue").Value.ToString(), Value = elePref.Attribute("DefaultValue").Value.ToString(), Source = SourcePreference.Platform });
                        break;
                    case "Enum":
                        Session.Instance.Preferences.Add(new PreferenceEnum { ID = strPrefID, Type = PreferenceDataType.ENUM, Name = GetObjectNameNew(elePref, "Name"), Values = LoadNewPrefenceValues(elePref), Source = SourcePreference.Platform });
                        PreferenceEnum enPref = (PreferenceEnum)Session.Instance.Preferences.Find(p => p.ID == strPrefID);

                        // Default and current value are set only when DefaultValue names one of
                        // the loaded value IDs; otherwise they keep whatever a new PreferenceEnum
                        // starts with.
                        string strEnumDefVal = elePref.Attribute("DefaultValue").Value;
                        if (enPref.Values.Find(eo => eo.ID == strEnumDefVal) != null)
                        {
                            enPref.DefaultValue = enPref[strEnumDefVal];
                            enPref.Value = enPref[strEnumDefVal];
                        }
                        break;
                    default:
                        // An unknown Type is thrown and caught by this method's own handler, so no
                        // preference is added for that element.
                        throw (new DFuseException("Preference Type Not defined in Preference.pref file.", ExceptionSeverity.Critical, ErrorCode.FileSchemaMissMatch));
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This method loads the preference element
        /// </summary>
        /// <param name="elePref">Preference element</param>
        private List<PreferenceValue> LoadNewPrefenceValues(XElement elePref)
        {
            var PrefValues = new List<PreferenceValue>();
            // The preference whose ID equals StrTargetRule gets RulePreferenceValue items, each
            // with a FittingRuleTypes parsed case-insensitively from BaseType and offsets from
            // LoadTargetRuleOffsets. Every other enum gets plain PreferenceValue items, and all
            // values are tagged with the Platform source.
            bool bTargetRule = (elePref.Attribute("ID").Value == StrTargetRule) ? true : false;
            try
            {
                if (bTargetRule)
                {
                    // The list is fully projected by ToList before any item is added, so a missing
                    // Values element or BaseType attribute throws first and the handler below
                    // returns an empty list.
                    foreach (RulePreferenceValue PrefVal in elePref.Element("Values").Elements("Value")
                                .Select(pv => new RulePreferenceValue(SourcePreference.Platform)
                                {
                                    ID = pv.Attribute("ID").Value,
                                    Type = (FittingRuleTypes)Enum.Parse(typeof(FittingRuleTypes),
                                                                           pv.Attribute("BaseType").Value, true),
                                    Offsets = LoadTargetRuleOffsets(pv, SourcePreference.Platform),
                                    Name = GetObjectNameNew(pv, "Name"),
                                    Description = GetObjectNameNew(pv, "Description")
                                }).ToList())
                    {
                        PrefValues.Add(PrefVal);
                    }
                }
                else if (elePref != null && elePref.Element("Values") != null && elePref.Element("Values").Elements("Value") != null)
                {
                    // The initial empty list is replaced only when the projection completes. A
                    // Value without an ID attribute throws, and the empty list is returned.
                    PrefValues = elePref.Element("Values").Elements("Value")
                                .Select(pv => new PreferenceValue(SourcePreference.Platform)
                                {
                                    ID = pv.Attribute("ID").Value,
                                    Name = GetObjectNameNew(pv, "Name"),
                                    Description = GetObjectNameNew(pv, "Description")
                                }).ToList();

                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return PrefValues;
        }

        /// <summary>
        ///  This method loads every element into a specific field in qhe preferences, the file is to be loaded into.
        /// </summary>
        /// <param name="source">SourcePreference enum</param>
        /// <param name="xNode">xml element</param>

        private void LoadPreference(SourcePreference source, XElement xNode)
        {
            try
            {
                // A null tree applies nothing and leaves the session list unchanged.
                if (xNode == null)
                {
                    return;
                }
                // Visits every Pref element at or below the given node in document order, so how
                // deeply a Pref is nested in the file does not matter.
                using (IEnumerator<XElement> ePrefenceEnum = xNode.DescendantsAndSelf("Pref").GetEnumerator())
                {
                    while (ePrefenceEnum.MoveNext())
                    {
                        XElement ePref = ePrefenceEnum.Current;
                        // A Pref without ID or DefaultValue throws, and the catch below stops
                        // processing the rest of this file's Pref elements. Elements handled
                        // before it stay applied.
                        if (ePref.Attribute("ID") == null || ePref.Attribute("DefaultValue") == null)
                        {
                            throw new DFuseException("Preference ID or default value is missing", ExceptionSeverity.Critical, ErrorCode.FileSchemaMissMatch);
                        }
                        Preference pref = Session.Instance.Preferences.Find(p => p.ID == ePref.Attribute("ID").Value);
                        // The first file that mentions an ID creates the preference, and each
                        // later file that mentions it overwrites the existing entry in place.
                        if (pref == null)
                        {
                            LoadNewPreference(ePref);
                            pref = Session.Instance.Preferences.Find(p => p.ID == ePref.Attribute("ID").Value);
                        }
                        else
                        {
                            OverwritePref(ref pref, ePref, source);
                        }
                        // Remembers the default each source supplied. For example, if Platform
                        // gives 1 and User later gives 0 for the same boolean, DefaultValues ends
                        // with Platform true and User false, while DefaultValue is false.
                        if (pref.DefaultValues.ContainsKey(source))
                        {
                            pref.DefaultValues[source] = pref.DefaultValue;
                        }
                        else
                        {
                            pref.DefaultValues.Add(source, pref.DefaultValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This method updates the existing preference with new values.
        /// </summary>
        /// <param name="Pref">Preference </param>
        /// <param name="ElePref"> Preference xe;oment</param>
        /// <param name="sourcePref">SourcePreference enum</param>

        private void OverwritePref(ref Preference Pref, XElement ElePref, SourcePreference sourcePref)
        {

            // The name is replaced only when the lookup produced a string ID above zero. The
            // fallback from GetObjectNameNew carries 0, so a file without a usable name keeps the
            // earlier one.
            ObjectName strPrefName = GetObjectNameNew(ElePref, "Name");
            if (strPrefName.StringID > 0)
            {
                Pref.Name = strPrefName;
            }

            // Source always moves to the file being applied, so it ends as the last source that
            // mentions this preference.
            Pref.Source = sourcePref;


            bool bTargetRule = (ElePref.Attribute("ID").Value == StrTargetRule) ? true : false;
            if (Pref.Type == PreferenceDataType.BOOL)
            {
                // Scalar types reset both the default and the current value. These parses run
                // outside the try, so a bad DefaultValue throws to LoadPreference's handler.
                Pref.DefaultValue = ((PreferenceBool)Pref).Value = ElePref.Attribute("DefaultValue").Value == "1" ? true : false;
            }
            else if (Pref.Type == PreferenceDataType.INT)
            {
                // Parsed as Int32 here, so a value outside the 32-bit range throws, while the
                // Int64 parse used at creation would accept it.
                Pref.DefaultValue = ((PreferenceNumber)Pref).Value = Int32.Parse(ElePref.Attribute("DefaultValue").Value, CultureInfo.InvariantCulture);
            }
            else if (Pref.Type == PreferenceDataType.STRING)
            {
                Pref.DefaultValue = ((PreferenceString)Pref).Value = ElePref.Attribute("DefaultValue").Value;
            }
            else if (Pref.Type == PreferenceDataType.ENUM && ElePref.Element("Values") == null | bTargetRule)
            {
                // Operator precedence makes the enclosing condition ENUM && (no Values list |
                // target rule). In that case the default is picked from values already known, and
                // only when one matches the DefaultValue ID.
                if (((PreferenceEnum)Pref).Values.Exists(v => v.ID == ElePref.Attribute("DefaultValue").Value))
                    ((PreferenceEnum)Pref).Value = ((PreferenceEnum)Pref).DefaultValue = ((PreferenceEnum)Pref).Values.Find(v => v.ID == ElePref.Attribute("DefaultValue").Value);
            }

            try
            {
                // Merges the file's value list. Unknown IDs are appended with this source; known
                // ones get a refreshed name, the new source and, for the target rule, a fresh type
                // and offsets.
                if (Pref.Type == PreferenceDataType.ENUM && ElePref.Element("Values") != null && ElePref.Element("Values").Elements("Value") != null)
                {
                    using (IEnumerator<XElement> valueEnum = ElePref.Element("Values").Elements("Value").GetEnumerator())
                    {
                        while (valueEnum.MoveNext())
                        {
                            XElement xValue = valueEnum.Current;
                            PreferenceValue PrefVal = ((PreferenceEnum)Pref).Values.Find(p => p.ID == xValue.Attribute("ID").Value);

                            if (PrefVal == null)
                            {
                                if (bTargetRule)
                                {
                                    ((PreferenceEnum)Pref).Values.Add(new RulePreferenceValue(sourcePref)
                                    {
                                        ID = xValue.Attribute("ID").Value,
                                        Name = GetObjectNameNew(xValue, "Name"),
                                        Description = GetObjectNameNew(xValue, "Description"),
                                        Offsets = LoadTargetRuleOffsets(xValue, sourcePref),
                                        Type = (FittingRuleTypes)Enum.Parse(typeof(FittingRuleTypes), xValue.Attribute("BaseType").Value, true)
                                    });
                                }
                                else
                                {
                                    ((PreferenceEnum)Pref).Values.Add(new PreferenceValue(sourcePref)
                                    {
                                        ID = xValue.Attribute("ID").Value,
                                        Name = GetObjectNameNew(xValue, "Name"),
                                        Description = GetObjectNameNew(xValue, "Description")
                                    });
                                }

                                // A newly appended value becomes both default and current value
                                // when its ID matches the element's DefaultValue.
                                if (ElePref.Attribute("DefaultValue").Value == xValue.Attribute("ID").Value)
                                {
                                    ((PreferenceEnum)Pref).Value = ((PreferenceEnum)Pref).DefaultValue = ((PreferenceEnum)Pref).Values.Find(v => v.ID == xValue.Attribute("ID").Value);
                                }
                            }
                            else
                            {
                                //String ID exists check for new string
                                ObjectName strPVName = GetObjectNameNew(xValue, "Name");
                                if (strPVName.StringID > 0)
                                {
                                    PrefVal.Name = strPVName;
                                }
                                PrefVal.Source = sourcePref;
                                if (bTargetRule)
                                {
                                    (PrefVal as RulePreferenceValue).Type = (FittingRuleTypes)Enum.Parse(typeof(FittingRuleTypes), xValue.Attribute("BaseType").Value, true);
                                    (PrefVal as RulePreferenceValue).Offsets = LoadTargetRuleOffsets(xValue, sourcePref);
                                }

                                // Matching an already known value also selects it as default and
                                // current value, so a file can change the default without
                                // redefining its values.
                                if (PrefVal.ID == ElePref.Attribute("DefaultValue").Value)
                                    Pref.DefaultValue = ((PreferenceEnum)Pref).Value = PrefVal;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures inside the merge, such as an unparsable BaseType, are handled here.
                // Values merged before the failure stay in the list.
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// This method load the internationalized strings by referring to the id in the preferences file and fetching it using StringId class
        /// </summary>
        /// <param name="xNameParent"> XML Element</param>
        /// <param name="elementName"> element name </param>
        private ObjectName GetObjectNameNew(XElement xNameParent, string elementName)
        {
            // Starts from a fallback with string ID 0 whose text is the element's own ID
            // attribute.
            var objectName = new ObjectName(0, xNameParent.Attribute("ID").Value);

            // For elements typed RulePreference, a DefaultValue on the named child replaces the
            // fallback text.
            if (xNameParent.Attribute("Type") != null
                && xNameParent.Attribute("Type").Value == "RulePreference"
                && xNameParent.Element(elementName) != null
                && xNameParent.Element(elementName).Attribute("DefaultValue") != null)
            {
                objectName.StringValue = xNameParent.Element(elementName).Attribute("DefaultValue").Value;
            }

            // A non-empty ID on the named child replaces the whole result with the string
            // manager's entry for that ID, discarding any text set above.
            if (xNameParent.Element(elementName) != null
                        && xNameParent.Element(elementName).Attribute("ID") != null
                        && !string.IsNullOrEmpty(xNameParent.Element(elementName).Attribute("ID").Value))
            {
                objectName =
                    strManager.GetString(xNameParent.Element(elementName).Attribute("ID").Value);
            }
            return objectName;
        }
    }
}
