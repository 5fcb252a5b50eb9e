using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Domain.System.ProtocolVersion;

namespace CyveZo.XPlatform.RemoteCommunication.Central.System
{
    internal interface IProtocolVersionProvider
    {
        ProtocolVersionInfo CentralSupportedProtocolVersions { get; }

        Task<ProtocolVersionInfo> GetPeripheralSupportedProtocolVersions(TimeSpan timeout);

        int ResolveHighestSupportProtocolVersion(ProtocolVersionInfo centralVersion, ProtocolVersionInfo peripheralVersion);
    }
}
