/*
 * Contract for converting a complete DC version between its binary record, its display string and
 * DcVersion, with one implementation per version scheme.
 */
using CyveZo.XPlatform.Transform.Enums;

namespace CyveZo.XPlatform.Transform.Parsers
{
    public interface IDcVersionParser
    {
        DcVersion FromBytes(byte[] dcVersionBytes);
        byte[] ToBytes(DcVersion dcVersion);
        string ToVersionString(DcVersion dcVersion);
        DcVersion FromVersionString(string dcVersionString, VersionScheme versionScheme);
        bool TryParseFromVersionString(string dcVersionString, VersionScheme versionScheme, out DcVersion dcVersion);
    }
}
