/*
 * Declares the test-device workflow: connecting, reconnecting and disconnecting devices, caching
 * and restoring session settings, controlling mute state, and creating, starting and configuring
 * test programs for each ear. Test programs are identified by TestProgramType. Helpers convert a
 * program index to that type and switch between telecoil and non-telecoil variants.
 * SpecificationType, declared next to the interface, chooses which specification family the
 * display specifications and the test program configuration use.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

public interface IFittingAPITestDeviceHandler
{
    event HiTestModeEventHandler ConnectCompleted;
    bool IsDeviceSetToFactoryMode { get; set; }
    ICyveZoLogger Logger { get; set; }
    bool ShouldRestoreSettings { get; set; }

    Task<CommunicationStatusMessage> ReconnectAsync(bool useLostConnectionDevices);
    Task<bool> ConnectDevicesAsync();
    Task<bool> RestoreSettingsAsync(EarSide side);
    /// <summary>
    /// IsRestored and SetIsRestored form a per-side flag; the setter lets a caller record restore
    /// state apart from RestoreSettingsAsync.
    /// </summary>
    bool IsRestored(EarSide side);
    Task EnableDisableMicrophoneinPrograms(EarSide side, bool mutestate);
    void SetIsRestored(EarSide side, bool isRestored);
    void SetTestPreferences(EarSide side, List<Preference> testPreferences);
    EarSide GetDetectedSide();
    Task DisconnectAsync(EarSide side = EarSide.Both, bool clearDevices = true);
    void ValidateCurrentProgram();
    Task SetDetectableReceiverDataOnDevices();
    List<Preference> GetTestPreferences(EarSide side);
    void SetCrosOffIfSupported(EarSide side);
    Task SetMuteStateToOff(EarSide side);
    Task SetMuteStateToOn(EarSide side);
    Task RestoreMutedState(EarSide side);
    bool GetMutedState(EarSide side);
    void RemoveTestPrograms(EarSide side);
    /// <summary>
    /// One overload starts programs by a separate name for each ear; the other takes one name,
    /// separate left and right indexes and a telecoil flag.
    /// </summary>
    Task StartProgramAsync(EarSide side, string leftProgramName, string rightProgramName);
    Task StartProgramAsync(EarSide side, string programName, int leftProgramIndex, int rightProgramIndex, bool isTelecoil);
    int GetCurrentProgramIndex(EarSide side);
    void CacheSessionSettings();
    Task CreateTestProgramAsync(EarSide side, TestProgramType programType, string programName);
    ITestProgram GetTestProgram(EarSide side, TestProgramType programType);
    bool IsDirectionalProgram(int programIndex);
    bool IsTelecoilProgram(TestProgramType programType);
    TestProgramType GetTestProgramType(int programIndex);
    /// <summary>
    /// GetTelecoilProgram and GetNonTelecoilProgram map a test program type to its counterpart, in
    /// opposite directions.
    /// </summary>
    TestProgramType GetTelecoilProgram(TestProgramType nonTelecoilProgramType);
    TestProgramType GetNonTelecoilProgram(TestProgramType telecoilProgramType);
    List<Specification> GetDisplaySpecifications(EarSide side, SpecificationType specificationType);
    Task ConfigureTestProgramsAsync(EarSide side, int programIndex, SpecificationType specificationType, bool isTelecoilOn);
}

/// <summary>
/// None of the members has an explicit value, so they number from 0 for ANSI up to 9 for
/// SatisfyTestMode in declaration order; reordering or inserting members changes any stored or
/// compared values.
/// </summary>
public enum SpecificationType
{
    ANSI,
    JIS,
    IEC118_7,
    IEC118_0,
    IEC118_0_1983,
    IEC,
    IECAE3,
    IECFAL4,
    TestMode,
    SatisfyTestMode,
}
