/*
 * Holds one DFS mode setting of six values and converts it to and from a single
 * semicolon-separated string. ToString writes Name, AfxdfsEnable, AfgcEnable, AfgcMode,
 * InitFreeMode and AfxdfsMode in that order, and Parse reads them back in the same order, so the
 * two must change together. DfsModeSerializer relies on both.
 */
using System;
using System.Globalization;
using System.Text;

namespace CyveZo.Algorithm.Dooku3
{
    public class DfsMode
    {
        private const char Separate = ';';
        /// <summary>
        /// Appends a value followed by the separator, so each of the first five fields ends in ';'.
        /// </summary>
        private readonly string _settingsFormat = "{0};";

        /// <summary>
        /// The four-argument form sets InitFreeMode to false and AfxdfsMode to "None".
        /// </summary>
        public DfsMode(string name, bool afxdfsEnable, bool afgcEnable, string afgcMode)
        {
            Initialize(name, afxdfsEnable, afgcEnable, afgcMode, false, "None");
        }

        public DfsMode(string name, bool afxdfsEnable, bool afgcEnable, string afgcMode, bool initFreeMode, string afxdfsMode)
        {
            Initialize(name, afxdfsEnable, afgcEnable, afgcMode, initFreeMode, afxdfsMode);
        }

        private void Initialize(string name, bool afxdfsEnable, bool afgcEnable, string afgcMode, bool initFreeMode, string afxdfsMode)
        {
            Name = name;
            AfxdfsEnable = afxdfsEnable;
            AfgcEnable = afgcEnable;
            AfgcMode = afgcMode;
            InitFreeMode = initFreeMode;
            AfxdfsMode = afxdfsMode;
        }

        public string Name { get; set; }
        public bool AfxdfsEnable { get; set; }
        public bool AfgcEnable { get; set; }
        public string AfgcMode { get; set; }
        public bool InitFreeMode { get; set; }
        public string AfxdfsMode { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Booleans are written as "True" or "False", the text Parse compares against; for
            // example, "Main;True;False;Fast;False;None".
            sb.AppendFormat(_settingsFormat, Name);
            sb.AppendFormat(_settingsFormat, AfxdfsEnable);
            sb.AppendFormat(_settingsFormat, AfgcEnable);
            sb.AppendFormat(_settingsFormat, AfgcMode);
            sb.AppendFormat(_settingsFormat, InitFreeMode);
            // The last field has no trailing separator, so Split yields exactly six parts. A ';'
            // inside any string field changes that count and makes Parse throw.
            sb.AppendFormat("{0}", AfxdfsMode);
            return sb.ToString();
        }

        public static DfsMode Parse(String dfsMode)
        {
            // An empty string gives one part and fails the count check below.
            String[] values = dfsMode.Split(Separate);

            if (values.Length != 6)
            {
                throw new ArgumentException("The Dfs mode must have 6 elements separated with ';'");
            }

            // Only parts 1, 2 and 4 are checked, after trimming, against the exact, case-sensitive
            // text "True" or "False". The name and the two mode strings are free text.
            if (!(values[1].Trim().Equals(true.ToString()) || values[1].Trim().Equals(false.ToString())))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Element number two shall be {0} or {1}", false, true));
            }

            if (!(values[2].Trim().Equals(true.ToString()) || values[2].Trim().Equals(false.ToString())))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Element number three shall be {0} or {1}", false, true));
            }

            if (!(values[4].Trim().Equals(true.ToString()) || values[4].Trim().Equals(false.ToString())))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Element number four shall be {0} or {1}", false, true));
            }

            //Element number 6
            string afxdfsModeString = values[5].Trim();

            // Each flag is true only when its trimmed text equals "True"; the checks above ensure
            // that any other value is "False".
            return new DfsMode(
                values[0].Trim(),
                values[1].Trim().Equals(true.ToString()),
                values[2].Trim().Equals(true.ToString()),
                values[3].Trim(),
                values[4].Trim().Equals(true.ToString()),
                afxdfsModeString);
        }
    }
}
