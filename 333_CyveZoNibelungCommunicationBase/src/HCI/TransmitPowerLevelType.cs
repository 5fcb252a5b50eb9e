/*
 * Selects reading the current or the maximum transmit power level.
 */
namespace CyveZo.Nibelung.Communication.Base.HCI {
	public enum TransmitPowerLevelType : byte
	{
		Current = 0x00,
		Max = 0x01,
	}
}
