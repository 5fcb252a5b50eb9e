using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

/// <summary>
/// Contract for real-ear measurement: the REM program per side, its targets and offsets, and the
/// level conversions used to place curves.
/// </summary>
public interface IFittingAPIREMHandler
{
    IRemProgram RemProgramRight { get; }
    IRemProgram RemProgramLeft { get; }

    Dictionary<AlgoPackage, CurveCollection> SpeechWeightedNoiseOutputOffsets { get; }

    /// <summary>
    /// The index the REM program occupies on the device; CreateAndSetupRealEarMeasurementProgram
    /// defaults to -1 rather than to this value.
    /// </summary>
    int RemProgramIndex { get; }
    IAutoREMConfiguration AutoREMConfiguration { get; set; }
    /// <summary>
    /// Create the Measured program and if no program already exists then return a new program
    /// </summary>
    /// <param name="side"></param>
    /// <param name="programIndex"></param>
    /// <param name="usePureToneTargets"></param>
    /// <param name="targetType"></param>
    /// <returns></returns>
    Task<IRemProgram> CreateAndSetupRealEarMeasurementProgram(EarSide side, int programIndex = -1, bool usePureToneTargets = false, TargetTypes targetType = TargetTypes.Normal);
    /// <summary>
    /// Get Instrument gains 
    /// </summary>
    /// <param name="side"></param>
    /// <returns></returns>
    CurveCollection GetInstrumentGains(EarSide side);
    

    CurveCollection GetRemTargets(EarSide side);
    DomainCurve GetTargetCurve(EarSide side, InputLevel inputLevel);
    PowerBands GetCurveConfiguration();
    /// <summary>
    /// InputLevelToDecibels and DecibelsToInputLevel are meant as a pair, so mapping one way and
    /// back should give the same level.
    /// </summary>
    int InputLevelToDecibels(InputLevel inputLevel);
    InputLevel DecibelsToInputLevel(int decibels);
    int PowerBandAndInputLevelToDecibels(PowerBands powerBand, InputLevel inputLevel);
    /// <summary>
    /// Despite the name, this overload goes from decibels back to an InputLevel for the given power
    /// band, the reverse of the one above.
    /// </summary>
    InputLevel PowerBandAndInputLevelToDecibels(PowerBands powerBand, int decibels);
    IEnumerable<IFeature> GetActiveProdFeaturesByID(EarSide side, string id);

    // Apply Speech Weighted algo-specific offsets to targets
    bool ApplySpeechWeightedOffsets(EarSide side, CurveCollection curve);

    // Initialize Speech Weighted algo-specific offsets and apply them
    // Returning a new adjusted target curves object
    CurveCollection InitNApplySpeechWeightedOffsets(EarSide side, CurveCollection origTargets);

    /// <summary>
    /// Enable the device to play REMProgram with the current target based off the current inputlevel and adjusted according to limiters
    /// </summary>
    /// <param name="side"></param>
    /// <param name="workingCurve"></param>
    /// <param name="minimumGainLimit"></param>
    /// <param name="inputLevel"></param>
    /// <param name="bReset"></param>
    /// <param name="clearRemOffsets"></param>
    /// <returns></returns>
    Task<bool> SetInstrumentGains(EarSide side, IDomainCurve workingCurve, double minimumGainLimit, InputLevel inputLevel = InputLevel.Soft, bool bReset = false, bool clearRemOffsets = true);
    void DeleteRealEarMeasurementProgram(EarSide side);
    Task<bool> CanPerformRealEarMeasurement();
    Task<bool> CanPerformRealEarMeasurement(EarSide side);

    Task ApplyRemOffsetsToAllPrograms(EarSide side);
    Task ApplyRemOffsetsToProgram(EarSide side, int programIndex);
    /// <summary>
    /// Reports whether a reset to the REM-calculated offsets is possible, letting the UI guard a
    /// reset before offering it.
    /// </summary>
    Task<bool> CanResetToRealEarMeasurementCalculatedOffsets(EarSide side);
    bool IsDeviceMuted(EarSide side);
    /// <summary>
    /// RestoreGainsFromCachedProgram and RemoveCachedProgramData act on a cached copy of the
    /// program, so the restore must run before the cache is removed.
    /// </summary>
    Task RestoreGainsFromCachedProgram(EarSide side);
    bool RemoveCachedProgramData(EarSide side);
    /// <summary>
    /// Remove the current REM program on the instrument and memory and restore the gains
    /// </summary>
    /// <param name="side"></param>
    /// <returns></returns>
    Task CleanupRemProgram(EarSide side);
    /// <summary>
    /// Initialize a stored preference that can be used to control the REM Behavior
    /// </summary>
    /// <returns></returns>
    Task InitializeRemPreference();

    /// <summary>
    /// Check md5 of curves to decide REM programs are changed or not of newly changed curves
    /// </summary>
    /// <returns></returns>
    Task<bool> AnyRemModuleUpToDate();
}
