/*
 * Declares DFS calibration per ear: running and aborting calibration, loading and logging MSG
 * curves, and gain clamping. It also tracks whether calibration is recommended or required, and
 * takes DFS data from either the session or the instrument.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using System.Threading.Tasks;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPIDfsCalibrationHandler
{
    bool IsDFSCalibrationRecommended { get; set; }
    bool IsDFSLogEnabled { get; set; }
    /// <summary>
    /// muteSide defaults to None and failureCount to 0, so a first call needs only the side.
    /// </summary>
    Task<DFSStatusCodes> DfsCalibrateAsync(EarSide side, EarSide muteSide = EarSide.None, int failureCount = 0);
    Task AbortDfsCalibration(EarSide side);
    DomainCurve GetMsgCurve(EarSide side);
    /// <summary>
    /// It is overloaded with and without a program index.
    /// </summary>
    Task LoadMSGCurve(EarSide side, int programIndex);
    Task CheckAndApplyGainClamping(EarSide side, bool isAllProgram = false);
    Task LoadMSGCurve(EarSide side);
    void CreateDFSCache();
    bool IsCalibrationRequired();
    bool DoesSessionHaveDFS(EarSide side);
    bool IsCalibrationRequiredForSide(EarSide side);
    Task<bool> HasMaRIEWarning(EarSide side);
    Task SetMutedStateAfterCalibrationAsync(EarSide side);
    void SetCalibrationRecommendedForSide(EarSide side, bool value);
    bool IsCalibrationRecommendedForSide(EarSide side);
    Task LogMSGCurves(EarSide side);
    Task ClearDFS(EarSide side);
    /// <summary>
    /// This and ReadDFSFromHearingInstrument both take an optional clearedDfsSide, which defaults
    /// to None, and both return an EarSide asynchronously.
    /// </summary>
    Task<EarSide> UseDFSFromSession(EarSide side, EarSide clearedDfsSide = EarSide.None);
    Task<EarSide> ReadDFSFromHearingInstrument(EarSide side, EarSide clearedDfsSide = EarSide.None);
    EarSide GetClearDFSForSide(EarSide side);
    bool ReceiversCompatibleForDFS(ReceiverData firstReceiver, ReceiverData secondReceiver);
    Task PushDFSDataFromInstrumentToActiveProductAsync(EarSide side);
    Task<bool> DoesHIHaveDFS(EarSide side);
    Task<bool> DoesHIorSessionHaveDFS(EarSide side);
}
