/*
 * Returns the IVersionParser for a scheme's eight-digit version block; only FourPart is supported,
 * and Legacy or any other value throws NotSupportedException.
 */
using CyveZo.XPlatform.Transform.Enums;

namespace CyveZo.XPlatform.Transform.Parsers
{
    public class VersionParserFactory
    {
        public IVersionParser Create(VersionScheme versionScheme)
        {
            switch (versionScheme)
            {
                case VersionScheme.FourPart:
                    {
                        return new FourPartVersionParser();
                    }
                default:
                    throw new System.NotSupportedException($"Parser version for scheme: {versionScheme}, is not supported.");
            }
        }
    }
}
