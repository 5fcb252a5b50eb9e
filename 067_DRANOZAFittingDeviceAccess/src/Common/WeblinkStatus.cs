/*
 * Steps and outcomes of a WebLink session: activation and authorization, handshakes, Ratatosk
 * setup, fitting on or off, BLE handover and take-back, then reset or a remote error.
 */
namespace DRANOZA.Fitting.DeviceAccess.Common;

public enum WeblinkStatus
{
    NotActivated = 0,

    NotAuthorized = 1,

    SendingJallerixHandShake = 2,

    ReceivedAppHandShake = 3,

    HandShakeMismatchJALLERIX = 4,

    HandShakeMismatchApp = 5,

    AppInDemoMode = 6,

    RatatoskInitialize = 7,

    RatatoskHandShakeMismatch = 8,

    RatatoskHandShakeTimeout = 9,

    /// <summary>
    /// These names match the Airlink members of RemoteChannelStatus but have different numbers (10
    /// here, 4 there), so convert between the two enums by name, not by casting.
    /// </summary>
    Airlink2NotInitialized = 10,

    Airlink1NotSupported = 11,

    Airlink2UpdateNeeded = 12,

    RatatoskDispose = 13,

    TerminateSession = 14,

    FittingEnabled = 15,

    FittingDisabled = 16,

    HandoverBLEStarted = 17,

    HandoverBLEDone = 18,

    HandoverBLEError = 19,

    NoConnectedHearingInstruments = 20,

    FittingInProgress = 21,

    TakeBackBLEConnection = 22,

    TakeBackBLEConnectionTimeout = 23,

    Reset = 24,

    /// <summary>
    /// The remote end reports an error; the remote channel is unregistered.
    /// </summary>
    RefError = 25
}
