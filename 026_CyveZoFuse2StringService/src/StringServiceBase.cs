/*
 * Loads an XLIFF file named after the current language from each registered directory and answers
 * string lookups by numeric ID. SetDataPathBase parses one directory's file, caches the parsed
 * data by path and adds a storage unit whose priority comes from the file's category. It keeps the
 * unit list sorted so that higher-priority files are searched first. GetStringBase caches each
 * resolved ObjectName in StringList under a static lock, and ExtractString resolves it from the
 * parsed data. Setting Language clears the units, reloads every registered directory for the new
 * language and refreshes the cached strings.
 */
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace CyveZo.Fuse2.StringService
{
    /// <summary>
    ///     Base class for loading and looking up strings from XLIFF files
    /// </summary>
    public class StringServiceBase
    {
        #region Constants

        #region File Constants

        /// <summary>
        /// Combined with LANG to name the xml:lang attribute, which belongs to this reserved
        /// namespace.
        /// </summary>
        public static readonly XNamespace XML_NAMESPACE = "http://www.w3.org/XML/1998/namespace";

        #endregion File Constants

        #region State Attributes

        /// <summary>
        /// Only the translated and needs-review states make ExtractString use the target text; any
        /// other state falls back to the source text.
        /// </summary>
        protected const string NEEDS_TRANSLATED = "needs-translation";
        protected const string NEEDS_REVIEW = "needs-review";
        protected const string TRANSLATED = "translated";

        #endregion State Attributes

        #region Attribute Constants

        protected const string LANG = "lang";

        protected const string STATE = "state";
        // Elements
        protected const string XLIFF = "xliff";
        protected const string FILE = "file";
        protected const string TARGET = "target";
        protected const string SOURCE = "source";

        protected const string FRAMEWORK = "framework";
        protected const string BRAND = "brand";
        protected const string MARKET = "market";

        protected const string TRANS_UNIT = "trans-unit";

        protected const string TARGET_LANGUAGE = "target-language";
        protected const string VERSION = "version";
        protected const string CURRENT_VERSION = "1.5";

        /// <summary>
        /// The order is month, day, then four-digit year, and GetCurrentDate formats it with the
        /// invariant culture.
        /// </summary>
        protected const string DATE_FORMAT = "MM/dd/yyyy";

        protected const string XLF_EXTENSION = ".xlf";

        #endregion Attribute Constants

        #endregion Constants

        #region Static Members

        /// <summary>
        /// Each entry is a culture-name prefix that ends in a hyphen and is matched
        /// case-insensitively against the start of a culture name.
        /// </summary>
        protected static readonly List<string> RightToLeftCultures;
        /// <summary>
        /// Because this lock is static, string cache access is serialized across all instances, not
        /// just within one.
        /// </summary>
        protected static readonly object _StringAccessLock = new object();

        static StringServiceBase()
        {
            RightToLeftCultures = new List<string>();
            RightToLeftCultures.Add("ar-");
            RightToLeftCultures.Add("fa-");
            RightToLeftCultures.Add("he-");
        }


        #endregion Static Members

        #region Members

        private List<string> _XLFDirectoryPathList;
        private List<StringStorageUnit> _StringStorageDocumentList;
        /// <summary>
        /// Cache of resolved strings keyed by numeric ID; entries survive language changes and
        /// ReloadStrings refreshes them.
        /// </summary>
        private Dictionary<Int64, ObjectName> _StringList;
        private string _Language;
        /// <summary>
        /// Parsed file data keyed by the full .xlf path; ExtractString reads from this dictionary
        /// and skips any unit whose path has no entry, and loading the same path again overwrites
        /// its entry.
        /// </summary>
        private readonly Dictionary<string, Serialization.XlfFileData> _XlfDataByPath = new Dictionary<string, Serialization.XlfFileData>();

        #endregion Members

        #region Properties

        /// <summary>
        /// Created on first use; each directory is remembered here so that a language change can
        /// reload all of them.
        /// </summary>
        protected List<string> XLFDirectoryPathList
        {
            get
            {
                if (this._XLFDirectoryPathList == null)
                {
                    this._XLFDirectoryPathList = new List<string>();
                }

                return this._XLFDirectoryPathList;
            }
        }

        internal List<StringStorageUnit> StringStorageDocumentList
        {
            get
            {
                if (this._StringStorageDocumentList == null)
                {
                    this._StringStorageDocumentList = new List<StringStorageUnit>();
                }

                return this._StringStorageDocumentList;
            }
        }

        /// <summary>
        /// Holds the file that SetDataPathBase parsed most recently; when there are several
        /// directories, only the last one loaded is kept here.
        /// </summary>
        protected Serialization.XlfFileData DataCurrent { get; private set; }

        protected Dictionary<Int64, ObjectName> StringList
        {
            get
            {
                if (this._StringList == null)
                {
                    this._StringList = new Dictionary<Int64, ObjectName>();
                }

                return this._StringList;
            }
        }

        public string Language
        {
            get { return _Language; }

            set
            {
                // Setting the same value does nothing; otherwise the steps run in order: clear the
                // units, load each directory's file for the new language, then refresh the cached
                // strings from the new files.
                if (value != _Language)
                {
                    _Language = value;
                    this.StringStorageDocumentList.Clear();
                    foreach (string directory in this.XLFDirectoryPathList)
                    {
                        // Changing the list inside this loop would throw, and it doesn't happen
                        // because every stored directory already ends with a separator and is
                        // already in the list, so SetDataPathBase adds nothing to it.
                        this.SetDataPathBase(directory);
                    }
                    // The strings are reloaded before the setter returns; Await does not block, so
                    // the language-change event that follows on the dispatcher cannot deadlock it.
                    this.ReloadStrings().Await();
                }
            }
        }

        /// <summary>
        /// Returns the culture of the first unit, which after sorting is the highest-priority file,
        /// or an empty string when no file is loaded.
        /// </summary>
        public string GetCurrentCultureID()
        {
            var culture = string.Empty;

            if (this.StringStorageDocumentList?.Any() == true)
            {
                culture = this.StringStorageDocumentList[0].CultureID;
            }

            return culture;
        }

        #endregion Properties

        /// <summary>
        /// Returns true only when a language is set and at least one file has been loaded.
        /// </summary>
        public bool IsServiceValid()
        {
            return !string.IsNullOrEmpty(_Language) && this.StringStorageDocumentList.Any();
        }

        protected static string GetCurrentDate()
        {
            return DateTime.UtcNow.ToString(DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps a file's category to its search priority, ignoring case: framework gives 1, brand 2
        /// and market 3, while an empty or unknown category gives 0. As a result, market files are
        /// searched before brand files, and brand files before framework files.
        /// </summary>
        private static int GetPriority(string category)
        {
            var priority = 0;

            if (!string.IsNullOrEmpty(category))
            {
                if (category.Equals(FRAMEWORK, StringComparison.OrdinalIgnoreCase))
                {
                    priority = 1;
                }
                else if (category.Equals(BRAND, StringComparison.OrdinalIgnoreCase))
                {
                    priority = 2;
                }
                else if (category.Equals(MARKET, StringComparison.OrdinalIgnoreCase))
                {
                    priority = 3;
                }
            }

            return priority;
        }

        /// <summary>
        /// Decodes the five predefined XML entities, and &amp;amp; is replaced last so the text is
        /// decoded only once: "&amp;amp;lt;" becomes "&amp;lt;", not "&lt;".
        /// </summary>
        protected static string UpdateForSpecialCharacters(string targetString)
        {
            if (!string.IsNullOrEmpty(targetString))
            {
                targetString = targetString.Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
            }

            return targetString;
        }
        
        /// <summary>
        /// Logs the exception's message and then throws the same exception again; a null argument
        /// does nothing.
        /// </summary>
        protected static void HandleException(Exception e)
        {
            if (e != null)
            {
                CyveZoLogger.Instance.Log(e.Message, Category.Error);
                throw e;
            }
        }

        /// <summary>
        /// Copies the base file to "&lt;languageID&gt;.xlf" in the same folder and resets the
        /// copy's file attributes. It then sets the file's target-language and the xml:lang of each
        /// trans-unit's first target. With clearTranslations, each target is set back to
        /// needs-translation and its text is replaced by the source text. File.Copy does not
        /// overwrite, so an existing language file throws an exception that is logged and thrown
        /// again.
        /// </summary>
        protected static bool CreateLanguageBase(string baseLanguageFileName, string languageID, bool clearTranslations)
        {
            try
            {
                var languageFileName = Path.Combine(Path.GetDirectoryName(baseLanguageFileName), languageID + XLF_EXTENSION);
                File.Copy(baseLanguageFileName, languageFileName);
                File.SetAttributes(languageFileName, FileAttributes.Normal);

                var doc = XDocument.Load(languageFileName);

                doc.Element(XLIFF).Element(FILE).Attribute(TARGET_LANGUAGE).Value = languageID;

                foreach (var transElement in doc.Element(XLIFF).Descendants(TRANS_UNIT))
                {
                    var targEl = transElement.Descendants(TARGET).First();
                    targEl.Attribute(XML_NAMESPACE + LANG).Value = languageID;

                    if (clearTranslations)
                    {
                        targEl.Attribute("state").Value = NEEDS_TRANSLATED;
                        var sourceEl = transElement.Descendants(SOURCE).First();
                        targEl.Value = sourceEl.Value;
                    }
                }

                doc.Save(languageFileName);
            }
            catch (Exception e)
            {
                HandleException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A prefix test: "AR-sa" matches "ar-", but a bare "ar" does not, because each prefix
        /// includes the hyphen.
        /// </summary>
        protected static bool IsRightToLeftLanguageBase(string cultureName)
        {
            var match = RightToLeftCultures.Any(c => cultureName.StartsWith(c, StringComparison.OrdinalIgnoreCase));
            return match;
        }

        /// <summary>
        /// Registers the directory and, if it holds "&lt;Language&gt;.xlf", adds a storage unit for
        /// it. DataCurrent is overwritten on every call; lookups search every loaded file by priority.
        /// </summary>
        protected void SetDataPathBase(string directoryPath)
        {
            // A missing or empty directory is ignored and is not registered.
            if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
                return;

            StringStorageUnit unit = new StringStorageUnit();

            // Append a path separator to the the directory path if one does not exist
            if (!directoryPath.EndsWith(Path.DirectorySeparatorChar.ToString(System.Globalization.CultureInfo.CurrentCulture), StringComparison.OrdinalIgnoreCase))
            {
                directoryPath = directoryPath + Path.DirectorySeparatorChar;
            }

            // Because the separator was added above, a directory given with or without a trailing
            // separator is registered only once.
            if (!this.XLFDirectoryPathList.Contains(directoryPath))
            {
                this.XLFDirectoryPathList.Add(directoryPath);
            }

            // For example, a Language of "fr-FR" gives "<directory>fr-FR.xlf".
            var xlfFileName = Path.ChangeExtension(Path.Combine(directoryPath, this._Language), XLF_EXTENSION);

            // A registered directory with no file for the current language adds no unit.
            if (!File.Exists(xlfFileName))
                return;

            try
            {
                var xlf = XDocument.Load(xlfFileName);

                if (xlf != null && xlf.Root != null)
                {
                    // Only the first file element is read, and its data is also cached by path for
                    // ExtractString.
                    var fileRoot = xlf.Root.Descendants(FILE).FirstOrDefault();
                    this.DataCurrent = fileRoot.FromXElement<Serialization.XlfFileData>();
                    this._XlfDataByPath[xlfFileName] = this.DataCurrent;

                    if (this.DataCurrent != null)
                    {
                        if (!string.IsNullOrEmpty(this.DataCurrent.Category))
                        {
                            unit.Priority = GetPriority(this.DataCurrent.Category);
                        }
                        else
                        {
                            unit.Priority = 0;
                        }
                    }

                    // Uses culture-id when it is present and falls back to target-language
                    // otherwise.
                    unit.CultureID = !string.IsNullOrEmpty(this.DataCurrent.CultureId) ? this.DataCurrent.CultureId : this.DataCurrent.LanguageTarget;
                }

                unit.PathToXLF = xlfFileName;
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            this.StringStorageDocumentList.Add(unit);

            // Sort the string storage documents being added so that they are always in the correct search priority
            this.StringStorageDocumentList.Sort(delegate (StringStorageUnit x1, StringStorageUnit x2) { return x2.Priority - x1.Priority; });
        }

        /// <summary>
        /// Returns the cached ObjectName for an ID, resolving and caching it the first time it is
        /// asked for. A null ID throws, while an empty ID or having no loaded file returns null.
        /// The ID must parse as an Int64, so "1024" becomes 1024, and any other text makes
        /// Convert.ToInt64 throw before the lock is taken.
        /// </summary>
        protected ObjectName GetStringBase(string stringID)
        {
            if (stringID == null)
            {
                throw new ArgumentNullException("stringID", "GetString(string) was called with a null argument");
            }

            if (stringID.Length == 0 || !this.StringStorageDocumentList.Any())
            {
                return null;
            }

            var id = Convert.ToInt64(stringID, System.Globalization.CultureInfo.InvariantCulture);

            lock (_StringAccessLock)
            {
                if (this.StringList.ContainsKey(id))
                {
                    return this.StringList[id];
                }
                else
                {
                    try
                    {
                        ObjectName stringObject = new ObjectName();
                        // ExtractString also returns true for a nonzero ID that is missing, so the
                        // placeholder text gets cached too; only ID 0, when not found, leaves the
                        // cache unchanged and returns null.
                        if (this.ExtractString(id, ref stringObject))
                        {
                            this.StringList.Add(id, stringObject);
                            return stringObject;
                        }
                    }
                    catch (Exception ex)
                    {
                        CyveZoLogger.Instance.Log("Missing StringID: " + stringID, Category.Error);
                        HandleException(ex);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Resolves every cached ID again against the current files, reusing one scratch ObjectName
        /// for all of them. It copies only StringValue and State into each cached entry, so
        /// OriginalString keeps its old value. Any entry that ExtractString cannot resolve keeps
        /// its previous values.
        /// </summary>
        protected virtual Task ReloadStrings()
        {
            if (this.StringStorageDocumentList.Count == 0) return Task.CompletedTask;
            ObjectName stringObject = new ObjectName();

            foreach (var id in this.StringList.Keys)
            {
                var originalString = this.StringList[id];

                if (this.ExtractString(id, ref stringObject))
                {
                    originalString.StringValue = stringObject.StringValue;
                    originalString.State = stringObject.State;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true only for a non-empty ID when exactly one file is loaded.
        /// </summary>
        protected bool ValidXLFConfiguration(string stringID, string val)
        {
            if (string.IsNullOrEmpty(stringID) || this.StringStorageDocumentList.Count != 1)
            {
                return false;
            }

            return true;
        }
        ///<summary>
        ///Get a string out of the string xml files regardless of the type of variant
        ///<param name="stringID"> The string id of the string to get</param>
        ///<param name="stringObject"> Output placeholder for the ObjectName to get populated by the string service</param>
        ///<exception cref="System.ArgumentException">Thrown when the input string ID cannot be read</exception>
        ///<returns>True if the string was properly extracted, false if the service couldn't find the stringID</returns>
        ///</summary>
        protected bool ExtractString(Int64 stringID, ref ObjectName stringObject)
        {
            // A null holder returns false without searching any file.
            if (stringObject == null)
                return false;

            try
            {
                // Looks in the body of each storage unit's file, highest priority first.
                foreach (var unit in this.StringStorageDocumentList)
                {
                    Serialization.XlfFileData data;
                    if (unit.PathToXLF == null || !this._XlfDataByPath.TryGetValue(unit.PathToXLF, out data) || data == null || data.BodyElement == null)
                        continue;

                    // The first file that holds the ID wins, so an entry in a higher-priority file
                    // hides any entry with the same ID in a lower-priority file.
                    var xlifUnit = data.BodyElement.TransUnits.FirstOrDefault(x => x.ID == stringID);

                    if (xlifUnit != null)
                    {
                        stringObject.StringID = stringID;
                        // The source text is the default value; the target text replaces it only
                        // for the translated or needs-review states.
                        stringObject.StringValue = xlifUnit.Source.Value;
                        stringObject.OriginalString = xlifUnit.Source.Value;

                        if (!string.IsNullOrEmpty(xlifUnit.Target.State))
                        {
                            stringObject.State = xlifUnit.Target.State;

                            if (stringObject.State == TRANSLATED || stringObject.State == NEEDS_REVIEW)
                            {
                                stringObject.StringValue = xlifUnit.Target.Value;
                            }
                        }

                        // Entities are decoded after the text has been chosen, so whichever text
                        // was picked, source or target, ends up decoded.
                        stringObject.StringValue = UpdateForSpecialCharacters(stringObject.StringValue);
                        stringObject.OriginalString = UpdateForSpecialCharacters(stringObject.OriginalString);

                        return true;
                    }
                }

                // A nonzero ID found in no file is logged and filled with placeholder text: for ID
                // 42 this gives "42 STRINGID MISSING" in the needs-review state, and the method
                // still returns true. ID 0 returns false instead.
                if (stringID != 0)
                {
                    CyveZoLogger.Instance.Log("Missing StringID: " + stringID.ToString(), Category.Error);

                    stringObject.StringID = stringID;
                    stringObject.StringValue = stringID.ToString() + " STRINGID MISSING";
                    stringObject.OriginalString = stringID.ToString() + " STRINGID MISSING";
                    stringObject.State = NEEDS_REVIEW;

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any failure is thrown again as an ArgumentException that carries the inner
                // exception's message when there is one, otherwise the outer message.
                throw new ArgumentException(string.Format("StringID {0} cannot be found: {1}", stringID, ex.InnerException != null ? ex.InnerException.Message : ex.Message));
            }

            return false;
        }
    }
}
