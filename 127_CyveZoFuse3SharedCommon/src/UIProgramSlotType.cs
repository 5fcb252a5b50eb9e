/*
 * Eleven program slot kinds numbered 0 to 10 by declaration order; Regular is the default.
 */
namespace CyveZo.Fuse3.Shared.Common
{
  public enum UIProgramSlotType
  {
    Regular,
    Phone,
    BlueToothBridge,
    SAS,
    Adaptive,
    Telecoil,
    SingleProgram,
    Adjustable,
    TelecoilAccessory,
    TVAccessory,
    StreamingAccessory,
  }
}
