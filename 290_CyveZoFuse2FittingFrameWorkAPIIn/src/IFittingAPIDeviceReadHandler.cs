/*
 * Declares how hearing instruments are read per ear, with checks on which sides can be read and
 * whether a read is running.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPIDeviceReadHandler
{
    bool IsReadingDevice { get; }

    /// <summary>
    /// Only side is required. By default the fitting rule is read, the device audiogram is not, and
    /// test mode is off.
    /// </summary>
    Task<CommunicationStatusMessage> ReadHearingInstrumentsAsync(EarSide side, EarSide satisfyUseSessionSide = EarSide.None,
        bool isInTestMode = false, bool readFittingRule = true, bool readDeviceAudiogram = false);

    bool CanReadAnyOfTheseFlexSides(EarSide side);

    bool CanReadAnyOfTheseSides(EarSide side);

    EarSide GetReadableSide();

    bool SideIsMonaurallyFittedOtherSideIsFresh(EarSide side);

    bool AreHIsPairedToEachOther();

    bool CanReadSide(EarSide side);
}
