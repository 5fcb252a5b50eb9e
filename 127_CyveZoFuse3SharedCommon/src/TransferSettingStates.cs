/*
 * Four transfer-comparison states numbered 0 to 3; Waiting is the default value.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public enum TransferSettingStates
  {
    Waiting,
    Match,
    Mismatch,
    UnSupported,
  }
}
