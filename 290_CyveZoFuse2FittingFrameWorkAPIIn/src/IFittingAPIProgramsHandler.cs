using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

/// <summary>
/// Contract for creating, removing, reordering and recalculating hearing programs per ear side, and
/// for pushing their gains and MPO to the instrument.
/// </summary>
public interface IFittingAPIProgramsHandler
{
    /// <summary>
    /// When no index is given the REM program is created at index 99, so callers that rely on the
    /// default share that one slot.
    /// </summary>
    IProgramWrapper CreateREMProgram(EarSide side, int programIndex = 99);
    void RemoveProgram(EarSide side, int programIndex);
    void RemoveProgram(IProgramWrapper program);
    IProgramWrapper GetDeviceProgram(EarSide side, int programIndex);
    Task<CommunicationStatusMessage> StartCurrentPrograms();
    void SetProgramDisplayName(EarSide side, int programIndex, string displayName);
    /// <summary>
    /// Two separate members with the same signature exist, so a change of contract has to be kept
    /// in step across both.
    /// </summary>
    Task<bool> SetActiveProgramIndex(EarSide side, int programIndex, bool bNotify = false);
    Task<bool> SetActiveProgramIndexAsync(EarSide side, int programIndex, bool bNotify = false);
    /// <summary>
    /// Save gains to inst
    /// </summary>
    /// <param name="side"></param>
    /// <param name="gaind"></param>
    /// <param name="deviceProgram"></param>
    /// <param name="programIndex"></param>
    /// <returns></returns>
    Task<CurveCollection> SetGainsToInstrument(EarSide side, CurveCollection gaind, IProgramWrapper deviceProgram, int programIndex);
    CurveCollection GetInstrumentGains(IProgramWrapper deviceProgram);
    /// <summary>
    /// With bReset set, offsets are reset rather than applied; the same flag shape recurs on
    /// ApplRemOffsetsToProgram for a single program.
    /// </summary>
    Task ApplyRemOffsetsToAllPrograms(EarSide side, CurveCollection offsets, bool bReset = false);


    /// <summary>
    /// Restore the gains based of the status of the rem 
    /// </summary>
    /// <param name="side"></param>
    /// <returns></returns>
    Task RemReset(EarSide side = EarSide.Both);

    IUIProgram GetCurrentUIProgram(EarSide side);
    IUIProgram GetUIProgram(EarSide side, int programIndex);
    Task<IUIProgramSlot> GetProgramSlot(EarSide side, int programIndex);
    Task<List<IUIProgramSlot>> GetProgramSlots(EarSide side);
    /// <summary>
    /// GetProgramSlots and GetProgramsSlots differ only by one letter; check which one a caller
    /// uses before changing either.
    /// </summary>
    Task<List<IUIProgramSlot>> GetProgramsSlots(EarSide side);
    List<IUIProgramSlot> GetProgramAccessorySlots(EarSide side);

    /// <summary>
    /// Actionable function in a program change 
    /// </summary>
    /// <param name="side"></param>
    /// <param name="programIndex"></param>
    /// <param name="newEnvironmentId"></param>
    /// <param name="fireEvent"></param>
    /// <returns></returns>
    Task<bool> SetProgramEnvironment(EarSide side, int programIndex, short newEnvironmentId, bool fireEvent = true);
    Task<bool> SyncBinauralProgramEnvironments(int programIndex, EarSide side, int combineWithProgramIndex = 0);

