using System;

namespace CyveZo.XPlatform.Transform.Parsers
{
    /// <summary>
    /// This interface is used for parsing *partial* versions, i.e. TDI/CDI/FDI versions and Platform version.
    /// It is open for implementation to be able to support changes in the format of these different versions.
    /// </summary>
    public interface IVersionParser
    {
        Version FromBytes(byte[] versionBytes);
        byte[] ToBytes(Version version);
    }
}
