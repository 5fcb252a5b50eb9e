/*
 * Exposes the session's peer details as a PeerInfo, or null when the session reports no peer name.
 */
using DRANOZA.Fitting.Core.Interfaces;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.DeviceAccess;

namespace DRANOZA.Fitting.Core;

public class RemoteConnectionService : IRemoteConnectionService
{
    private readonly IDeviceSession _DeviceSession;

    public RemoteConnectionService(IDeviceSession deviceSession)
    {
        _DeviceSession = deviceSession;
    }

    public PeerInfo GetPeerInfo()
    {
        var (name, isHardware) = _DeviceSession.GetPeerInfo();

        // A null name means no peer, so the hardware flag is discarded rather than wrapped.
        if (name is null)
        {
            return null;
        }

        return new PeerInfo(name, isHardware);
    }
}
