/*
 * Contract exposing peer information for a remote connection; the result may be null.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;

namespace DRANOZA.Fitting.Core.Interfaces;
public interface IRemoteConnectionService
{
    PeerInfo? GetPeerInfo();
}
