/*
 * Declares how hearing instruments are reset: connecting one ear through a chosen communication
 * device, then restoring it to factory settings or fully. Most results are
 * CommunicationStatusMessage values.
 */
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPIDeviceResetHandler
{
    Task<CommunicationStatusMessage> ConnectInstrumentToReset(EarSide side, CommunicationDeviceTypes communicationDevice);

    Task<CommunicationStatusMessage> ResetInstrumentToFactory();

    Task<CommunicationStatusMessage> FullRestore(EarSide side, CommunicationDeviceTypes communicationDevice);

    Task IntializeDeviceReset();
}
