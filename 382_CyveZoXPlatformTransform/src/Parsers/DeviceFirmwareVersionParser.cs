/*
 * Reads firmware version strings in three fixed text layouts into System.Version. The input is
 * tested against each regex in turn, and the first match selects an extractor that reads digits at
 * fixed positions. Any other input, null included, throws ArgumentException. The Try wrapper
 * catches every exception and returns false instead.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CyveZo.XPlatform.Transform.Parsers
{
    public static class DeviceFirmwareVersionParser
    {
        private const string InvalidProvidedStringExceptionText = "The provided version string has an invalid pattern";

        /// <summary>
        /// Eleven chars: L, a digit, two hex digits, P, a digit, two hex digits, C and two hex
        /// digits.
        /// </summary>
        private static readonly Regex LpcVersionRegex = new Regex(@"^L\d{1}[0-9a-fA-F]{2}P\d{1}[0-9a-fA-F]{2}C[0-9a-fA-F]{2}$");
        /// <summary>
        /// Eleven chars: a capital letter, five digits, C and four digits.
        /// </summary>
        private static readonly Regex TwoPartDcVersionRegex = new Regex(@"^[A-Z]\d{5}C\d{4}$");
        /// <summary>
        /// Eleven chars: a capital letter, a digit, C and eight digits.
        /// </summary>
        private static readonly Regex FourPartsDcVersionRegex = new Regex(@"^[A-Z]\dC\d{8}$");

        public static bool TryParseFirmwareVersionString(string versionString, out Version version)
        {
            try
            {
                version = ParseFirmwareVersionString(versionString);
                return true;
            }
            catch (Exception)
            {
                version = null;
                return false;
            }
        }

        public static Version ParseFirmwareVersionString(string versionString)
        {
            if (versionString == null)
            {
                throw new ArgumentException(InvalidProvidedStringExceptionText);
            }

            if (FourPartsDcVersionRegex.IsMatch(versionString))
            {
                return VersionFromFourPartsDcVersionString(versionString);
            }

            if (TwoPartDcVersionRegex.IsMatch(versionString))
            {
                return VersionFromTwoPartDcVersionString(versionString);
            }

            if (LpcVersionRegex.IsMatch(versionString))
            {
                return VersionFromLpcVersionString(versionString);
            }

            throw new ArgumentException(InvalidProvidedStringExceptionText);
        }

        private static Version VersionFromLpcVersionString(string versionString)
        {
            // Indexes 6 and 7 are the two hex digits after the digit that follows P, so
            // "L100P21AC00" gives 1.10.0.0.
            int major = int.Parse(versionString.Substring(6, 1), NumberStyles.HexNumber);
            int minor = int.Parse(versionString.Substring(7, 1), NumberStyles.HexNumber);
            return new Version(major, minor, 0, 0);
        }

        private static Version VersionFromTwoPartDcVersionString(string versionString)
        {
            int major = int.Parse(versionString.Substring(2, 2));
            int minor = int.Parse(versionString.Substring(4, 2));
            return new Version(major, minor, 0, 0);
        }

        private static Version VersionFromFourPartsDcVersionString(string versionString)
        {
            // The eight digits after C are four two-digit parts, so "A1C01020304" gives 1.2.3.4.
            int major = int.Parse(versionString.Substring(3, 2));
            int minor = int.Parse(versionString.Substring(5, 2));
            int build = int.Parse(versionString.Substring(7, 2));
            int revision = int.Parse(versionString.Substring(9, 2));
            return new Version(major, minor, build, revision);
        }
    }
}
