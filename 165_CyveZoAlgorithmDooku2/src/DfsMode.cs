/*
 * Represents a named set of DFS switches and round-trips it through a six-field text form
 * separated by ';'. ToString writes Name, AfxdfsEnable, AfgcEnable, AfgcMode, InitFreeMode and
 * AfxdfsMode in that order, and Parse splits that text, checks the three boolean fields and builds
 * a new instance. The four-argument constructor fills InitFreeMode with false and AfxdfsMode with
 * "None".
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
#pragma warning disable SA1649 // File name must match first type name

namespace CyveZo.Algorithm.Dooku2
{
    [DebuggerDisplay("{Name}")]
    public class DfsMode
    {
        const char Separate = ';';
        /// <summary>
        /// Each use appends its value followed by the separator, so five fields carry a trailing
        /// ';' and the last is written bare, giving exactly the six parts Parse expects.
        /// </summary>
        private readonly string _settingsFormat = "{0};";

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
            StringBuilder dfsMode = new StringBuilder();
            dfsMode.AppendFormat(_settingsFormat, Name);
            dfsMode.AppendFormat(_settingsFormat, AfxdfsEnable);
            dfsMode.AppendFormat(_settingsFormat, AfgcEnable);
            dfsMode.AppendFormat(_settingsFormat, AfgcMode);
            dfsMode.AppendFormat(_settingsFormat, InitFreeMode);
            dfsMode.AppendFormat("{0}", AfxdfsMode);
            return dfsMode.ToString();
        }

        public static DfsMode Parse(string dfsMode)
        {
            // Split keeps empty parts and does not trim, so a name or mode that itself contains
            // ';' produces more than six parts and is rejected; "A;True;False;M;False;None" splits
            // into exactly six.
            var modes = dfsMode.Split(Separate);
            if (modes.Length != 6)
            {
                throw new ArgumentException("The Dfs mode must have 6 elements separated with ';'");
            }

            // After trimming, each boolean must match bool.ToString output, "True" or "False",
            // compared ordinally and case-sensitively, so "true" is rejected.
            if (!modes[1].Trim().Equals(true.ToString()))
            {
                if (!modes[1].Trim().Equals(false.ToString()))
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Element number two shall be {0} or {1}", false, true));
                }
            }

            if (!modes[2].Trim().Equals(true.ToString()))
            {
                if (!modes[2].Trim().Equals(false.ToString()))
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Element number three shall be {0} or {1}", false, true));
                }
            }

            if (!modes[4].Trim().Equals(true.ToString()))
            {
                if (!modes[4].Trim().Equals(false.ToString()))
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Element number four shall be {0} or {1}", false, true));
                }
            }

            // The AfgcMode and AfxdfsMode fields are taken as trimmed text with no validation, so
            // any string, including an empty one, is accepted.
            var enumstring = modes[5].Trim();
            return new DfsMode(
                modes[0].Trim(),
                modes[1].Trim().Equals(true.ToString()),
                modes[2].Trim().Equals(true.ToString()),
                modes[3].Trim(),
                modes[4].Trim().Equals(true.ToString()),
                enumstring);
        }
    }
}
