using System.Threading.Tasks;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

/// <summary>
/// Contract for Satisfy, the gradual gain acclimatisation: progress, duration and the gain curves
/// that result at each stage.
/// </summary>
public interface IFittingAPISatisfyHandler
{
    #region Methods for Retrieving Satisfy Curves

    CurveCollection GetMaximumGains(EarSide side);
    /// <summary>
    /// A programIndex of -1 is the default, used here to mean no explicit program index.
    /// </summary>
    CurveCollection GetSatifyGains(EarSide side, SatisfyCurves satisfyCurveType, int programIndex = -1);
    CurveCollection GetSatifyResponses(EarSide side, SatisfyCurves satisfyCurveType, int programIndex = -1);
    CurveCollection GetCalculatedDisplayResponsesToGainsOffsets(EarSide side, int programIndex = -1);
    /// <summary>
    /// percentage is a short, so it is expected to lie in a bounded percent range such as 0 to 100.
    /// </summary>
    CurveCollection ApplySatisfyStartGainPercentage(EarSide side, short percentage, int programIndex = -1);
    CurveCollection ApplySatisfyTargetedGainsPercentage(EarSide side, short percentage, int programIndex = -1);
    SatisfyDirection GetSatisfyDirection(EarSide side);
    short GetSatisfyGainPercentage(EarSide side);

    /// <summary>
    /// isPreview lets progress be shown without being treated as committed to the device.
    /// </summary>
    Task CommitSatisfyProgressAsync(EarSide side, int progress, bool isPreview = false);

    #endregion

    #region  Properties
    EarSide SatisfyCompletedSide { get; }
    #endregion
    #region Methods

    bool IsMonauralToBinauralSatisfy();
    void SetADLProgressProperties(EarSide side, int nProgress);
    Task<CommunicationStatusMessage> SatisfyCompletionCheck(EarSide side);
    #endregion

    /// <summary>
    /// Enable Satisfy on active product for both sides.
    /// </summary>
    /// <param name="duration">Duration(hours) for the satisfy process (generally 28)</param>
    /// <param name="satisfyProgress">Starting point(%) for the satisfy process (generally 0) </param>
    /// <param name="satisfyDirection">Direction for satisfy process</param>
    Task EnableSatisfyAsync(int duration = 28, short satisfyProgress = 0, SatisfyDirection satisfyDirection= SatisfyDirection.None);
    /// <summary>
    /// Enable Satisfy on active product for specified side.
    /// </summary>
    /// <param name="side">active product</param>
    /// <param name="duration">Duration(hours) for the satisfy process (generally 28)</param>
    /// <param name="satisfyProgress">Starting point(%) for the satisfy process (generally 0) </param>
    /// <param name="satisfyDirection">Direction for satisfy process</param>
    Task EnableSatisfyAsync(EarSide side, int duration, short satisfyProgress = 0, SatisfyDirection satisfyDirection = SatisfyDirection.None);
    /// <summary>
    /// Disable Satisfy fields on product for specified curve
    /// </summary>
    /// <param name="side"></param>
    /// <param name="eCurves"></param>
    Task DisableSatisfyAsync(EarSide side, SatisfyCurves eCurves = SatisfyCurves.EndNone);
    /// <summary>
    /// With no side given this covers both sides, matching the side-less EnableSatisfyAsync
    /// overload.
    /// </summary>
    Task DisableSatisfyAsync(SatisfyCurves eCurves = SatisfyCurves.EndNone);
    bool IsSatisfyComplete(EarSide side);
    bool IsSatisfyAvailable(EarSide side);

    /// <summary>
    /// Checks if Satisfy Cycle is enabled on active product.
    /// </summary>
    /// <returns>True, if enabled. False, otherwise.</returns>
    bool IsSatisfyEnabled(EarSide side);
    int GetSatisfyRemainingDuration(EarSide side);
    short DefaultDurationPeriod { get; }
    short DefaultPerDayHours { get; }

    #region Satisfy Properties
    int GetSatisfyTargetDuration(EarSide side);
    int GetSatisfyDuration(EarSide side);
    int GetSatisfyProgress(EarSide side);
    short GetSatisfyPerDayHours(EarSide side);

    /// <summary>
    /// Sets Satisfy Duration Period on active product for the specified curve type
    /// </summary>
    /// <param name="side"></param>
    /// <param name="value"></param>
    void SetSatisfyDurationPeriod(EarSide side, short value); //setPerDayHours in SatisfyApplicationService
    /// <summary>
    /// Gets Satisfy Duration Period for the specified curve type
    /// </summary>
    /// <param name="side"></param>
    /// <returns>Satisfy Duration Period</returns>
    short GetSatisfyDurationPeriod(EarSide side); //getPerDayHours in SatisfyApplicationService

    #endregion

    /// <summary>
    /// satisfyUseSessionSide and satisfyUseLastSavedProgress choose where progress comes from when
    /// gains are rebuilt; by default neither is used.
    /// </summary>
    Task RefreshGainsAsync(EarSide side, bool online = false, EarSide satisfyUseSessionSide = EarSide.None, bool satisfyUseLastSavedProgress = false);
    bool CompressionModeValueSupportsSatisfy(EarSide side);
    Task CommitProgressOnInstrumentAsync(EarSide side, bool reloadDataLogging, bool commitDataLogging);
    /// <summary>
    /// Returns null when the device info space does not tell whether Satisfy is enabled, which is
    /// different from false.
    /// </summary>
    bool? GetDeviceInfoSpaceSatisfyEnabled(EarSide side);
    void RefreshAllCurrentGains(EarSide side, bool isPreview = false);
    /// <summary>
    /// InitializeSatisfySimulation, SimulateSatisfyChangeByPercentage and EndSatisfySimulation are
    /// meant to be called in that order.
    /// </summary>
    void InitializeSatisfySimulation();
    Task SimulateSatisfyChangeByPercentage(EarSide side, int percentage);
    Task EndSatisfySimulation();
    EarSide GetSatisfyEnabledSide();
    
    /// <summary>
    /// Scales the given curves in place by the multiplier; a multiplier of 1.0 leaves them
    /// unchanged.
    /// </summary>
    void ApplyMultiplierChangeToCurves(CurveCollection curves, double multiplier); 
}
