/*
 * Declares the final programming step, either on the instruments or offline, with user, store and
 * country values as settable strings.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPIDeviceSaveHandler
{
    string HcpUserId { get; set; }

    string StoreId { get; set; }

    string CountryCode { get; set; }

    /// <summary>
    /// By default it synchronizes timestamps, saves lock and unlock data, and does not preserve the
    /// fresh state.
    /// </summary>
    Task<CommunicationStatusMessage> DoFinalProgrammingOnInstruments(bool synchronizeHostAndHiTimeStamps = true,
        bool saveLockUnlockData = true, bool needsPreserveFreshState = false);

    Task DoFinalProgrammingOfflineAsync();

    Task SetMaRIEBlendingFeaturesAndDetectableReceiverDataOnDevice(EarSide side);
}
