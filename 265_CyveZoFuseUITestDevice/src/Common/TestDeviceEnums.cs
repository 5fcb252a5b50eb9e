/*
 * Declares plain enumerations with no explicit member values, so each member is numbered from zero
 * in declaration order, and inserting or reordering members changes the numbers of the members
 * after it.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.TestDevice.Common
{
  #region Enumerations
  public enum Icons
  {
    /// <summary>
    /// None is 0, the default that an unset Icons value holds.
    /// </summary>
    None,
    Warning,
    Information,
    Error
  }

  public enum ButtonText
  {
    Transfer,
    Restore,
    Reconnect,
    Exit
  }

  public enum ButtonState
  {
    VisibleEnabled,
    VisibleDisabled,
    Hidden,
  }

  public enum Messages
  {
    /// <summary>
    /// None is 0, so an unset Messages value reads as None.
    /// </summary>
    None,
    BackupTransfer,
    DevicesCouldnotBeReconnected,
    Test,
    Restore,
    Error,
    ConnectionLost
  }

  public enum DeviceCommunicationState
  {
    Connected,
    Detected,
    Disconnected,
    Processing,
    Completed,
    Error,
    FailedReboot,
    Reconnecting,
    Detecting,
    Rebooting
  }

  public enum BodyMode       
  {
    Test,                    
    Warning
  }

  public enum Warnings
  {
    Exit,
    MissingConnection
  }
    #endregion Enumerations
}
