using CyveZo.Fuse2.StringService.Serialization;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Xml.Linq;
using CyveZo.Fuse3.Shared.Common;
using Prism.Ioc;

namespace CyveZo.Fuse2.StringService
{
    /// <summary>
    /// Provides methods for extracting, creating and reading strings from an XLF file instance.
    /// </summary>
    public sealed class StringServiceManager : StringServiceBase, IStringServiceManager
    {
        #region Private Members
        private bool _IsDirty;
        private EnumDescriptionHelpers _EnumDescriptionHelpers;
        private FormatHelpers _FormatHelpers;

        /// <summary>
        /// Dispatcher, used to inform subscribers that the string information has been reloaded (in StringManager.AfterLanguageChange).
        /// </summary>
        internal IDispatcher Dispatcher => TryGetDispatcher();
        private IDispatcher _Dispatcher;
        #endregion Private Members

        #region Public Methods

        public StringServiceManager()
        {
            _EnumDescriptionHelpers = new EnumDescriptionHelpers(this);
            _FormatHelpers = new FormatHelpers(this);
        }

        public event EventHandler AfterLanguageChange;

        /// <summary>
        /// Reads the specified string using the given string id
        /// </summary>
        /// <param name="stringID">the string id to read</param>
        /// <returns>the string at the specified stringid</returns>
        public ObjectName GetString(string stringID)
        {
            int lstrId;

            // Only text that parses as an int goes to the XLF lookup. Anything else, including IDs
            // above int.MaxValue, comes back as ID -1 with the input as its text.
            if (int.TryParse(stringID, out lstrId))
            {
                return GetStringBase(stringID);
            }

            return new ObjectName(-1, stringID);
        }

        /// <summary>
        /// Adds a new string to the current XLF file
        /// </summary>
        /// <param name="value">the string to add</param>
        /// <returns>the string id for the new string</returns>
        public async Task<string> AddString(string value, Func<Task<string>> getStringIdFunction)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            if (!ValidXLFConfiguration("1", value))
            {
                return string.Empty;
            }

            // With no ID generator, "-1" is used, which the check below rejects with an exception.
            string lstrStringID = await (getStringIdFunction?.Invoke() ?? Task.FromResult("-1"));

            // Empty, "0" and "-1" are the values treated as failed ID generation.
            if (lstrStringID.Length == 0 || lstrStringID == "0" || lstrStringID == "-1")
            {
                throw new ArgumentException("AddString failed, unable to generate a new string ID.");
            }

            // Convert throws FormatException for a generator result that is not numeric.
            long lstrId = Convert.ToInt64(lstrStringID, System.Globalization.CultureInfo.InvariantCulture);

            // check for existance
            if (DataCurrent != null && DataCurrent.BodyElement != null)
            {
                XlfTransUnit lobjFound = DataCurrent.BodyElement.TransUnits.FirstOrDefault(x => x.ID == lstrId);
                if (lobjFound != null)
                    throw new ArgumentException("AddString failed, adding string with a string ID that already exists.");
            }

            AppendStringToXLF(lstrId, value);
            return lstrStringID;
        }

