/*
 * Represents one DFS mode entry whose text form has six ';'-separated fields: name, AFX-DFS
 * enable, AFGC enable, AFGC mode, init-free flag and AFX-DFS mode. ToString writes the fields in
 * the order Parse expects, and Parse splits and checks them. DfsModeSerializer connects the two to
 * the property system. DfsModeComparer gives the name-only equality used for the duplicate check
 * on the mode list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Dooku1
{
    public class DfsMode
    {
        const char Separate = ';';

        /// <summary>
        /// This shorter constructor sets InitFreeMode to false and AfxdfsMode to "None".
        /// </summary>
        public DfsMode(string name, bool afxdfsEnable, bool afgcEnable, string afgcMode) 
        {
            Initialize(name, afxdfsEnable, afgcEnable, afgcMode, false, "None");
        }

        public DfsMode(string name, bool afxdfsEnable, bool afgcEnable, string afgcMode, bool initFreeMode, string afxdfsMode)
        {
            Initialize(name, afxdfsEnable, afgcEnable, afgcMode, initFreeMode, afxdfsMode);
        }

        void Initialize(string name, bool afxdfsEnable, bool afgcEnable, string afgcMode, bool initFreeMode, string afxdfsMode)
        {
            Name = name;
            AfxdfsEnable = afxdfsEnable;
            AfgcEnable = afgcEnable;
            AfgcMode = afgcMode;
            InitFreeMode = initFreeMode;
            AfxdfsMode = afxdfsMode;
        }

        /// <summary>
        /// Every field but the last is followed by ';', so the text has no trailing separator and
        /// splits into exactly six fields, for example "AFX-DFS;True;False;Mild;False;Mode1". This
        /// holds only as long as no field itself contains ';'.
        /// </summary>
        readonly string _settingsFormat = "{0};";

        public string Name { get; set; }
        public bool AfxdfsEnable { get; set; }
        public bool AfgcEnable { get; set; }
        public string AfgcMode { get; set; }
        public bool InitFreeMode { get; set; }
        public string AfxdfsMode { get; set; }

        public override string ToString()
        {
            var result = new StringBuilder();
            result.AppendFormat(_settingsFormat, Name);
            result.AppendFormat(_settingsFormat, AfxdfsEnable);
            result.AppendFormat(_settingsFormat, AfgcEnable);
            result.AppendFormat(_settingsFormat, AfgcMode);
            result.AppendFormat(_settingsFormat, InitFreeMode);
            result.AppendFormat("{0}", AfxdfsMode);
            return result.ToString();
        }

        /// <summary>
        /// Parses a Dfs Mode from text.
        /// <example>
        /// Off;False;False;Mild;False;Mode0
        /// Name;Afxdfs enable;Afgc enable;Afgc mode;Init free mode;Afxdfs mode
        /// </example>
        /// </summary>
        /// <param name="dfsMode">Text that describes the Dfs mode with six elements separated by ';'.</param>
        /// <returns>The parsed Dfs mode.</returns>
        public static DfsMode Parse(string dfsMode)
        {
            var settings = dfsMode.Split(Separate); // Text are delimited using ';'
            //1. Name
            //2. Afxdfs enable
            //3. Afgc enable
            //4. Afgc mode
            //5. Init free mode (new format text)
            //6. AfxdfsMode (new format text)

            if (settings.Length != 6) // The Mode must have 6 elements in this case
            {
                throw new ArgumentException("The Dfs mode must have 6 elements separated with \';\'");
            }

            // Each flag field must equal "True" or "False" after trimming, exactly as
            // bool.ToString writes them, so lower-case "true" is rejected. The name, AFGC mode and
            // AFX-DFS mode fields are taken as free text.
            if (!(settings[1].Trim().Equals(true.ToString()) || settings[1].Trim().Equals(false.ToString())))     // Check if expected element is a boolean
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture,"Element number two shall be {0} or {1}", false, true));
            }
            if (!(settings[2].Trim().Equals(true.ToString()) || settings[2].Trim().Equals(false.ToString())))     // Check if expected element is a boolean
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Element number three shall be {0} or {1}", false, true));
            }
            if (!(settings[4].Trim().Equals(true.ToString()) || settings[4].Trim().Equals(false.ToString())))     // Check if expected element is a boolean
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Element number four shall be {0} or {1}", false, true));
            }

            var mode = settings[5].Trim();

            return new DfsMode(settings[0].Trim(), settings[1].Trim().Equals(true.ToString()), settings[2].Trim().Equals(true.ToString()), settings[3].Trim(), settings[4].Trim().Equals(true.ToString()), mode);
        }
    }

    public class DfsModeComparer : IEqualityComparer<DfsMode>
    {
        /// <summary>
        /// Two modes are equal when their names match exactly and case-sensitively, whatever their
        /// flags, so "AFX-DFS" and "afx-dfs" count as different.
        /// </summary>
        public bool Equals(DfsMode x, DfsMode y)
        {
            return string.Equals(x.Name, y.Name);
        }

        public int GetHashCode(DfsMode x)
        {
            return x.Name.GetHashCode();
        }
    }

    /// <summary>
    /// Adapts DfsMode's ToString and Parse to ValueSerializer. Deserialize passes on the
    /// ArgumentException from Parse for malformed text.
    /// </summary>
    public class DfsModeSerializer : ValueSerializer, IStringSerializer<DfsMode>
    {
        public DfsMode FromString(string text)
        {
            return DfsMode.Parse(text);
        }

        public string ToString(DfsMode instance)
        {
            return instance.ToString();
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((DfsMode)value);
        }
    }
}
