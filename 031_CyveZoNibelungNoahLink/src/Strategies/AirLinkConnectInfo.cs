using System;

namespace CyveZo.Nibelung.NoahLink.Strategies
{
    /// <summary>
    /// Result of a connect attempt. Both versions may be null, e.g. when setup is bypassed.
    /// </summary>
    internal class AirLinkConnectInfo
    {
        public bool IsCompatible { get; }

        public PicVersionInfo PicVersionInfo { get; }

        public Version NrfVersion { get; }

        public AirLinkConnectInfo(bool isCompatible, PicVersionInfo picVersionInfo, Version nrfVersion)
        {
            IsCompatible = isCompatible;
            PicVersionInfo = picVersionInfo;
            NrfVersion = nrfVersion;
        }

        public override string ToString()
        {
            return $"IsCompatible: {IsCompatible}, PicVersionInfo: {PicVersionInfo?.ToString() ?? "<none>"}, NrfVersion: {NrfVersion?.ToString() ?? "<none>"}";
        }
    }
}