        /// <summary>
        /// Updates an existing string id in the XLF file
        /// </summary>
        /// <param name="stringID">the string id of the string to update</param>
        /// <param name="value">the value to update the string id with</param>
        /// <returns></returns>
        public bool UpdateString(String stringID, String value)
        {
            if (!ValidXLFConfiguration(stringID, value)) return false;

            // update extracted string
            var on = GetString(stringID);
            if (on != null)
            {
                on.StringValue = value;
                on.OriginalString = value;
                on.State = NEEDS_TRANSLATED;
            }

            long lstrId = Convert.ToInt64(stringID, System.Globalization.CultureInfo.InvariantCulture);

            if (DataCurrent != null && DataCurrent.BodyElement != null)
            {
                XlfTransUnit lobjFound = DataCurrent.BodyElement.TransUnits.FirstOrDefault(x => x.ID == lstrId);
                if (lobjFound != null)
                {
                    var lstrDate = GetCurrentDate();
                    // Case-only changes are written as well, so "Ok" → "OK" updates the file.
                    // The state is reset in any case.
                    if (!lobjFound.Source.Value.Equals(value, StringComparison.Ordinal))
                    {
                        lobjFound.Source.Value = value;
                        lobjFound.Source.LastModifiedDate = lstrDate;
                    }
                    if (!lobjFound.Target.Value.Equals(value, StringComparison.Ordinal))
                    {
                        lobjFound.Target.Value = value;
                        lobjFound.Target.LastModifiedDate = lstrDate;
                    }
                    lobjFound.Target.State = NEEDS_TRANSLATED;
                }

                // The method returns true and marks the data dirty even when no trans-unit has
                // this ID.
                _IsDirty = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Updates an existing string id in the XLF file, but only changes the translation.
        /// </summary>
        /// <param name="stringID">the string id of the string to update</param>
        /// <param name="value">the value to update the string id with</param>
        /// <returns></returns>
        public bool UpdateStringTranslation(String stringID, String value)
        {
            if (!ValidXLFConfiguration(stringID, value)) return false;

            // update extracted string
            var on = GetString(stringID);
            if (on != null)
            {
                on.StringValue = value;
                on.State = NEEDS_TRANSLATED;
            }

            long lstrId = Convert.ToInt64(stringID, System.Globalization.CultureInfo.InvariantCulture);

            if (DataCurrent != null && DataCurrent.BodyElement != null)
            {
                XlfTransUnit lobjFound = DataCurrent.BodyElement.TransUnits.FirstOrDefault(x => x.ID == lstrId);
                if (lobjFound != null)
                {
                    var lobjDate = GetCurrentDate();
                    if (!lobjFound.Target.Value.Equals(value, StringComparison.Ordinal))
                    {
                        lobjFound.Target.Value = value;
                        lobjFound.Target.LastModifiedDate = lobjDate;
                    }
                    lobjFound.Target.State = NEEDS_TRANSLATED;
                }

                _IsDirty = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reviews an existing string id in the XLF file.
        /// </summary>
        /// <param name="stringID">the string id of the string to review</param>
        /// <param name="originalValue">the key value before update</param>
        /// <param name="translatedValue">the new value to review the string id with</param>
        /// <returns></returns>
        public bool ReviewString(String stringID, String originalValue, String translatedValue)
        {
            if (!ValidXLFConfiguration(stringID, originalValue)) return false;

            // update extracted string
            var on = GetString(stringID);
            if (on != null)
            {
                on.StringValue = translatedValue;
                on.OriginalString = originalValue;
                on.State = NEEDS_REVIEW;
            }

            long lstrId = Convert.ToInt64(stringID, System.Globalization.CultureInfo.InvariantCulture);

            if (DataCurrent != null && DataCurrent.BodyElement != null)
            {
                XlfTransUnit lobjFound = DataCurrent.BodyElement.TransUnits.FirstOrDefault(x => x.ID == lstrId);
                if (lobjFound != null)
                {
                    // Review uses ordinal comparison, so a change that only alters case is
                    // written, as in UpdateString.
                    if (!lobjFound.Source.Value.Equals(originalValue, StringComparison.Ordinal))
                    {
                        lobjFound.Source.Value = originalValue;
                        lobjFound.Source.LastModifiedDate = GetCurrentDate();
                    }
                    if (!lobjFound.Target.Value.Equals(translatedValue, StringComparison.Ordinal))
                    {
                        lobjFound.Target.Value = translatedValue;
                        lobjFound.Target.LastModifiedDate = GetCurrentDate();
                    }
                    lobjFound.Target.State = NEEDS_REVIEW;
                }

                _IsDirty = true;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Inserts an existing string id into the XLF file
        /// </summary>
        /// <param name="stringID">the string id of the string to insert</param>
        /// <param name="value">the value to insert the string id with</param>
        /// <returns></returns>
        public bool InsertString(String stringID, String value)
        {
            // GetString never returns null. A non-numeric ID returns a placeholder, so whether
            // this check can pass depends on GetStringBase.
            if (GetString(stringID) != null)
                return false;

            long lstrId = Convert.ToInt64(stringID, System.Globalization.CultureInfo.InvariantCulture);
            AppendStringToXLF(lstrId, value);

            return true;
        }

        /// <summary>
        /// Translates an existing string id into the XLF file
        /// </summary>
        /// <param name="stringID">the string id of the string to translate</param>
        /// <param name="translatedString">the translated value for the string id</param>
        /// <returns></returns>
        public bool TranslateString(String stringID, String translatedString)
        {
            if (!ValidXLFConfiguration(stringID, translatedString)) return false;

            long lstrId = Convert.ToInt64(stringID, System.Globalization.CultureInfo.InvariantCulture);

            if (DataCurrent != null && DataCurrent.BodyElement != null)
            {
                XlfTransUnit lobjFound = DataCurrent.BodyElement.TransUnits.FirstOrDefault(x => x.ID == lstrId);
                if (lobjFound != null)
                {
                    if (!lobjFound.Target.Value.Equals(translatedString, StringComparison.Ordinal))
                    {
                        lobjFound.Target.Value = translatedString;
                        lobjFound.Target.LastModifiedDate = GetCurrentDate();
                    }
                    lobjFound.Target.State = TRANSLATED;
                }

                _IsDirty = true;
                return true;
            }

            return false;
        }

        public List<ObjectName> GetAllStrings()
        {
            if (DataCurrent != null && DataCurrent.BodyElement != null)
            {
                foreach (XlfTransUnit item in DataCurrent.BodyElement.TransUnits)
                {
                    // Units are loaded into StringList only when missing, so entries that are
                    // already cached, or edited in place, are left as they are.
                    if (!StringList.ContainsKey(item.ID))
                    {
                        ObjectName on = new ObjectName();
                        ExtractString(item.ID, ref on);
                        StringList.Add(item.ID, on);
                    }
                }
            }

            return StringList.Values.ToList();
        }

        public bool SetDataPath(string path)
        {
            // Changing the path is refused once directories are registered but no language has
            // been picked.
            if (XLFDirectoryPathList.Count > 0 && Language.Length == 0)
            {
                return false;
            }

            SetDataPathBase(path);
            return true;
        }

        public bool Save()
        {
            try
            {
                if (StringStorageDocumentList.Count > 0 && DataCurrent != null && DataCurrent.BodyElement != null)
                {
                    XElement root = new XElement(XLIFF);
                    root.SetAttributeValue(VERSION, CURRENT_VERSION);
                    var xml = DataCurrent.ToXElement<Serialization.XlfFileData>();
                    if (xml != null)
                        root.Add(xml);
                    // Only the first storage document is written. DataCurrent is saved into it
                    // under a new root element.
                    root.Save(StringStorageDocumentList[0].PathToXLF);
                }

                // The dirty flag is cleared even when the condition above skipped writing the
                // file.
                _IsDirty = false;
                return true;
            }
            catch (Exception)
            {
                // If the list is empty, indexing it here throws ArgumentOutOfRangeException and
                // replaces the IOException.
                throw new IOException("unable to save the document " + StringStorageDocumentList[0].PathToXLF);
            }
        }

        public bool IsDirty()
        {
            return _IsDirty;
        }

        public bool CreateLanguage(string baseLanguageFileName, string languageID, bool clearTranslations)
        {
            return CreateLanguageBase(baseLanguageFileName, languageID, clearTranslations);
        }

        public bool IsRightToLeftLanguage(String cultureName)
        {
            return IsRightToLeftLanguageBase(cultureName);
        }
        #endregion Public Methods

        public string GetStringValueByID(string id)
        {
            int lintId;
            if (int.TryParse(id, out lintId))
            {
                ObjectName lobjName = GetStringBase(id);
                if (lobjName != null)
                {
                    return lobjName.StringValue;
                }
            }

            // When the id is not numeric or not found, the result is readable placeholder text
            // rather than null.
            return "STRING " + id + " NOT FOUND.";
        }

        #region Private Methods
        private static string GenerateStringIDFromSvr()
        {
            int newId = -1;

            newId = NativeMethods.GENERATE_STR_ID();

            if (newId == -1)
            {
                return string.Empty;
            }
            else
            {
                return newId.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        private void AppendStringToXLF(long stringID, string val)
        {
            if (DataCurrent != null && DataCurrent.BodyElement != null)
            {
                XlfTransUnit lobjTu = new XlfTransUnit();
                // New units start unapproved, with source and target equal and both marked en-US,
                // whatever the current language is.
                lobjTu.Approved = "no";
                lobjTu.ID = stringID;
                lobjTu.Source.Lang = "en-US";
                lobjTu.Target.Lang = "en-US";
                lobjTu.Source.LastModifiedDate = lobjTu.Target.LastModifiedDate = GetCurrentDate();
                lobjTu.Source.Value = val;
                lobjTu.Target.Value = val;
                DataCurrent.BodyElement.TransUnits.Add(lobjTu);
                _IsDirty = true;
            }
        }

        protected override async Task ReloadStrings()
        {
            await base.ReloadStrings();
            // The reload finishes before listeners are notified. The event is raised through the
            // dispatcher at Render priority, so handlers run on its thread.
            if (AfterLanguageChange != null)
            {
                _Dispatcher ??= TryGetDispatcher();
                await (_Dispatcher?.BeginInvoke(() => { AfterLanguageChange(this, new EventArgs()); }, DispatcherPriority.Render) ?? Task.CompletedTask);
            }
        }
        #endregion Private Methods
        #region Helper methods for DEV only
        /// <summary>
        /// Appends string ids to a target language xlf from the base/US English version of the same XLF.
        /// </summary>
        /// <param name="addedStringIds">The list of string ids to append.  These ids should not exist in the target file.</param>
        /// <param name="sourceFile">The xlf file containing the definitions of the specified string ids.  This would normally be the US English xlf.</param>
        /// <param name="targetFile">The xlf that will have the string ids appended.  This will normally be a translation language xlf.</param>
        public void AppendStringsToUSxlf(List<string> addedStringIds, string sourceFile, string targetFile)
        {
            if (addedStringIds == null || addedStringIds.Count <= 0)
            {
                throw new ArgumentException("No strings to add.");
            }

            try
            {
                var sourceRoot = XElement.Load(sourceFile);
                var targetRoot = XElement.Load(targetFile);
                // First() throws when there is no body or file element. That exception is
                // swallowed by the empty catch below, so the method silently does nothing.
                var targetBody = targetRoot.Descendants("body").First();
                var targetFileNode = targetRoot.Descendants(FILE).First();
                var lang = targetFileNode?.Attribute(TARGET_LANGUAGE)?.Value;

                foreach (var newStringID in addedStringIds)
                {
                    var sourceNode = sourceRoot.Descendants(TRANS_UNIT).Where(trg => IsMatch(trg, newStringID)).FirstOrDefault();
                    var targetNode = targetBody.Descendants(TRANS_UNIT).Where(trg => IsMatch(trg, newStringID)).FirstOrDefault();
                    if (targetNode == null && sourceNode != null)
                    {
                        // Copies the whole US unit, and with it the source text as the target, so
                        // the new entry carries English until it is translated.
                        targetNode = new XElement(sourceNode);
                        var targetTag = targetNode.Descendants(TARGET).First();

                        //if language is US English, we don't need the "xml:lang" attribute
                        if (lang.Length > 0 && lang != "en-US")
                        {
                            targetTag.SetAttributeValue(XNamespace.Xml + LANG, lang);
                        }
                        targetBody.Add(targetNode);
                        // The file is saved after every added unit, and again once after the loop.
                        targetRoot.Save(targetFile);
                    }
                }
                targetRoot.Save(targetFile);
            }
            catch (Exception)
            {
            }
        }

        private bool IsMatch(XElement element, string id)
        {
            // IDs are matched on the exact text of the id attribute, so "042" does not match "42".
            return string.Equals(element?.Attribute("id")?.Value, id, StringComparison.Ordinal);
        }

        #endregion

        /// <summary>
        /// Try to get a dispatcher from the attached ContainerLocator. This method on purpose doesn't throw an exception if the dispatcher isn't found - it
        /// will simply return null. We do this because there are entry points where we attempt to load strings before the dispatcher is available, and we
        /// don't want to crash then.
        /// </summary>
        /// <returns>Returns the dispatcher found in the attached ContainerLocator, or null if no dispatcher is available.</returns>
        private IDispatcher TryGetDispatcher()
        {
            if (_Dispatcher == null)
            {
                try
                {
                    _Dispatcher = ContainerLocator.Container.Resolve<IDispatcher>();
                }
                catch
                {
                }
            }
            return _Dispatcher;
        }

        #region IStringServiceManager Methods
        public ObjectName GetString(params object[] args)
        {
            return _FormatHelpers.GetString(args);
        }

        public List<ObjectName> Strings(long id)
        {
            return _FormatHelpers.Strings(id);
        }

        /// <summary>
        /// OBSOLETE: This is an outdated convention, and is no longer encouraged for use in Fuse3.
        /// </summary>
        public IList<ObjectName> Descriptions(Type type)
        {
            return _EnumDescriptionHelpers.Descriptions(type);
        }

        public ObjectName Description(Enum en)
        {
            return _EnumDescriptionHelpers.Description(en);
        }
        #endregion IStringServiceManager Methods
    }
}
