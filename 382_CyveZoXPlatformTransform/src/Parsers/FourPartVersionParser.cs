/*
 * Converts the four numbers of a version to and from eight ASCII digit bytes, two for each part in
 * the order major, minor, build, revision. Every part must fit in two digits, from 0 to 99, in
 * both directions.
 */
using System;
using CyveZo.XPlatform.Transform.Helpers;

namespace CyveZo.XPlatform.Transform.Parsers
{
    internal class FourPartVersionParser : IVersionParser
    {
        public Version FromBytes(byte[] versionBytes)
        {
            if (versionBytes == null)
            {
                throw new ArgumentNullException(nameof(versionBytes));
            }

            if (versionBytes.Length != 8)
            {
                throw new ArgumentException("Input data does not have correct length", nameof(versionBytes));
            }

            // Bytes 0 to 7 are read in pairs, so "01020304" as ASCII gives 1.2.3.4.
            var major = VersionParserHelper.Convert2DigitAsciiNumberToByte(new[] {versionBytes[0], versionBytes[1]});
            var minor = VersionParserHelper.Convert2DigitAsciiNumberToByte(new[] {versionBytes[2], versionBytes[3]});
            var build = VersionParserHelper.Convert2DigitAsciiNumberToByte(new[] {versionBytes[4], versionBytes[5]});
            var revision = VersionParserHelper.Convert2DigitAsciiNumberToByte(new[] {versionBytes[6], versionBytes[7]});
            return new Version(major, minor, build, revision);
        }

        public byte[] ToBytes(Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            var returnArray = new byte[8];

            // D2 pads 7 to "07"; a value of 100 or more, or a missing build or revision (-1,
            // formatted "-01"), gives three chars and the length check throws ArgumentException.
            var majorVersion = VersionParserHelper.Convert2DigitUtf8ToBytes($"{version.Major:D2}");
            Array.Copy(majorVersion, 0, returnArray, 0, 2);

            var minorVersion = $"{version.Minor:D2}".Convert2DigitUtf8ToBytes();
            Array.Copy(minorVersion, 0, returnArray, 2, 2);

            var cdiVersion = $"{version.Build:D2}".Convert2DigitUtf8ToBytes();
            Array.Copy(cdiVersion, 0, returnArray, 4, 2);

            var fdiVersion = $"{version.Revision:D2}".Convert2DigitUtf8ToBytes();
            Array.Copy(fdiVersion, 0, returnArray, 6, 2);

            return returnArray;
        }
    }
}