    /// <summary>
    /// bRaiseEvent defaults to true, so a bulk copy should pass false if listeners must not react
    /// to each intermediate step.
    /// </summary>
    Task<bool> CopyProgramSettings(EarSide side, int srcProgramIndex, int destProgramIndex, bool bRaiseEvent = true);
    /// <summary>
    /// The list gives the new order as program indexes; its contents and length rules are left to
    /// the implementation.
    /// </summary>
    Task<bool> ReOrderPrograms(EarSide side, List<int> programIndexes);
    Task<bool> DeleteProgramsAsync(EarSide side, List<int> programIndexes);
    Task<bool> SetProgramGainToInstrument(IProgram program);
    Task<bool> SetProgramMPOToInstrument(IProgram program);
    /// <summary>
    /// Re-Initialize the data in the program to work with the environment after the change
    /// </summary>
    /// <param name="side"></param>
    /// <param name="setToShared"></param>
    /// <param name="bRestorePercentageGain"></param>
    /// <param name="gainsAndMPOOnly"></param>
    /// <returns></returns>
    Task<bool> ReCalculateCurrentProgram(EarSide side, bool setToShared, bool bRestorePercentageGain = false, bool gainsAndMPOOnly = false);
    Task ReCalculate(EarSide side, bool reCalculateAll);
    Task ReCalculateAllPrograms(EarSide side, bool bRestorePercentageGain = false, bool gainsAndMPOOnly = false);
    /// <summary>
    /// Explicitly reset gain and MPO curves in the in-session programs from the device.  The
    /// ExpertView calls <c>ReCalculateAllPrograms</c> when the compression algorithm goes
    /// from Proportional to not-Proportional, but that path either skips silently or restores the
    /// previous "scaled" gains for every compression-capable device because
    /// <c>IsSupported(SettingType.Gain)</c> returns true for all of them. When the user has
    /// no unspent gain percentage adjustment, the scaled gains should equal the device defaults
    /// anyway, so re-reading them is the correct semantics and keeps the in-session state in
    /// sync with what we write to hardware.
    ///
    /// Gain/MPO only — the ExpertView calls this after <c>ReCalculateAllPrograms</c> which
    /// handles targets, FTT, and NR. Re-running those sub-handlers here would risk
    /// double-recalculating with a stale <c>Program.HaveTargetsChanged</c> flag.
    /// </summary>
    Task ResetGainAndMPOForProgramsAsync(EarSide side);
    /// <summary>
    /// forceRecalculate lets a caller recalculate even when the level is unchanged, and
    /// targetandGains widens the work beyond the level alone.
    /// </summary>
    Task<bool> ReCalculateExperienceLevel(ExperienceLevels newLevel, bool targetandGains = false, bool forceRecalculate = false);
    bool IsREMTestEnvironment(EarSide side);
    List<TBWCategory> LoadTextBasedWizardSolutions(EarSide side);
    CurveCompressionMode CurrentCompressionMode(EarSide side);
    Task EnableSatisfyGainsOnProgram(IProgram program, double multiplier, SatisfyDirection direction);
    CurveCompressionMode CurrentProgramCompressionMode(EarSide side, int programIndex);
    void InitializeEVFTPNR(Feature feature, DomainEnvironment env);
    void RefreshDisplayTargets(EarSide side);
    /// <summary>
    /// The name is spelled ApplRemOffsetsToProgram, unlike ApplyRemOffsetsToAllPrograms; callers
    /// must use it as written.
    /// </summary>
    Task ApplRemOffsetsToProgram(EarSide side, CurveCollection offsets, int programIndex, bool bReset = false);
    Task<bool> SetRemTestEnvironmentForRemProgram(EarSide side);
    bool IsBLEDevice(EarSide side);
    Task SyncDirectionalityValuesToReceiverType();
    Task UpdateNoiseTrackerClassifiers(IActiveProduct ap);
    Task SynchronizeLedLightPattern(EarSide addedSide);
    bool AreTSGValuesInSyncOnPrograms();
    Task ProcessDFSFeatures(EarSide side, bool preserveDFSValue = false);
    Task ProcessMaRieAutoDFSFeature(EarSide side);
    Task<bool> ResetCurrentProgramPNRToPFFValues(EarSide side);
    Task SetRecommendedDFSValue(IProgram program);
    /// <summary>
    /// Compares the current program index of the right and left sides.
    /// </summary>
    bool IsCurrentProgramIndexSameOnSides();
    Task ProcessAutoDFSforTA(EarSide side);
}
