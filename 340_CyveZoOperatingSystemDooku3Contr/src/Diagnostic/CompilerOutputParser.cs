/*
 * Shared helpers for the listing and map parsers, plus their message buffers. Each ParseLine
 * overload runs a regex on one line, copies the chosen groups into ref arguments only when it
 * matches, and returns whether it matched. Errors, warnings and info are kept apart, and each
 * wider property returns the narrower texts joined in front of its own.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace CyveZo.OperatingSystem.Dooku3.Controls.Diagnostic {
    public class CompilerOutputParser {
        protected StringBuilder errors = new StringBuilder();
        protected StringBuilder warnings = new StringBuilder();
        protected StringBuilder info = new StringBuilder();


        public string Errors => errors.ToString();

        public string WarningsAndErrors => errors.ToString() + warnings.ToString();

        public string Info => errors.ToString() + warnings.ToString() + info.ToString();

        protected bool ParseLine(string line, Regex regex) {
            var m = regex.Match(line);
            return m.Success;
        }

        protected bool ParseLine(string line, Regex regex, int nameIndex, ref string name) {
            var m = regex.Match(line);
            if (m.Success) {
                name = m.Groups[nameIndex].Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// An index of 0 or less skips the copy, and when there is no match the ref argument keeps
        /// its old value.
        /// </summary>
        protected bool ParseLine(string line, Regex regex, int addressIndex, ref uint address) {
            var m = regex.Match(line);
            if (m.Success) {
                if (addressIndex > 0) {
                    address = GetAddress(m, addressIndex);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// AllowHexSpecifier takes bare hex digits without a 0x prefix, so "1a2f" gives 6703; text
        /// that is not hex, or is larger than uint.MaxValue, throws.
        /// </summary>
        protected uint GetAddress(Match m, int group) {
            return uint.Parse(m.Groups[group].Value, NumberStyles.AllowHexSpecifier);
        }

        protected bool ParseLine(string line, Regex regex, int addressIndex, ref uint address, int nameIndex, ref string name) {
            var m = regex.Match(line);
            if (m.Success) {
                if (addressIndex > 0) {
                    address = GetAddress(m, addressIndex);
                }
                if (nameIndex > 0) {
                    name = m.Groups[nameIndex].Value;
                }
                return true;
            }
            return false;
        }

        protected bool ParseDecLine(string line, Regex regex, int decValueIndex, ref int decValue, int nameIndex, ref string name) {
            var m = regex.Match(line);
            if (m.Success) {
                if (decValueIndex > 0) {
                    // Parsed as a decimal int, so non-digit text or a value outside the int range
                    // throws.
                    decValue = int.Parse(m.Groups[decValueIndex].Value);
                }
                if (nameIndex > 0) {
                    name = m.Groups[nameIndex].Value;
                }
                return true;
            }
            return false;
        }

        protected string[] ReadFile(string file) {
            try {
                // Splitting on Environment.NewLine with StringSplitOptions.None keeps empty lines
                // as empty entries. Only an IOException, which includes a missing file or
                // directory, is turned into null.
                return File.ReadAllText(file).Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.None);
            } catch (IOException) {
                return null;
            }
        }
    }
}
