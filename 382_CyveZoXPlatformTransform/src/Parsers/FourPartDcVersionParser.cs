/*
 * Converts four-part DC versions between a 12-byte record, a display string and DcVersion. The
 * record holds the scheme byte at index 0, a two-letter UTF-8 platform code at 1 to 2, an ASCII
 * 'C' at 3, and eight ASCII digits at 4 to 11, two for each version part. String parsing prepends
 * the scheme byte to the UTF-8 bytes of the string and then takes the byte path, so both inputs
 * share the same validation. The digit block is handled by the four-part IVersionParser obtained
 * from VersionParserFactory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Transform.Enums;
using CyveZo.XPlatform.Transform.Helpers;

namespace CyveZo.XPlatform.Transform.Parsers
{
    internal class FourPartDcVersionParser : IDcVersionParser
    {
        internal static VersionScheme VersionScheme => VersionScheme.FourPart;

        private static readonly int _expectedInputLength = 12;
        private static void CheckInputIsVersionOne(byte[] dcVersionBytes)
        {
            // This check runs before any read, so the eight-byte read of the digit block always
            // has its bytes.
            if (dcVersionBytes.Length != _expectedInputLength )
            {
                throw new ArgumentException($"length of {nameof(dcVersionBytes)} must be equal to {_expectedInputLength}");
            }

            if (dcVersionBytes[0] != (byte)VersionScheme)
            {
                throw new ArgumentException($"Expected version scheme: {VersionScheme}, but got {dcVersionBytes[0]}.");
            }

            // Lowercase 'c' is accepted when reading, but ToBytes and ToVersionString always write
            // 'C'.
            if ((char)dcVersionBytes[3] != 'c' && (char)dcVersionBytes[3] != 'C')
            {
                throw new ArgumentException($"fourth character of dcVersionBytes must be C");
            }
        }

        private static void CheckInputIsVersionOne(DcVersion dcVersion)
        {
            if (dcVersion.VersionScheme != VersionScheme)
            {
                throw new ArgumentException($"Expected version scheme: {VersionScheme}, but got {dcVersion.VersionScheme}.");
            }

            if (dcVersion.TdiMajorVersion > 99 || dcVersion.TdiMinorVersion > 99 || dcVersion.CdiVersion > 99 || dcVersion.FdiVersion > 99)
            {
                throw new ArgumentException("dcVersion must not contain inner versions, higher than 99. Given: " + dcVersion);
            }
        }

        public DcVersion FromBytes(byte[] dcVersionBytes)
        {
            CheckInputIsVersionOne(dcVersionBytes);
            using (var ms = new MemoryStream(dcVersionBytes))
            {
                using (var br = new BinaryReader(ms))
                {
                    var formatVersion = (VersionScheme)br.ReadByte();
                    // BinaryReader uses UTF-8 by default, so two ASCII letters use exactly the two
                    // bytes at indexes 1 and 2.
                    var platform = VersionParserHelper.DecodeFrom2LettersUtf8(new string(br.ReadChars(2)));
                    // Skips the 'C' separator, which was already checked.
                    br.ReadChar();

                    var factory = new VersionParserFactory();
                    var parser = factory.Create(formatVersion);
                    var version = parser.FromBytes(br.ReadBytes(8));
                    return new DcVersion(formatVersion, platform, version);
                }
            }
        }

        public byte[] ToBytes(DcVersion dcVersion)
        {
            CheckInputIsVersionOne(dcVersion);

            // Filled in the layout described above; the platform code must convert to exactly two
            // chars or Convert2DigitUtf8ToBytes throws.
            var outputArray = new byte[12];
            outputArray[0] = (byte)dcVersion.VersionScheme;

            var platformString = dcVersion.Platform.AlgoPackageEnumToAbbreviation();
            var platformBytes = platformString.Convert2DigitUtf8ToBytes();
            platformString.Convert2DigitUtf8ToBytes();
            Array.Copy(platformBytes,0,outputArray,1,2);
            outputArray[3] = 67; //ascii C

            var factory = new VersionParserFactory();
            var parser = factory.Create(dcVersion.VersionScheme);
            var versionBytes = parser.ToBytes(new Version(dcVersion.TdiMajorVersion, dcVersion.TdiMinorVersion, dcVersion.CdiVersion, dcVersion.FdiVersion));
           
            Array.Copy(versionBytes,0,outputArray,4,8);
            return outputArray;
        }

        public string ToVersionString(DcVersion dcVersion)
        {
            CheckInputIsVersionOne(dcVersion);
            var platform = dcVersion.Platform.AlgoPackageEnumToAbbreviation();
            return $"{platform}C{dcVersion.TdiMajorVersion:D2}{dcVersion.TdiMinorVersion:D2}{dcVersion.CdiVersion:D2}{dcVersion.FdiVersion:D2}";
        }

        public DcVersion FromVersionString(string dcVersionString, VersionScheme versionScheme)
        {
            var versionStringAsByteArray = Encoding.UTF8.GetBytes(dcVersionString);
            // A platform code and "C01020304" make 11 bytes, and the scheme byte brings the total
            // to the 12 the check requires.
            var fullByteArray = new byte[] {(byte)versionScheme}.Concat(versionStringAsByteArray).ToArray();
            CheckInputIsVersionOne(fullByteArray);
            return FromBytes(fullByteArray);
        }

        public bool TryParseFromVersionString(string dcVersionString, VersionScheme versionScheme, out DcVersion dcVersion)
        {
            try
            {
                dcVersion = FromVersionString(dcVersionString, versionScheme);
                return true;
            }
            catch (ArgumentException)
            {
                dcVersion = null;
                return false;
            }
        }
    }
}
