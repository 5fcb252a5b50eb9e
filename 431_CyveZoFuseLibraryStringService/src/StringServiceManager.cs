using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Library.StringService
{
    /// <summary>
    /// Looks up the program's display strings by string ID in the XLF file of the current
    /// language.
    /// </summary>
    public interface IStringServiceManager
    {
        event EventHandler AfterLanguageChange;

        string Language { get; set; }

        ObjectName GetString(string stringID);

        string GetStringValueByID(string id);

        bool SetDataPath(string path);

        string GetCurrentCultureID();

        bool IsServiceValid();

        bool IsRightToLeftLanguage(string cultureName);

        List<ObjectName> GetAllStrings();

        bool TranslateString(string stringID, string translatedString);

        bool ReviewString(string stringID, string originalValue, string translatedValue);

        bool UpdateString(string stringID, string value);

        bool Save();
    }

    /// <summary>
    /// Reads "&lt;Language&gt;.xlf" in the data path: each trans-unit's target (or, untranslated,
    /// its source) under its numeric id.
    /// </summary>
    public sealed class StringServiceManager : IStringServiceManager
    {
        private readonly Dictionary<long, string> _Strings = new Dictionary<long, string>();
        private string _Language = string.Empty;
        private string _DataPath;
        private bool _Loaded;
        private XDocument _Document;
        private string _FileName;

        public event EventHandler AfterLanguageChange;

        public string Language
        {
            get { return _Language; }
            set
            {
                if (value != _Language)
                {
                    _Language = value ?? string.Empty;
                    ReloadStrings();
                }
            }
        }

        /// <summary>
        /// Text that is no numeric ID, or an ID the file lacks, comes back as ID -1 with the input
        /// as its text.
        /// </summary>
        public ObjectName GetString(string stringID)
        {
            long id;
            string value;
            if (long.TryParse(stringID, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && _Strings.TryGetValue(id, out value))
            {
                return new ObjectName(id, value);
            }

            return new ObjectName(-1, stringID);
        }

        public string GetStringValueByID(string id)
        {
            ObjectName name = GetString(id);
            return name.StringID == -1 ? "STRING " + id + " NOT FOUND." : name.StringValue;
        }

        public bool SetDataPath(string path)
        {
            _DataPath = path;
            ReloadStrings();
            return true;
        }

        public string GetCurrentCultureID()
        {
            return _Language;
        }

        /// <summary>
        /// Valid once the language's XLF file has been read from the data path.
        /// </summary>
        public bool IsServiceValid()
        {
            return _Loaded;
        }

        public bool IsRightToLeftLanguage(string cultureName)
        {
            return new CultureInfo(cultureName).TextInfo.IsRightToLeft;
        }

        /// <summary>
        /// Every unit of the loaded file with its source as OriginalString, its target (or source) as
        /// StringValue and the target's state (needs-translation when it has none).
        /// </summary>
        public List<ObjectName> GetAllStrings()
        {
            List<ObjectName> strings = new List<ObjectName>();
            foreach (XElement unit in TransUnits())
            {
                long id;
                if (long.TryParse((string)unit.Attribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    XElement source = Child(unit, "source");
                    XElement target = Child(unit, "target");
                    strings.Add(new ObjectName(id, (target ?? source)?.Value ?? string.Empty)
                    {
                        OriginalString = source?.Value ?? string.Empty,
                        State = (string)target?.Attribute("state") ?? "needs-translation"
                    });
                }
            }
            return strings;
        }

        public bool TranslateString(string stringID, string translatedString)
        {
            return SetUnit(stringID, null, translatedString, "translated");
        }

        public bool ReviewString(string stringID, string originalValue, string translatedValue)
        {
            return SetUnit(stringID, originalValue, translatedValue, "needs-review");
        }

        /// <summary>
        /// Sets the unit's translated text and keeps its state.
        /// </summary>
        public bool UpdateString(string stringID, string value)
        {
            return SetUnit(stringID, null, value, null);
        }

        /// <summary>
        /// Writes the edited units back to the language's XLF file.
        /// </summary>
        public bool Save()
        {
            if (_Document == null)
            {
                return false;
            }
            try
            {
                _Document.Save(_FileName);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private IEnumerable<XElement> TransUnits()
        {
            return _Document == null ? Enumerable.Empty<XElement>() : _Document.Descendants().Where(e => e.Name.LocalName == "trans-unit");
        }

        private static XElement Child(XElement unit, string name)
        {
            return unit.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        private bool SetUnit(string stringID, string source, string target, string state)
        {
            XElement unit = TransUnits().FirstOrDefault(u => (string)u.Attribute("id") == stringID);
            long id;
            if (unit == null || target == null || !long.TryParse(stringID, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
            {
                return false;
            }

            if (source != null)
            {
                XElement sourceElement = Child(unit, "source");
                if (sourceElement == null)
                {
                    sourceElement = new XElement(unit.Name.Namespace + "source");
                    unit.AddFirst(sourceElement);
                }
                sourceElement.Value = source;
            }

            XElement targetElement = Child(unit, "target");
            if (targetElement == null)
            {
                targetElement = new XElement(unit.Name.Namespace + "target");
                unit.Add(targetElement);
            }
            targetElement.Value = target;
            if (state != null)
            {
                targetElement.SetAttributeValue("state", state);
            }
            _Strings[id] = target;
            return true;
        }

        private void ReloadStrings()
        {
            _Strings.Clear();
            _Loaded = false;
            _Document = null;
            if (string.IsNullOrEmpty(_DataPath) || string.IsNullOrEmpty(_Language))
            {
                return;
            }

            string fileName = Path.Combine(_DataPath, _Language + ".xlf");
            if (File.Exists(fileName))
            {
                _Document = XDocument.Load(fileName);
                _FileName = fileName;
                foreach (XElement unit in TransUnits())
                {
                    long id;
                    if (long.TryParse((string)unit.Attribute("id"), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    {
                        XElement text = unit.Elements().FirstOrDefault(e => e.Name.LocalName == "target") ?? unit.Elements().FirstOrDefault(e => e.Name.LocalName == "source");
                        _Strings[id] = text?.Value ?? string.Empty;
                    }
                }
                _Loaded = true;
            }

            AfterLanguageChange?.Invoke(this, EventArgs.Empty);
        }
    }
}
