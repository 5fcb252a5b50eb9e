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

        private void ReloadStrings()
        {
            _Strings.Clear();
            _Loaded = false;
            if (string.IsNullOrEmpty(_DataPath) || string.IsNullOrEmpty(_Language))
            {
                return;
            }

            string fileName = Path.Combine(_DataPath, _Language + ".xlf");
            if (File.Exists(fileName))
            {
                foreach (XElement unit in XDocument.Load(fileName).Descendants().Where(e => e.Name.LocalName == "trans-unit"))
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
