/*
 * Loads device upgrade mappings and multimedia sound data into shared catalog and media state, and
 * holds helpers for version checks and offset curves. LoadUpgradesList rebuilds
 * _Catalog.UpgradesList from DeviceUpgrades.xml and adds a replaced source product and its private
 * label to the master list for each mapping. UpdateUpgradeListIsReplacedFlag then copies names
 * from the target products onto those entries. Sounds come from .msnd XML files listed under the
 * "MultiMediaData" key of _DataList: common sounds load first and set _TotalCommonSounds, and
 * language sounds are appended after that boundary. Dimension and dimension-value masks are
 * resolved against the common file, and LN and EV tables against each sound's own file. Most
 * failures are passed to ExceptionHandler.HandleException, and the method then returns a default
 * value instead of throwing.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.DataAccessLayerInterface;
using CyveZo.Fuse.DomainSupport;


using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.MultiMediaSounds;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace CyveZo.Fuse.DataAccessLayer
{
    public sealed partial class DataLoader : IDataAccessLayer
    {
        #region private functions
        /// <summary>
        /// Adding code to support the upgrades list.
        /// </summary>
        private void UpdateUpgradeListIsReplacedFlag()
        {
            // get the device upgrades list - the master list of source product ID and target product ID that need to be flagged as replaced
            foreach (string productId in _Catalog.UpgradesList.Keys)
            {
                // check product list first,
                if (!_Catalog.ProductFamilies.Exists(pf => pf.Products.Any(p => p.ProductID == productId)))
                {
                    // figure out the source product name and set the IsReplaced to true.
                    // all products are in there, and will find one hopefully.
                    Product prod = _Catalog.MasterProductList.FirstOrDefault(p => p.ProductID == productId);
                    // Only upgrade sources that appear in no product family get here, and a source
                    // that is also missing from the master list is skipped without any change.
                    if (prod != null)
                    {
                        prod.IsReplaced = true;

                        string privateLabelID = string.Empty;
                        // The private-label ID is the product ID plus a suffix: ".PL" when the
                        // algo package is "P14", otherwise ".P". For example, "X100" with package
                        // "P14" gives "X100.PL".
                        if (prod.AlgoPackage == "P14")
                        {
                            privateLabelID = string.Format(CultureInfo.InvariantCulture, "{0}{1}", prod.ProductID, ".PL");
                        }
                        else
                        {
                            privateLabelID = string.Format(CultureInfo.InvariantCulture, "{0}{1}", prod.ProductID, ".P");
                        }
                        Product privateLabel = _Catalog.MasterProductList.FirstOrDefault(p => p.ProductID == privateLabelID);

                        // turn flag on for the private label
                        if (privateLabel != null)
                        {
                            privateLabel.IsReplaced = true;
                        }

                        // now get the replace product and find its name.
                        string replacedProductId = _Catalog.UpgradesList[productId];
                        // The target's private label is always looked up with the ".P" suffix,
                        // whatever the target's algo package is.
                        string replacedPrivateLabelId = string.Format(CultureInfo.InvariantCulture, "{0}{1}", replacedProductId, ".P");
                        Product replacedProduct = _Catalog.MasterProductList.FirstOrDefault(p => p.ProductID == replacedProductId);
                        Product replacedPrivateLabel = _Catalog.MasterProductList.FirstOrDefault(p => p.ProductID == replacedPrivateLabelId);
                        // Only the display name and family name are copied. The source keeps its
                        // own ID and its IsReplaced flag, so it is listed under the target's name
                        // but is still marked as replaced.
                        if (replacedProduct != null)
                        {
                            // set the product name for the source product.  that's all we need, since we are savign out the new level.
                            prod.ProductName = replacedProduct.ProductName;
                            prod.FamilyName = replacedProduct.FamilyName;
                        }

                        // Names are copied only when both the source and the target private labels
                        // exist in the master list.
                        if (replacedPrivateLabel != null && privateLabel != null)
                        {
                            // set the product name for the source product.  that's all we need, since we are savign out the new level.
                            privateLabel.ProductName = replacedPrivateLabel.ProductName;
                            privateLabel.FamilyName = replacedPrivateLabel.FamilyName;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilds the upgrade map from scratch on every call. A missing or malformed
        /// DeviceUpgrades.xml makes XElement.Load throw, and that exception is not caught here,
        /// unlike failures for a single element.
        /// </summary>
        private void LoadUpgradesList()
        {
            // now load the upgrades list
            XElement upgradesList = XElement.Load(Path.Combine(XmlPath, "DeviceUpgrades.xml"));

            // clear the current list
            _Catalog.UpgradesList.Clear();

            if (upgradesList != null)
            {
                foreach (XElement upgrade in upgradesList.Descendants("DeviceUpgrade"))
                {
                    try
                    {
                        // Each DeviceUpgrade element needs both attributes. When one is missing,
                        // the FileFormatException thrown below is handled by the catch, so the
                        // loop moves on to the next element.
                        if (upgrade.Attribute("SourceProductID") != null && upgrade.Attribute("TargetProductID") != null)
                        {

                            // now check if the source product id is in the master list.  if not, then add them to the master list,
                            // and also the private label product too.
                            string sourceProductId = upgrade.Attribute("SourceProductID").Value;
                            // The mapping is added before the products are built, so if this Add
                            // throws, no products are created for that element.
                            _Catalog.UpgradesList.Add(sourceProductId, upgrade.Attribute("TargetProductID").Value);

                            // now we need to create a product and flags it as replaced and add it to the master list.
                            Product p = new Product(sourceProductId);
                            string privateLabelId = string.Empty;
                            // AlgoPackage is read from the newly constructed product, so whatever
                            // the Product constructor derives from the ID decides which suffix is
                            // used.
                            if (p.AlgoPackage == "P14")
                            {
                                privateLabelId = string.Format(CultureInfo.InvariantCulture, "{0}{1}", p.ProductID, ".PL");
                            }
                            else
                            {
                                privateLabelId = string.Format(CultureInfo.InvariantCulture, "{0}{1}", p.ProductID, ".P");
                            }

                            p.IsReplaced = true;
                            // The private-label twin is flagged both replaced and private label.
                            // The source product only gets the replaced flag.
                            Product privateLabel = new Product(privateLabelId);
                            privateLabel.IsReplaced = true;
                            privateLabel.IsPrivateLabel = true;

                            // add product and replaced product to master list.
                            _Catalog.MasterProductList.Add(p);
                            _Catalog.MasterProductList.Add(privateLabel);
                        }
                        else
                        {
                            throw new FileFormatException(string.Format("The device upgrade element is missing either the {0} or the {1} attribute", "SourceProductID", "TargetProductID"));
                        }
                    }
                    catch (Exception err)
                    {
                        CyveZo.Fuse.Support.ExceptionHandler.HandleException(err);
                    }
                }

                // Runs only after every DeviceUpgrade element has been visited.
                ClearXElementData(upgradesList);
            }
        }

        #endregion

        #region IDataAccessLayer Members

        public bool LoadMultiMediaFiles()
        {
            // Loads common sounds and then the current language's sounds.
            return LoadMultiMediaFiles(true, true);
        }

        public bool LoadMultiMediaFiles(bool isCommon, bool isSpecific)
        {
            // The Sounds list is created before the early return, so callers get an empty list
            // even when neither kind of sound is requested.
            if (MultiMedia.MultiMediaInstance.Sounds == null)
                MultiMedia.MultiMediaInstance.Sounds = new List<Sound>();

            // When neither kind is requested, the method returns success without logging a time
            // study.
            if (!isCommon && !isSpecific)
                return true;

            Logger.LogTimeStudyStart("LoadMultiMediaData load time");
            bool retVal = false;

            if (isCommon && isSpecific)
            {
                // The && short-circuits, so when the common load fails, language files are not
                // loaded and the result is false.
                retVal = LoadCommonMediaFiles() && LoadLanguageMediaFiles();
            }
            else
            {
                if (isCommon)
                    retVal = LoadCommonMediaFiles();
                else if (isSpecific)
                    retVal = LoadLanguageMediaFiles(); // Non common is specific

            }

            Logger.LogTimeStudyEnd("LoadMultiMediaData load time", "Multi Media data load time.");

            return retVal;
        }

        /// <summary>
        /// Returns false only when _DataList has no "MultiMediaData" entry or when an exception
        /// escapes. An empty file list, or a common file that fails to load, still returns true.
        /// </summary>
        private bool LoadCommonMediaFiles()
        {
            bool retVal = false;
            if (_DataList.ContainsKey("MultiMediaData"))
            {
                var mediaSoundMsndList = _DataList["MultiMediaData"];
                try
                {
                    // With an empty list, nothing is loaded and _TotalCommonSounds keeps its
                    // previous value.
                    if (mediaSoundMsndList.Count != 0)
                    {
                        var media = GetCommonMediaSound(mediaSoundMsndList);
                        if (media != null)
                        {
                            LoadSoundDimensions(media);
                            // The common root serves both as the source of the sounds and as the
                            // lookup root for their SDM and SDMV masks.
                            LoadSounds(media, media);
                            // This is the count of the whole list after the append.
                            // LoadLanguageMediaFiles trims back to this boundary before it adds
                            // language sounds.
                            _TotalCommonSounds = MultiMedia.MultiMediaInstance.Sounds.Count;
                        }
                    }
                    retVal = true;
                }
                catch (Exception err)
                {
                    ExceptionHandler.HandleException(err);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Takes the first path containing "CommonSounds.msnd". When there is none, the null path
        /// makes LoadMediaElementFromFile report a missing file and return null.
        /// </summary>
        private XElement GetCommonMediaSound(List<string> mediaSoundsXmlList)
        {
            string commonSoundFile = mediaSoundsXmlList.FirstOrDefault(p => p.Contains("CommonSounds.msnd"));
            return LoadMediaElementFromFile(commonSoundFile);
        }

        private XElement GetSpecificLanguageMediaSound(List<string> mediaSoundsXmlList)
        {
            XElement specificLangMedia = null;
            // Matching is by substring of the session language anywhere in the path, and the first
            // match wins.
            string languageSpecificSoundsFile = mediaSoundsXmlList.FirstOrDefault(p => p.Contains(Session.Instance.Language));
            
                // A language whose name contains ENGLISH_BASED, but which has no file of its own,
                // falls back to the first path containing ENGLISH_BASED.
                if (string.IsNullOrEmpty(languageSpecificSoundsFile) && Session.Instance.Language.Contains(ENGLISH_BASED))
                {
                    languageSpecificSoundsFile = mediaSoundsXmlList.FirstOrDefault(p => p.Contains(ENGLISH_BASED));
                }
                if (string.IsNullOrEmpty(languageSpecificSoundsFile))
                {
                    Logger.LogDebugData("No media sound files available for " + Session.Instance.Language, false);
                    // No language file is an expected case. It is only logged, and the caller
                    // still reports success with no language sounds added.
                    return null;
                }
                else
                {
                    specificLangMedia = LoadMediaElementFromFile(languageSpecificSoundsFile);
                }
           
            
            return specificLangMedia;
        }

        /// <summary>
        /// Returns the parsed root, or null after handling an error. An empty file name also resets
        /// _TotalCommonSounds to 0 before raising the error, so the common boundary counts no
        /// sounds.
        /// </summary>
        private XElement LoadMediaElementFromFile(string elementFileName)
        {
            XElement xEleMediaRoot = null;
            try
            {
                if (!string.IsNullOrEmpty(elementFileName))
                {
                    xEleMediaRoot = LoadMediaSoundsXml(elementFileName);
                    if (xEleMediaRoot == null)
                    {
                        // LoadMediaSoundsXml has already handled the underlying parse or I/O
                        // error, so this second error marks the file as unusable.
                        throw new DFuseException("Multimedia File load error", ExceptionSeverity.Intermediate, 0);
                    }
                }
                else
                {
                    _TotalCommonSounds = 0;
                    throw new DFuseException("Common Sound File missing error!", ExceptionSeverity.Intermediate, 0);
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
            return xEleMediaRoot;
        }

        /// <summary>
        /// Only one language's sounds are kept at a time. For example, with 40 common sounds and 25
        /// from an earlier language (65 in all), RemoveRange(40, 25) leaves the common 40 before
        /// the new language is appended.
        /// </summary>
        private bool LoadLanguageMediaFiles()
        {
            //CURRENTLY WE CAN ONLY HAVE ONE LANGUAGE OPEN AT A TIME.  LETS REMOVE ANY OTHER LANGUAGE FILES IF THEY EXIST
            if (MultiMedia.MultiMediaInstance.Sounds != null && MultiMedia.MultiMediaInstance.Sounds.Count > _TotalCommonSounds)
                MultiMedia.MultiMediaInstance.Sounds.RemoveRange(_TotalCommonSounds, MultiMedia.MultiMediaInstance.Sounds.Count - _TotalCommonSounds);

            bool retVal = false;
            if (_DataList.ContainsKey("MultiMediaData"))
            {
                var mediaSoundMsndList = _DataList["MultiMediaData"];
                try
                {
                    var specificSoundMedia = GetSpecificLanguageMediaSound(mediaSoundMsndList);
                    if (specificSoundMedia != null)
                    {
                        // The common file is loaded from disk again here, to resolve the SDM and
                        // SDMV masks of the language sounds.
                        var commonSoundMedia = GetCommonMediaSound(mediaSoundMsndList);
                        if (commonSoundMedia != null)
                        {
                            LoadSounds(specificSoundMedia, commonSoundMedia);
                        }
                    }
                    // Selects the first value of the first sound dimension as its current value,
                    // once a language has been loaded.
                    if (MultiMedia.MultiMediaInstance.SoundDimensions.Count != 0 && MultiMedia.MultiMediaInstance.SoundDimensions[0].Values.Count != 0)
                        MultiMedia.MultiMediaInstance.SoundDimensions[0].Value = MultiMedia.MultiMediaInstance.SoundDimensions[0].Values[0];
                    retVal = true;
                }
                catch (Exception err)
                {
                    ExceptionHandler.HandleException(err);
                }
            }

            return retVal;
        }


        /// <summary>
        /// Returns null instead of throwing when the file cannot be read or parsed.
        /// </summary>
        private XElement LoadMediaSoundsXml(string multiMediaFileName)
        {
            XElement xEleMediaRoot = null;
            try
            {
                xEleMediaRoot = XElement.Load(multiMediaFileName);
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }

            return xEleMediaRoot;
        }

        /// <summary>
        /// Replaces the shared dimension list with one SoundDimension per child of SoundDimensions.
        /// If that element is missing, the query throws, the error is handled, and the list is left
        /// empty after the Clear.
        /// </summary>
        private XElement LoadSoundDimensions(XElement xEleMediaRoot)
        {
            XElement xEleSoundDim = null;
            if (xEleMediaRoot != null)
            {
                xEleSoundDim = xEleMediaRoot.Element("SoundDimensions");
            }
            try
            {
                if (MultiMedia.MultiMediaInstance.SoundDimensions == null)
                {
                    MultiMedia.MultiMediaInstance.SoundDimensions = new List<SoundDimension>();
                }
                else
                {
                    MultiMedia.MultiMediaInstance.SoundDimensions.Clear();

                }
                MultiMedia.MultiMediaInstance.SoundDimensions = (from dim in xEleSoundDim.Elements()
                                                                 select new SoundDimension()
                                                                 {
                                                                     // Each dimension needs an ID attribute and a
                                                                     // StringId child. The key is the element name, and
                                                                     // the display name is resolved from the StringId.
                                                                     ID = int.Parse(dim.Attribute("ID").Value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
                                                                     Key = dim.Name.ToString(),
                                                                     Name = GetObjectName(dim.Element("StringId").Value),
                                                                     Values = GetSoundDimValues(dim)
                                                                 }).ToList();


            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
            return xEleSoundDim;
        }

        /// <summary>
        /// Builds a value for each child whose T attribute is not "P" (compared case-insensitively
        /// through ToUpper). Each value's Dimension is the parent's ID cast to the enum. A child
        /// with no T attribute makes the query throw, and that is handled in LoadSoundDimensions.
        /// </summary>
        private List<SoundDimensionValue> GetSoundDimValues(XElement xEleDim)
        {
            var retVal = new List<SoundDimensionValue>();
            return (from dimVal in xEleDim.Elements().Where(dv => dv.Attribute("T").Value.ToUpper() != "P")
                    select new SoundDimensionValue()
                    {
                        ID = int.Parse(dimVal.Attribute("ID").Value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
                        Key = dimVal.Name.ToString(),
                        Dimension = (SoundDimensionEnum)int.Parse(xEleDim.Attribute("ID").Value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture),
                        Name = GetObjectName(dimVal.Element("StringId").Value)
                    }).ToList();

        }

        /// <summary>
        /// Every Sound is fully built by ToList before any is added. A parse failure in any one
        /// sound therefore adds none from this file, while sounds that parse but whose audio file
        /// is missing are skipped one by one and logged.
        /// </summary>
        private XElement LoadSounds(XElement xEleMediaRoot, XElement xEleCommonMediaRoot)
        {
            XElement xEleSounds = null;
            if (xEleMediaRoot != null)
            {
                xEleSounds = xEleMediaRoot.Element("Sounds");
            }
            try
            {
                if (MultiMedia.MultiMediaInstance.Sounds == null)
                {
                    MultiMedia.MultiMediaInstance.Sounds = new List<Sound>();
                }
                var sounds = (from sound in xEleSounds.Elements()
                              select GetSound(sound, xEleCommonMediaRoot)).ToList();
                foreach (var sound in sounds)
                {
                    if (File.Exists(sound.FilePath))
                    {
                        MultiMedia.MultiMediaInstance.Sounds.Add(sound);
                    }
                    else
                    {
                        Logger.LogDebugData("Media file not found: " + sound.FilePath, false);
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
            return xEleSounds;
        }

        /// <summary>
        /// One sound of a media file, as the next generation's loader reads it; its language and
        /// environments are named in the sound's own media file (the Sounds element's parent).
        /// </summary>
        private Sound GetSound(XElement sound, XElement xEleCommonMediaRoot)
        {
            // The Sounds element's parent is the root of the sound's own media file, and the LN
            // and EV tables are looked up there. The SDM and SDMV masks use the common root
            // instead.
            XElement xEleMediaRoot = sound.Parent.Parent;
            // ID, SDM, SDMV and the SoundPath, PicturePath, intensity, StringId and RelatedSounds
            // children are required, and a missing one throws. A missing LN gives an empty
            // Language, and a missing EV gives a null Environments list, not an empty one.
            // Dimension and DimensionValue hold the raw mask values cast to their enums, while the
            // plural lists hold the expanded flags.
            return new Sound
            {
                ID = int.Parse(sound.Attribute("ID").Value, CultureInfo.InvariantCulture),
                FilePath = Path.Combine(MultiMediaFilePath ?? string.Empty, sound.Element("SoundPath").Value),
                Language = sound.Attribute("LN") == null ? string.Empty : MapEnumToString(sound.Attribute("LN").Value, "LN", "MultiMediaData", xEleMediaRoot),
                PicturePath = Path.Combine(MultiMediaFilePath ?? string.Empty, sound.Element("PicturePath").Value),
                MinimumIntensity = float.Parse(sound.Element("MinIntensity").Value, CultureInfo.InvariantCulture),
                MaximumIntensity = float.Parse(sound.Element("MaxIntensity").Value, CultureInfo.InvariantCulture),
                AverageIntensity = float.Parse(sound.Element("AvgIntensity").Value, CultureInfo.InvariantCulture),
                Dimensions = GetDimEnums(sound.Attribute("SDM").Value, xEleCommonMediaRoot),
                DimensionValues = GetDimValueEnums(sound.Attribute("SDMV").Value, xEleCommonMediaRoot),
                Name = GetObjectName(sound.Element("StringId").Value),
                RelatedSounds = sound.Element("RelatedSounds").Elements("SoundID").Select(related => int.Parse(related.Value, CultureInfo.InvariantCulture)).ToList(),
                Dimension = (SoundDimensionEnum)int.Parse(sound.Attribute("SDM").Value, CultureInfo.InvariantCulture),
                DimensionValue = (SoundDimensionValueEnum)int.Parse(sound.Attribute("SDMV").Value, CultureInfo.InvariantCulture),
                Environments = sound.Attribute("EV") != null ? GetEnvironments("EV", sound.Attribute("EV").Value, xEleMediaRoot) : null
            };
        }

        /// <summary>
        /// The _EnvironmentEnums cache is filled from the first media root this method is called
        /// with, and that table is reused for later calls, even for other files.
        /// </summary>
        private List<string> GetEnvironments(string attrib, string evFilter, XElement xEleMediaRoot)
        {
            List<string> strEnvironments = new List<string>();
            if (string.IsNullOrEmpty(evFilter))
            {
                return strEnvironments;
            }
            // A non-numeric filter throws here. Nothing in this method catches it, so it surfaces
            // in LoadSounds' catch and that file's sounds are not added.
            int filterEV = int.Parse(evFilter, CultureInfo.InvariantCulture);
            if (_EnvironmentEnums.Count() == 0)
            {
                foreach (XElement enviro in xEleMediaRoot.Element(attrib).Elements())
                {
                    _EnvironmentEnums.Add(int.Parse(enviro.Value, CultureInfo.InvariantCulture), enviro.Name.ToString());
                }
            }
            // An exact key gives a single name. Otherwise, each key whose bits are all set in the
            // filter is included. With the table {1:A, 2:B, 4:C} and filter 5: 1&5=1 matches,
            // 2&5=0 does not, and 4&5=4 matches, giving [A, C]. A key of 0 would match any filter.
            if (_EnvironmentEnums.ContainsKey(filterEV))
            {
                strEnvironments.Add(_EnvironmentEnums[filterEV]);
            }
            else
            {
                foreach (int ev in _EnvironmentEnums.Keys)
                {
                    if ((ev & filterEV) == ev)
                    {
                        strEnvironments.Add(_EnvironmentEnums[ev]);
                    }
                }
            }
            return strEnvironments;

        }
        /// <summary>
        /// Loads the language's .msnd file from the data path only when exactly one file matches
        /// LanguageID plus "*.msnd". No match or several matches returns null.
        /// </summary>
        public XElement GetMSNDLanguageElement(string _LanguageID)
        {
            XElement retVal = null;
            try
            {
                FileInfo[] lang = GetMSNDFiles(GetDataPath(), _LanguageID + "*.msnd");

                if (lang != null && lang.Count() == 1)
                {
                    retVal = XElement.Load(lang[0].FullName);
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
            return retVal;
        }
        /// <summary>
        /// Returns null for empty arguments and for any failure of the directory listing, such as a
        /// missing folder, so callers cannot tell the two apart.
        /// </summary>
        private FileInfo[] GetMSNDFiles(string _FolderPath, string _FilesWildcardName)
        {
            if (string.IsNullOrEmpty(_FolderPath) || string.IsNullOrEmpty(_FilesWildcardName))
            {
                return null;
            }

            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(_FolderPath);
                return dirInfo.GetFiles(_FilesWildcardName);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Requires the DataPath preference. An empty value throws FileNotFoundException, which the
        /// public callers handle. The result always ends with a backslash so that it can be joined
        /// directly to file names.
        /// </summary>
        private string GetDataPath()
        {
            var retVal = ConfigMan.Instance.GetAppPreference("DataPath");
            if (string.IsNullOrEmpty(retVal))
            {
                throw new FileNotFoundException(string.Format("{0} not found", retVal));
            }

            return retVal.EndsWith(@"\") ? retVal : retVal + @"\";
        }
        /// <summary>
        /// Same rule as the language lookup: exactly one file matching "Common*msnd" must exist,
        /// otherwise the result is null.
        /// </summary>
        public XElement GetMSNDCommonElement()
        {
            XElement retVal = null;
            try
            {
                FileInfo[] languageCommon = GetMSNDFiles(GetDataPath(), "Common*msnd");

                if (languageCommon != null && languageCommon.Count() == 1)
                {
                    retVal = XElement.Load(languageCommon[0].FullName);
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
            return retVal;
        }

        /// <summary>
        /// Finds the child of the strEnumType element whose numeric value equals the input, and
        /// returns that child's element name. For example, with children
        /// &lt;A&gt;1&lt;/A&gt;&lt;B&gt;2&lt;/B&gt;, an input of "2" gives "B". No match or several
        /// matches is handled as an error, and the result is an empty string.
        /// </summary>
        public string MapEnumToString(string strEnumValue, string strEnumType, string strFileType, XElement languageMSND)
        {

            string strMapped = string.Empty;
            try
            {
                long lEnumValue = long.Parse(strEnumValue, CultureInfo.InvariantCulture);
                List<string> listMatch = (from v in languageMSND.Element(strEnumType).Elements()
                                          where long.Parse(v.Value, CultureInfo.InvariantCulture) == lEnumValue
                                          select v.Name.ToString()).ToList();
                if (listMatch.Count() != 1)
                {
                    throw new DFuseException("Media file error, check the Enum element from media file: " + strEnumType, ExceptionSeverity.Intermediate, 0);
                }
                strMapped = listMatch.First();
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
            return strMapped;
        }

        /// <summary>
        /// Collects each SDM mask that shares at least one bit with the value. For example, masks
        /// 1, 2 and 4 with a value of 6 give 2 and 4. A null root is replaced by the common file
        /// from the data path.
        /// </summary>
        public List<Enum> GetDimEnums(string sValue, XElement commonSounds)
        {
            List<Enum> strDims = new List<Enum>();
            try
            {
                if (commonSounds == null)
                {
                    commonSounds = GetMSNDCommonElement();
                }
                long IntValue = long.Parse(sValue, CultureInfo.InvariantCulture);
                foreach (XElement ele in commonSounds.Element("SDM").Elements())
                {
                    long IntMask = long.Parse(ele.Value, CultureInfo.InvariantCulture);
                    // This requires any overlapping bit, unlike the environment lookups, which
                    // require all of a key's bits.
                    if ((IntMask & IntValue) > 0)
                    {
                        strDims.Add((SoundDimensionEnum)IntMask);
                    }
                }

            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
            return strDims;
        }
        /// <summary>
        /// Values 1, 32 and 512 are ranges rather than bit tests: 1 takes every mask, 32 takes
        /// masks strictly between 32 and 512, and 512 takes masks above 512. Any other value takes
        /// the masks that overlap it. For example, a value of 32 with masks 16, 64, 256 and 1024
        /// gives 64 and 256.
        /// </summary>
        public List<Enum> GetDimValueEnums(string sValue, XElement commonSounds)
        {
            List<Enum> strDims = new List<Enum>();
            try
            {
                if (commonSounds == null)
                {
                    commonSounds = GetMSNDCommonElement();
                }
                long IntValue = long.Parse(sValue, CultureInfo.InvariantCulture);
                foreach (XElement ele in commonSounds.Element("SDMV").Elements())
                {
                    long IntMask = long.Parse(ele.Value, CultureInfo.InvariantCulture);
                    if (IntValue == 1)
                    {
                        strDims.Add((SoundDimensionValueEnum)IntMask);
                    }
                    else if (IntValue == 32)
                    {

                        if (IntMask > 32 && IntMask < 512)
                        {
                            strDims.Add((SoundDimensionValueEnum)IntMask);
                        }

                    }
                    else if (IntValue == 512)
                    {
                        if (IntMask > 512)
                        {
                            strDims.Add((SoundDimensionValueEnum)IntMask);
                        }
                    }
                    else if ((IntMask & IntValue) > 0)
                    {
                        strDims.Add((SoundDimensionValueEnum)IntMask);
                    }
                }

            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
            return strDims;
        }

        /// <summary>
        /// Works like GetEnvironments, but against the common file and its own cache,
        /// _CommonEnvironmentEnums. An empty filter returns an empty list before any file is
        /// loaded.
        /// </summary>
        public List<String> GetCommonEnvironments(string attrib, string evFilter, XElement commonSounds)
        {
            List<string> strEnvironments = new List<string>();
            if (string.IsNullOrEmpty(evFilter))
            {
                return strEnvironments;
            }
            try
            {
                if (commonSounds == null)
                {
                    commonSounds = GetMSNDCommonElement();
                }
                // When no common file can be found either, the ArgumentNullException is handled by
                // the catch below and an empty list is returned.
                if (commonSounds == null)
                {
                    throw new ArgumentNullException();
                }
                int filterEV = int.Parse(evFilter, CultureInfo.InvariantCulture);
                if (_CommonEnvironmentEnums.Count() == 0)
                {
                    foreach (XElement ele in commonSounds.Element(attrib).Elements())
                    {
                        _CommonEnvironmentEnums.Add(int.Parse(ele.Value, CultureInfo.InvariantCulture), ele.Name.ToString());
                    }
                }
                if (_CommonEnvironmentEnums.ContainsKey(filterEV))
                {
                    strEnvironments.Add(_CommonEnvironmentEnums[filterEV]);
                }
                else
                {
                    foreach (int ev in _CommonEnvironmentEnums.Keys)
                    {
                        if ((ev & filterEV) == ev)
                        {
                            strEnvironments.Add(_CommonEnvironmentEnums[ev]);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
            return strEnvironments;
        }
        #endregion

        #region stripped functions

        /// <summary>
        /// Computed once and cached in the static _CurrentVersion as "Major.Minor" of the entry
        /// assembly. It is an empty string when there is no version or when the lookup throws, for
        /// example when there is no entry assembly.
        /// </summary>
        private static string CurrentVersion
        {
            get
            {
                if (_CurrentVersion == null)
                {
                    try
                    {
                        Version version = Assembly.GetEntryAssembly().GetName().Version;
                        _CurrentVersion = string.Empty;

                        if (version != null)
                        {
                            _CurrentVersion = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
                        }
                    }
                    catch (System.Exception err)
                    {
                        ExceptionHandler.HandleException(err);
                        _CurrentVersion = string.Empty;
                    }
                }
                return _CurrentVersion.ToString();
            }
        }

        /// <summary>
        /// Forwards to the string service manager held by ConfigMan.
        /// </summary>
        public IStringServiceManager strManager
        {
            get
            {
                return ConfigMan.Instance.StrServiceManager;
            }
        }
       
        #endregion

        #region Private functions
        /// <summary>
        /// Returns true only when the file's "Major.Minor" equals the application's version when
        /// both are compared as doubles. For example, a file version of "2.10" and an app version
        /// of "2.1" both parse to 2.1 and count as equal. DataVersion is only logged, never
        /// compared.
        /// </summary>
        private static bool CheckVersion(XElement xRoot, string filename)
        {
            string dataVersion = string.Empty;
            
            try
            {
                XElement xEle = xRoot;
                xEle = xRoot.Element("Version");
                dataVersion = xEle.Attribute("Major").Value.ToString() + "." + xEle.Attribute("Minor").Value.ToString();
                if (xEle.Attribute("DataVersion") != null)
                {
                    string outDataVersion = dataVersion + "." + xEle.Attribute("DataVersion").Value.ToString();
                    Logger.LogData("Market file version: " + outDataVersion + " for " + filename, false);                    
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }

            bool retVal = false;
            if (!string.IsNullOrEmpty(CurrentVersion) && !string.IsNullOrEmpty(dataVersion))
            {
                // These parses are outside the try, so a non-numeric Major or Minor throws out of
                // this method.
                double dCheckVersion = double.Parse(dataVersion, CultureInfo.InvariantCulture);
                double dCurVersion = double.Parse(CurrentVersion, CultureInfo.InvariantCulture);
                if (dCheckVersion == dCurVersion)
                {
                    retVal = true;
                    Logger.LogData(string.Format(CultureInfo.InvariantCulture, "Version {0} verified for file {1}",dCheckVersion, filename), false);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes each key/value pair as "(key value)" in ascending key order. For example,
        /// {250:1.5, 500:2} gives "(250 1.5)(500 2)", which is the same text format that
        /// LoadTargetRuleOffsets parses.
        /// </summary>
        private static string GetString(SortedList<double, double> list)
        {
            StringBuilder pairs = new StringBuilder();

            foreach (double path in list.Keys)
            {
                pairs.AppendFormat(CultureInfo.InvariantCulture, "({0} {1})", path, list[path]);
            }

            return pairs.ToString();
        }

        /// <summary>
        /// Turns each Offset under BaseOffset into an Offset-type SysCurve for the input level
        /// named by its IL attribute. Without BaseOffset, or without any Offset elements, the
        /// result is an empty collection.
        /// </summary>
        private static CurveCollection LoadTargetRuleOffsets(XElement xValue, SourcePreference source)
        {
            CurveCollection retVal = new CurveCollection();
            XElement xEleOffsets = xValue.Element("BaseOffset");

            try
            {
                if (xEleOffsets != null && xEleOffsets.Elements("Offset").Count() > 0)
                {
                    foreach (var offset in xEleOffsets.Elements("Offset"))
                    {
                        // A missing IL is reported as a warning, and the next line then throws.
                        // The outer catch handles that, so the curves added so far are returned
                        // and the later ones are dropped.
                        if (offset.Attribute("IL") == null)
                        {
                            ExceptionHandler.HandleException(ExceptionFactory.DFuseException("User Preference Input level information is required for target rule offsets.", ExceptionSeverity.Warning, 0));
                        }
                        SysCurve curve = new SysCurve() { Type = CurveTypes.Offset, SoundInputLevel = (InputLevels)Enum.Parse(typeof(InputLevels), offset.Attribute("IL").Value.Trim()) };

                        // Splits the text on ")". For example, "(250 1.5)(500 -2)" becomes "(250
                        // 1.5" and "(500 -2", and each piece is stripped of "(" and split on a
                        // single space into a path and a dB offset.
                        foreach (string pair in offset.Value.Split(new char[] { ')' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            string[] values = pair.Replace("(", string.Empty).Trim().Split(' ');
                            double path = double.Parse(values[0], CultureInfo.InvariantCulture);
                            double dBOffset = double.Parse(values[1], CultureInfo.InvariantCulture);
                            curve.Pairs.Add(path, new SysCurvePoint(path, dBOffset));
                        }

                        retVal.Add(curve);
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err);
            }
            return retVal;
        } 
        #endregion
    }
}
