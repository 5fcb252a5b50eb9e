/*
 * Lists thirty link and handshake states with implicit values 0 to 29 by position, so Connected is
 * 25; inserting a member shifts every later value wherever these are stored or cast as numbers.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public enum WeblinkStatus
  {
    NotActivated,
    NotAuthorized,
    SendingJallerixHandShake,
    ReceivedAppHandShake,
    HandShakeMismatchJALLERIX,
    HandShakeMismatchApp,
    AppInDemoMode,
    RatatoskInitialize,
    RatatoskHandShakeMismatch,
    RatatoskHandShakeTimeout,
    Airlink2NotInitialized,
    Airlink1NotSupported,
    Airlink2UpdateNeeded,
    RatatoskDispose,
    TerminateSession,
    FittingEnabled,
    FittingDisabled,
    HandoverBLEStarted,
    HandoverBLEDone,
    HandoverBLEError,
    NoConnectedHearingInstruments,
    FittingInProgress,
    TakeBackBLEConnection,
    TakeBackBLEConnectionTimeout,
    Reset,
    Connected,
    ConnectedBothClient,
    Disconnected,
    ConnectionClosed,
    TimedOut,
  }
}
